/*
 * Keeps timed callbacks of behaviours in one static list: InvokeDelegate queues them, Main.Update
 * runs the due ones through RunDelegates each unpaused frame, and Main.Awake clears them on each
 * level load. The cancel methods only mark entries done, and removal happens in one pass
 * afterwards. The rest are helpers: facing rotations, vectors written and read as consecutive
 * floats, and a string's written size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public static class Extensions
{
  /// <summary>
  /// One queued callback; done makes it skipped and removed by the next RemoveAll.
  /// </summary>
  class PendingDelegate
  {
    public MonoBehaviour behaviour;
    public string name;
    public float startTime;
    public float duration;
    public EventHandler action;
    public bool done;
  }

  // Kept here rather than on the behaviour, so a delegate still runs after its behaviour is
  // destroyed. Main.Update runs the due ones.
  static List<PendingDelegate> pending = new List<PendingDelegate>();
  /// <summary>
  /// The entry whose action is running now; null outside RunDelegates' call.
  /// </summary>
  static PendingDelegate current;

  /// <summary>
  /// With duration 0 the action runs once, in the first frame at or after Time.time + delay.
  /// </summary>
  public static void InvokeDelegate(this MonoBehaviour behaviour, string name, float delay, EventHandler action)
  {
    behaviour.InvokeDelegate(name, delay, 0f, action);
  }

  public static void InvokeDelegate(this MonoBehaviour behaviour, string name, float delay, float duration, EventHandler action)
  {
    // startTime is absolute: at Time.time 10 with delay 1 and duration 0.5, the action runs each
    // frame from time 11 until the first frame at or after 11.5.
    pending.Add(new PendingDelegate
    {
      behaviour = behaviour,
      name = name,
      startTime = Time.time + delay,
      duration = duration,
      action = action
    });
  }

  public static void CancelCurrentDelegate(this MonoBehaviour behaviour)
  {
    // Marks only the running entry; the behaviour argument is not used. RunDelegates removes it
    // after its loop.
    current.done = true;
  }

  public static void CancelAllDelegates(this MonoBehaviour behaviour)
  {
    // Matches entries by behaviour reference and removes them at once.
    for (int i = 0; i < pending.Count; i++)
    {
      if (pending[i].behaviour == behaviour)
      {
        pending[i].done = true;
      }
    }
    pending.RemoveAll(d => d.done);
  }

  /// <summary>
  /// A delegate runs every frame from its start time until its duration has passed, at least once.
  /// </summary>
  public static void RunDelegates()
  {
    float time = Time.time;
    // Iterates a copy so an action may queue or cancel delegates; new ones wait for the next run,
    // and ones cancelled meanwhile are skipped by the done check.
    foreach (PendingDelegate d in pending.ToArray())
    {
      if (d.done || time < d.startTime)
      {
        continue;
      }
      current = d;
      d.action(d.behaviour, EventArgs.Empty);
      current = null;
      // The end is checked after the call, so every due delegate runs at least once.
      if (time >= d.startTime + d.duration)
      {
        d.done = true;
      }
    }
    pending.RemoveAll(d => d.done);
  }

  public static void ClearDelegates()
  {
    pending.Clear();
  }

  public static Quaternion GetLookRotation(this Transform transform, Vector3 target)
  {
    return Quaternion.LookRotation(target - transform.position);
  }

  public static Vector3 GetLookEulerRotation(this Transform transform, Vector3 target)
  {
    return transform.GetLookRotation(target).eulerAngles;
  }

  public static void Write(this BinaryWriter writer, Vector3 v)
  {
    writer.Write(v.x);
    writer.Write(v.y);
    writer.Write(v.z);
  }

  public static void Write(this BinaryWriter writer, Vector2 v)
  {
    writer.Write(v.x);
    writer.Write(v.y);
  }

  public static Vector3 ReadVector3(this BinaryReader reader)
  {
    // Read in the order Write stores them: x, y, z.
    float x = reader.ReadSingle();
    float y = reader.ReadSingle();
    return new Vector3(x, y, reader.ReadSingle());
  }

  public static Vector2 ReadVector2(this BinaryReader reader)
  {
    float x = reader.ReadSingle();
    return new Vector2(x, reader.ReadSingle());
  }

  /// <summary>
  /// What BinaryWriter.Write(string) takes: the UTF-8 length as a 7-bit encoded int, then the bytes.
  /// </summary>
  public static int Size(this string s)
  {
    // For 200 bytes, 200 >> 7 is 1, so the prefix takes 2 bytes and the total is 202; 127 bytes
    // need 1 prefix byte, 128 in all.
    int bytes = Encoding.UTF8.GetByteCount(s);
    int prefix = 1;
    for (int n = bytes >> 7; n > 0; n >>= 7)
    {
      prefix++;
    }
    return prefix + bytes;
  }
}
