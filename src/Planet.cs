/*
 * Turns the planet about its vertical axis at half a degree per second, and its clouds at one
 * degree per second plus a fixed offset.
 */
using UnityEngine;

public class Planet : MonoBehaviour
{
    public GameObject cloudsSphere;
    public Vector3 cloudRotOffset;

    public void Awake()
    {
    }

    public void Update()
    {
        transform.eulerAngles = new Vector3(0, Mathf.Repeat(Time.time / 2, 360f), 0);
        cloudsSphere.transform.eulerAngles = new Vector3(0, Mathf.Repeat(Time.time, 360f), 0) + cloudRotOffset;
    }
}
