/*
 * Glass that shatters on any hit. It plays a break sound and emits glass particles at a point
 * offset in its local space, disables its collider and destroys itself, returning false.
 */
using UnityEngine;

public class GlassObject : Entity, IHittable
{
  public void Awake()
  {
    base.Awake();
    prefabId = 2;
  }

  public bool OnHit(Ray ray, RayHitInfo hit, DamageType damageType, float damage, float rigidbodyForce)
  {
    var pos = transform.position + transform.TransformDirection(new Vector3(0.02f,2.71f,-1.47f));
    Main.PlaySound("GlassBreak", pos, 1f, 30f, false, null, Random.Range(0.75f, 1), 0.6f);
    Main.EmitParticles("Glass", pos, new Vector3(1.23f,2.97f,0.87f), 1000);
    GetComponent<MeshCollider>().enabled = false;
    Destroy(gameObject);
    return false;
  }
}
