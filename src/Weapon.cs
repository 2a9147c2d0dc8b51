/*
 * Entity subtype for a weapon that switches between being held and lying loose in the world.
 * OnSelect removes its rigidbody and shadow casting. OnDrop clears the owner links, unparents the
 * weapon, and restores physics, the Weapon layer and shadows. Save and Load mirror each other: an
 * owner flag, the base entity state only when unowned, then fire delay, fire offset and ammo.
 */
using UnityEngine;
using System.IO;

public class Weapon : Entity
{
	public Animator anim;
	public Player player;
	public GameObject owner;
	public Vector3 shootPosition;
	public Quaternion shootRotation;
	public Vector3 fireOffset;
	public GameObject[] bulletIgnoredObjects;

	public Rigidbody rigidbody;
	
	public float fireDelay;
	public bool primaryFire;
	public bool secondaryFire;
	
	public int ammo;
	
	public int animType = 0;
	public int weaponId;
	
	public float throwSpeed = 10f;
	
	public MeshRenderer meshRenderer;
	
	public bool useLeftHand = false;

	public TextMesh textMesh;
	
	public virtual void Awake()
	{
		base.Awake();
		gameObject.tag = "Weapon";
		rigidbody = GetComponent<Rigidbody>();
		meshRenderer = GetComponent<MeshRenderer>();
	}
	
	public virtual void OnSelect()
	{
		// Destroy takes effect only at the end of the frame, so the component may briefly remain.
		Destroy(rigidbody);
		GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
	}
	
	public virtual void OnDrop()
	{
		anim = null;
		player = null;
		owner = null;
		
		transform.parent = null;
		// Resets the scale after unparenting, so the weapon returns to its own unit scale.
		transform.localScale = Vector3.one;

		// Reuses a rigidbody that has not been destroyed yet, or adds a fresh one.
		rigidbody = gameObject.GetComponent<Rigidbody>();
		if (rigidbody == null)
		{
			rigidbody = gameObject.AddComponent<Rigidbody>();
		}
		rigidbody.isKinematic = false;
		rigidbody.detectCollisions = true;
		gameObject.layer = LayerMask.NameToLayer("Weapon");
		GetComponent<MeshRenderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
	}
	
	public virtual void Save(BinaryWriter writer)
	{
		// Load must read the fields in exactly this order. The base state is written only for a
		// weapon without an owner.
		bool hasOwner = owner != null;
		writer.Write(hasOwner);
		if (!hasOwner)
		{
			base.Save(writer);
		}
		writer.Write(fireDelay);
		writer.Write(fireOffset);
		writer.Write(ammo);
	}
	
	public virtual void Load(BinaryReader reader)
	{
		bool hasOwner = reader.ReadBoolean();
		if (!hasOwner)
		{
			base.Load(reader);
		}
		fireDelay = reader.ReadSingle();
		fireOffset = reader.ReadVector3();
		ammo = reader.ReadInt32();
	}
}
