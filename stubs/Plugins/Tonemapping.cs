// Stand-in for Unity Standard Assets' Tonemapping image effect: a behaviour switched on and off
// (no rendering here).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class Tonemapping : MonoBehaviour
    {
    }
}
