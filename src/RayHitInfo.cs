/*
 * Holds one ray hit in a form shared by engine raycasts and hittable objects. The implicit
 * conversion copies a RaycastHit's fields, leaves hittable null and marks the hit solid, so a
 * RaycastHit can be used wherever a RayHitInfo is expected.
 */
using UnityEngine;

public struct RayHitInfo
{
    public Collider collider;
    public Rigidbody rigidbody;
    public Transform transform;
    public IHittable hittable;
    public float distance;
    public Vector3 point;
    public Vector3 normal;
    public Vector2 textureCoord;
    public int triangleIndex;
    public bool solid;

    public static implicit operator RayHitInfo(RaycastHit hit)
    {
        return new RayHitInfo()
        {
            collider = hit.collider,
            rigidbody = hit.rigidbody,
            transform = hit.transform,
            hittable = null,
            distance = hit.distance,
            point = hit.point,
            normal = hit.normal,
            textureCoord = hit.textureCoord,
            triangleIndex = hit.triangleIndex,
            solid = true,
        };
    }
}
