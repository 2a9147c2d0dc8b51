/*
 * Base for saveable world objects: each registers itself in Main.entities on Awake and removes
 * itself when destroyed. Save and Load must keep the same order: position, euler angles, scale,
 * then velocity and angular velocity only when hasRigidbody is set.
 */
using UnityEngine;
using System.IO;

public class Entity : MonoBehaviour
{
  public int prefabId = -1;
  protected bool hasRigidbody;

  public void Awake()
  {
    if (Main.dontSpawnEntities)
    {
      Destroy(gameObject);
      return;
    }
    Main.entities.Add(this);
  }

  public virtual void Save(System.IO.BinaryWriter writer)
  {
    writer.Write(transform.position);
    writer.Write(transform.eulerAngles);
    writer.Write(transform.localScale);
    // When hasRigidbody is set, two vectors are written even without a Rigidbody (zeros then), so
    // Load always reads the same number of values.
    if (hasRigidbody)
    {
      var rigidbody = GetComponent<Rigidbody>();
      if (rigidbody != null)
      {
        writer.Write(rigidbody.velocity);
        writer.Write(rigidbody.angularVelocity);
      }
      else
      {
        writer.Write(Vector3.zero);
        writer.Write(Vector3.zero);
      }
    }
  }

  public virtual void Load(System.IO.BinaryReader reader)
  {
    transform.position = reader.ReadVector3();
    transform.eulerAngles = reader.ReadVector3();
    transform.localScale = reader.ReadVector3();
    if (hasRigidbody)
    {
      var velocity = reader.ReadVector3();
      var angularVelocity = reader.ReadVector3();
      var rigidbody = GetComponent<Rigidbody>();
      if (rigidbody != null)
      {
        rigidbody.velocity = velocity;
        rigidbody.angularVelocity = angularVelocity;
      }
    }
  }

  public void OnDestroy()
  {
    if (Main.entities.Contains(this))
    {
      Main.entities.Remove(this);
    }
  }
}
