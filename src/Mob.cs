/*
 * Base component for an actor that is steered by a NavMeshAgent on the ground and by a
 * CharacterController while airborne. InitMobs uses reflection to find Mob subclasses. It calls
 * each one's public StaticInit once and collects each StaticUpdate for UpdateMobs, so InitMobs
 * must run first. Movement checks for ground with a downward ray, then either applies gravity or
 * damps velocity before moving the controller. BakeMesh copies the skinned collider's current pose
 * into a MeshCollider, and Update destroys that copy after a delay.
 */
using UnityEngine;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine.AI;

public class Mob : MonoBehaviour, IHittable
{
    public Skeleton skeleton;

    public static Skeleton baseSkeleton;
    public static string skeletonPath = "Objects/Actors/Robot/Meshes/Robot";
    public static string meshPath = "Objects/Actors/Robot/Meshes/Robot";

    [System.NonSerialized]
    public Mesh bakedMesh;
    [System.NonSerialized]
    public Animator anim;
    public NavMeshAgent navAgent;

    [System.NonSerialized]
    public MeshCollider meshCollider;
    [System.NonSerialized]
    public CharacterController charController;

    public SkinnedMeshRenderer skinnedRenderer;
    public SkinnedMeshRenderer skinnedCollider;

    /// <summary>
    /// Units per second squared: airborne Movement adds gravity times deltaTime to velocity each
    /// call.
    /// </summary>
    public Vector3 gravity = new Vector3(0, -19f, 0);

    public bool isDead;
    public bool onGround;
    /// <summary>
    /// Frames since the mob was last grounded. A grounded call resets it to 0 and the increment at
    /// the end of Movement makes it 1. So the ground ray is skipped only when a call starts with
    /// airFrame at 0.
    /// </summary>
    public int airFrame;

    public int id;

    public Vector3 velocity;
    /// <summary>
    /// One-frame displacement added to the controller move and cleared at the end of each Movement.
    /// </summary>
    public Vector3 moveOffset;

    private bool InAir;
    public bool inAir
    {
        get
        {
            return InAir;
        }
        // Entering the air disables the nav agent, and the controller is enabled exactly while
        // airborne. Leaving the air does not re-enable the agent here.
        set
        {
            InAir = value;
            if (InAir)
            {
                navAgent.enabled = false;
            }
            charController.enabled = InAir;
        }
    }
    public bool stunned;

    /// <summary>
    /// Number of Update calls left before the baked collider mesh is destroyed.
    /// </summary>
    private int meshDestroyDelay;

    public static void InitMobs()
    {
        System.Type mobType = typeof(Mob);
        Assembly a = Assembly.GetExecutingAssembly();
        System.Type[] types = a.GetTypes();
        List<MethodInfo> updaters = new List<MethodInfo>();
        for (int i = 0; i < types.Length; i++)
        {
            System.Type t = types[i];
            if (t.IsSubclassOf(mobType))
            {
                // GetMethod finds public methods by name, and each one found is invoked with no
                // target and no arguments.
                MethodInfo initMethod = t.GetMethod("StaticInit");
                if (initMethod != null)
                {
                    initMethod.Invoke(null, null);
                }
                MethodInfo updateMethod = t.GetMethod("StaticUpdate");
                if (updateMethod != null)
                {
                    updaters.Add(updateMethod);
                }
            }
        }
        updateMethods = updaters.ToArray();
    }

    public static MethodInfo[] updateMethods;
    public static void UpdateMobs()
    {
        for (int i = 0; i < updateMethods.Length; i++)
        {
            updateMethods[i].Invoke(null, null);
        }
    }

    public void Movement()
    {
        Debug.Log("Movement()");
        onGround = false;
        {
            Ray ray = new Ray(transform.position + new Vector3(0, 1, 0), Vector3.down);
            RayHitInfo hit;
            float offset = 0;
            // The ray starts one unit above the mob and reaches 1.025 units, plus this frame's
            // fall when descending. At velocity.y -10 and deltaTime 0.02 the length is 1.225,
            // which reaches 0.225 below the feet.
            if (airFrame > 0 && Main.Raycast(ray, out hit, 1.025f + (velocity.y > 0 ? 0 : -velocity.y * Time.deltaTime), new string[3] { "Default", "Static", "Dynamic" }, null, false))
            {
                onGround = true;
                offset = hit.point.y - transform.position.y;
            }
        }

        bool smoothOut = false;
        if (onGround)
        {
            smoothOut = true;
            airFrame = 0;
            // Grounded velocity decays toward zero. At deltaTime 0.02 the lerp factor is 0.2, so
            // about 80% is kept each frame.
            velocity = Vector3.Lerp(velocity, Vector3.zero, Time.deltaTime * 10f);
        }
        else
        {
            // On a ceiling hit, upward speed is cut to zero and downward speed is kept.
            if ((charController.collisionFlags & CollisionFlags.Above) != 0)
            {
                velocity.y = Mathf.Clamp(velocity.y, float.NegativeInfinity, 0);
            }
            velocity += gravity * Time.deltaTime;
        }
        charController.Move(velocity * Time.deltaTime + moveOffset);

        // A stunned mob stays in air mode even on the ground, so the controller keeps driving it.
        if (smoothOut && !stunned)
        {
            inAir = false;
        }

        moveOffset = Vector3.zero;
        airFrame++;
    }

    public virtual void Awake()
    {
        anim = GetComponent<Animator>();
        navAgent = GetComponent<NavMeshAgent>();

        charController = GetComponent<CharacterController>();
        // The controller starts disabled, so the nav agent moves the mob until inAir is set.
        charController.enabled = false;
        // This collider gets its shape only when BakeMesh assigns a mesh.
        meshCollider = skinnedCollider.gameObject.AddComponent<MeshCollider>();

        Main.mobs.Add(this);
    }

    public virtual void Update()
    {
        // With collisionQuality 0 the delay becomes 2, so a later bake survives two Updates and is
        // destroyed on the third.
        if (bakedMesh != null)
        {
            if (meshDestroyDelay <= 0)
            {
                Destroy(bakedMesh);
                bakedMesh = null;
                meshDestroyDelay = 2 - Main.options.collisionQuality;
            }
            else
                meshDestroyDelay--;
        }
    }

    public virtual void Save(BinaryWriter writer)
    {
        writer.Write(transform.position);
        writer.Write(transform.eulerAngles);
        writer.Write(isDead);
        // Nav destination and velocity are written only for living mobs, and Load reads the same
        // conditional layout.
        if (!isDead)
        {
            writer.Write(navAgent.destination);
            writer.Write(navAgent.velocity);
        }
    }

    public virtual void Load(BinaryReader reader)
    {
        transform.position = reader.ReadVector3();
        transform.eulerAngles = reader.ReadVector3();
        isDead = reader.ReadBoolean();
        if (isDead)
        {
            navAgent.enabled = false;
        }
        else
        {
            // The agent is enabled before SetDestination, which needs an active agent.
            navAgent.enabled = true;
            navAgent.SetDestination(reader.ReadVector3());
            navAgent.velocity = reader.ReadVector3();
        }
    }

    public virtual void BakeMesh(bool always = false)
    {
        // An existing bake is reused unless a rebake is forced or the skeleton was gibbed, since
        // gibbing shrinks bones and changes the shape.
        if (bakedMesh != null && !always && !skeleton.wasGibbed)
            return;
        Destroy(bakedMesh);
        skeleton.wasGibbed = false;

        bakedMesh = new Mesh();
        skinnedCollider.BakeMesh(bakedMesh);
        meshCollider.sharedMesh = bakedMesh;
    }

    public virtual bool OnHit(Ray ray, RayHitInfo hit, DamageType damageType, float damage, float rigidbodyForce)
    {
        return true;
    }
}
