// Stand-in for Sirenix.OdinInspector: the ShowIf attribute the plug-in puts on serialized fields.
namespace Sirenix.OdinInspector
{
    public class ShowIfAttribute : System.Attribute
    {
        public ShowIfAttribute(string condition, bool animate)
        {
        }
    }
}
