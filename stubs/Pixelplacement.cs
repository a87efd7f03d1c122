// Stand-in for Pixelplacement's tween system: the TweenEngine, a behaviour that outlives scene loads and runs coroutines.
using UnityEngine;

namespace Pixelplacement.TweenSystem
{
    public class TweenEngine : MonoBehaviour
    {
    }
}
