/*
 * A physics barrel that explodes on its first non-kick hit, on a hard impact against Static or
 * Default layer geometry, or shortly after a nearby explosion. While its room's mesh collider is
 * disabled, the body is made kinematic and ignores collisions. LateUpdate hides its mesh and light
 * when the room's visibility changes. Explode hits the player, enemies and destroyables within 8
 * units, and arms other barrels in range with a 0.25 second timer, so chains go off one after
 * another rather than recursively.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

public class ExplosiveBarrel : Entity, IHittable
{
  public Rigidbody body;
  bool beenHit;
  public Room room;
  [System.NonSerialized]
  float explosionTimer = -1;
  MeshRenderer meshRenderer;
  public new Light light;

  public void Awake()
  {
    base.Awake();
    body = GetComponent<Rigidbody>();
    meshRenderer = GetComponent<MeshRenderer>();
    hasRigidbody = true;
    prefabId = 0;
  }

  public void Update()
  {
    room = Room.GetRoom(transform.position);
    if (room != null)
    {
      if (!room.meshCollider.enabled)
      {
        if (body.detectCollisions)
        {
          body.detectCollisions = false;
          body.isKinematic = true;
        }
      }
      else
      {
        if (!body.detectCollisions)
        {
          body.detectCollisions = true;
          body.isKinematic = false;
        }
      }
    }

    if (explosionTimer > 0)
    {
      explosionTimer -= Time.deltaTime;
      if (explosionTimer <= 0)
      {
        Explode();
      }
    }
  }

  public void LateUpdate()
  {
    if (room != null && room.visibilityChanged)
    {
      meshRenderer.enabled = room.isVisible;
      light.enabled = room.isVisible;
    }
  }

  public bool OnHit(Ray ray, RayHitInfo hit, DamageType damageType, float damage, float rigidbodyForce)
  {
    if (!beenHit)
    {
      // A kick only pushes the barrel, with a force of 2000 along the ray at the hit point, and
      // leaves it unexploded so it can still be hit later.
      if (damageType == DamageType.Kick)
      {
        GetComponent<Rigidbody>().AddForceAtPosition(ray.direction*2000f, hit.point);
        return true;
      }
      beenHit = true;
      Explode();
    }
    return false;
  }

  public void Explode()
  {
    Main.EmitParticles("Explosion", transform.position, 1);
    Main.CreateLight(transform.position + Vector3.up, new Color(1, 0.6f, 0), 0.5f, 30, 0, 5, 5f);
    Main.PlaySound("Explosion"+Random.Range(1, 5), transform.position);
    Main.RadiusQuake(transform.position, 25);

    var objects = new List<GameObject>();
    objects.Add(GameObject.FindGameObjectWithTag("Player"));
    objects.AddRange(GameObject.FindGameObjectsWithTag("Enemy"));
    objects.AddRange(GameObject.FindGameObjectsWithTag("Destroyable"));
    objects.AddRange(GameObject.FindGameObjectsWithTag("Barrel"));
    for (var i = 0; i < objects.Count; i++)
    {
      if (objects[i] == gameObject) continue;
      if (Vector3.Distance(transform.position, objects[i].transform.position) < 8)
      {
        var component = objects[i].GetComponent<MonoBehaviour>();
        var hittable = component as IHittable;
        // Other objects take 100 bullet damage, while barrels are armed instead of exploding at
        // once.
        if (component.gameObject.tag != "Barrel")
          hittable.OnHit(new Ray(), new RayHitInfo(), DamageType.Bullet, 100, 10000);
        else
          (component as ExplosiveBarrel).explosionTimer = 0.25f;
      }
    }

    Destroy(gameObject);
  }

  public void OnCollisionEnter(Collision col)
  {
    if (col.gameObject.layer == LayerMask.NameToLayer("Static") || col.gameObject.layer == LayerMask.NameToLayer("Default"))
    {
      // Only an impulse magnitude above 8 sets it off, so gentler contacts do not.
      if (col.impulse.magnitude > 8)
      {
        Explode();
      }
    }
  }

  public override void Save(BinaryWriter writer)
  {
    base.Save(writer);
  }

  public override void Load(BinaryReader reader)
  {
    base.Load(reader);
    // Reapplies the room collision rule after loading, here also turning gravity off so the barrel
    // doesn't fall while its room has no active collider.
    room = Room.GetRoom(transform.position);
    if (room != null)
    {
      if (!room.meshCollider.enabled)
      {
        if (body.detectCollisions)
        {
          body.detectCollisions = false;
          body.isKinematic = true;
          body.useGravity = false;
        }
      }
      else
      {
        if (!body.detectCollisions)
        {
          body.detectCollisions = true;
          body.isKinematic = false;
          body.useGravity = true;
        }
      }
    }
  }
}
