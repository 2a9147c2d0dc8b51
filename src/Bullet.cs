using System.IO;
using UnityEngine;

/// <summary>
/// Flies straight along its forward and casts over the stretch it covers each frame. A hit whose
/// OnHit returns false (glass, an exploding barrel) lets it fly on.
/// </summary>
public class Bullet : Projectile
{
  public static float defaultSpeed = 50f;
  // Walls, doors, the player, robots' meshes, barrels and glass.
  static string[] hitLayers = new string[] { "Default", "Static", "Dynamic", "Player", "EnemyMesh", "Barrel" };

  public float speed = defaultSpeed;
  public float range = 200f;
  public float pushForce = 500f;
  public Vector3 velocity;
  private float travelled;

  public void Awake()
  {
    trailRenderer = GetComponentInChildren<TrailRenderer>();
    velocity = transform.forward * speed;
  }

  public void Update()
  {
    float step = velocity.magnitude * Time.deltaTime;
    Ray ray = new Ray(transform.position, velocity);
    RayHitInfo hit;
    while (Main.DamageRaycast(ray, out hit, step, owner, hitLayers, ignoredObjects, DamageType.Bullet, damage, pushForce, true))
    {
      Main.EmitParticles("Sparks", hit.point - ray.direction * 0.005f, 1);
      Main.PlaySound("MetalImpact" + Random.Range(1, 5), hit.point, 1f, 30f);
      if (hit.solid)
      {
        transform.position = hit.point;
        Destroy(gameObject);
        return;
      }
      // Flies on through what it broke, and must not hit it again.
      GameObject[] ignored = new GameObject[ignoredObjects == null ? 1 : ignoredObjects.Length + 1];
      if (ignoredObjects != null)
      {
        ignoredObjects.CopyTo(ignored, 0);
      }
      ignored[ignored.Length - 1] = hit.collider.gameObject;
      ignoredObjects = ignored;
    }

    transform.position += velocity * Time.deltaTime;
    travelled += step;
    if (travelled > range)
    {
      Destroy(gameObject);
    }
  }

  public override void Save(BinaryWriter writer)
  {
    writer.Write(transform.position);
    writer.Write(transform.eulerAngles);
    writer.Write(velocity);
    writer.Write(damage);
  }

  public override void Load(BinaryReader reader)
  {
    transform.position = reader.ReadVector3();
    transform.eulerAngles = reader.ReadVector3();
    velocity = reader.ReadVector3();
    damage = reader.ReadSingle();
  }
}
