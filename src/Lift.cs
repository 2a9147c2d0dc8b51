using UnityEngine;

/// <summary>
/// Moves from its start position to start + offset and back, one stroke every toggleTime seconds.
/// Player.Movement adds velocity to a player standing on it.
/// </summary>
public class Lift : MonoBehaviour
{
  public Vector3 offset = new Vector3(0, 5, 0);
  public float toggleTime = 4f;
  public Vector3 velocity;

  private Vector3 initialPos;
  private float progress;
  private bool rising = true;

  public void Awake()
  {
    initialPos = transform.position;
    gameObject.layer = LayerMask.NameToLayer("Dynamic");
  }

  public void Update()
  {
    // No time passes while paused, so there is no movement to measure.
    if (Time.deltaTime == 0f)
    {
      return;
    }

    progress += (rising ? 1f : -1f) * Time.deltaTime / toggleTime;
    if (progress >= 1f)
    {
      progress = 1f;
      rising = false;
    }
    else if (progress <= 0f)
    {
      progress = 0f;
      rising = true;
    }

    Vector3 previous = transform.position;
    transform.position = Vector3.Lerp(initialPos, initialPos + offset, progress);
    velocity = (transform.position - previous) / Time.deltaTime;
  }
}
