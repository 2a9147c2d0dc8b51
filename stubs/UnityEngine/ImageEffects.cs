// A plain stand-in for Unity's engine: the camera image effects the player's camera carries (they draw nothing).
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class DepthOfField : MonoBehaviour { public Transform focalTransform; }
    public class NoiseAndGrain : MonoBehaviour { }
}

public class GlitchEffect : MonoBehaviour { }
