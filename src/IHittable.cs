/*
 * Lets an object react to a ray hit, given the damage type, the amount and the force.
 */
using UnityEngine;

public interface IHittable
{
	bool OnHit(Ray ray, RayHitInfo hit, DamageType damageType, float damage, float rigidbodyForce);
}
