/*
 * Cycles the renderer's colour channel weights over loopDuration seconds, using three sine waves a
 * third of a period apart.
 */
using UnityEngine;

public class ExplosionEffect : MonoBehaviour
{
  public MeshRenderer meshRenderer;
  public float loopDuration;
  public float lifeTime;
  public float lifeTimeMax;

  public void Awake()
  {
  }

  public void Update()
  {
    lifeTime += Time.deltaTime;
    if (lifeTime >= lifeTimeMax)
    {
      lifeTime = 0;
    }
    var r = Mathf.Sin(Time.time / loopDuration * Mathf.PI*2)*0.5f + 0.25f;
    var g = Mathf.Sin((Time.time / loopDuration + 1f / 3) * 2 * Mathf.PI)*0.5f + 0.25f;
    var b = Mathf.Sin((Time.time / loopDuration + 2f / 3) * 2 * Mathf.PI)*0.5f + 0.25f;
    // The three phase-shifted sines sum to zero, so r+g+b is 0.75 and t is about 1.33, making the
    // channels sum to 1.
    var t = 1f/(r+g+b);
    r *= t;
    g *= t;
    b *= t;
    meshRenderer.material.SetVector("_ChannelFactor", new Vector4(r, g, b, 0));
  }
}
