// Stand-ins for two small libraries the plug-in names: Sirenix.OdinInspector's ShowIf attribute and
// Pixelplacement's TweenEngine (a behaviour that outlives scene loads and runs coroutines).
using UnityEngine;

namespace Sirenix.OdinInspector
{
    public class ShowIfAttribute : System.Attribute
    {
        public ShowIfAttribute(string condition, bool animate)
        {
        }
    }
}

namespace Pixelplacement.TweenSystem
{
    public class TweenEngine : MonoBehaviour
    {
    }
}
