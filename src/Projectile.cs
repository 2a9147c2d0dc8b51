/*
 * Holds a TimeAction pair, a minimum time scale with a reduction amount, and a Projectile base
 * with damage, owner, ignored objects and a type id, plus empty virtual Save and Load for
 * subclasses.
 */
using System.IO;
using UnityEngine;

public struct TimeAction
{
  public float minTimescale;
  public float reduce;

  public TimeAction(float minTimescale, float reduce)
  {
    this.minTimescale = minTimescale;
    this.reduce = reduce;
  }
}

public class Projectile : MonoBehaviour
{
  public GameObject[] ignoredObjects;
  /// <summary>
  /// Write-only; clearing the trail avoids a streak drawn from the old render position to the new
  /// one.
  /// </summary>
  public Vector3 visualOffset
  {
    set
    {
      renderTransform.transform.localPosition = value;
      if(trailRenderer != null)
      {
        trailRenderer.Clear();
      }
    }
  }
  protected TrailRenderer trailRenderer;
  public float damage = 1f;
  public Transform renderTransform;
  public GameObject owner;
  public int typeId = -1;

  public virtual void Save(BinaryWriter writer)
  {

  }

  public virtual void Load(BinaryReader reader)
  {
    
  }
}
