using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

// AI-controlled, weapon equipped Robot
// and probably has the highest amount of code out of all the entities in the game
// also this is one of the earlier game entity classes I created
public class Robot : Mob
{
    // base copy of skeleton data
    public static Skeleton baseSkeleton;
    // path to the raw skeleton data
    public static string skeletonPath = "Objects/Actors/Robot/Meshes/RobotCollision";
    
    // how long until the next speaking time (greater values results in less speaking at once)
    // so that two robots dont speak over each other all the time
    public static float globalSpeakDelay;

    public Weapon weapon;
    public Player player;
    public float health = 3.0f;
    public Vector3 animVector;
    public float speakDelay;
    public Vector3 predictedPos;

    // CharacterIK is outdated. I made my own
    private float rightHandIKWeight;

    public Vector3 assumedPlayerVelocity;
    public Vector3 playerPosOffset;
    public float playerSeenFor;

    // how long until the next shot / punch
    private float fireCooldown;
    // set to true if the player has been engaged
    public bool alerted;
    public Room room;
    // set to false if the robot loses their feet
    private bool canMove = true;
    // kept disabled to avoid physics glitches
    private bool wantNavAgentDisabled = true;
    private int updNum;

    // loads the robot's original skeleton data
    public static void StaticInit()
    {
        baseSkeleton = Skeleton.Load(Robot.skeletonPath);
    }
    // updates the speaking delay
    public static void StaticUpdate()
    {
        if (globalSpeakDelay > 0.0f)
        {
            globalSpeakDelay -= Time.deltaTime;
            if (globalSpeakDelay <= 0.0f)
            {
                globalSpeakDelay = 0.0f;
            }
        }
    }

    // Unity function
    public override void Awake()
    {
        base.Awake();
        // copies the base skeleton and binds it to the armature
        skeleton = Robot.baseSkeleton.Copy();
        skeleton.SetTransforms(this, transform.Find("Armature"), skinnedRenderer.bones);

        // prevents creation of missing bones
        skeleton.bonesByName["Chest"].destroyable = false;
        skeleton.bonesByName["Spine"].destroyable = false;
        skeleton.bonesByName["Spine"].damageScale = 1.5f;
        skeleton.bonesByName["Hips"].destroyable = false;

        // Head and Neck gibs can only happen when the mob is dead
        skeleton.bonesByName["Head"].gibOnlyOnDeath = true;
        skeleton.bonesByName["Head"].damageScale = 2.0f;
        skeleton.bonesByName["Neck"].gibOnlyOnDeath = true;
        skeleton.bonesByName["Neck"].damageScale = 3.0f;

        // made it easier to kill the mob with headshots
        skeleton.bonesByName["RightShoulder"].damageScale = 2.0f;
        skeleton.bonesByName["LeftShoulder"].damageScale = 2.0f;

        // spawns the robot without a weapon
        SetWeapon(null);

        // this robot will speak after a couple of seconds
        speakDelay = UnityEngine.Random.Range(3.0f, 10.0f);
    }

    // called every frame
    public override void Update()
    {
        base.Update();

        // waits a frame before disabling the NavMeshAgent
        if (updNum == 0)
        {
            updNum++;
        }
        // sets the NavMeshAgent to disabled
        if (updNum == 1 && wantNavAgentDisabled)
        {
            navAgent.enabled = false;
            updNum++;
        }

        // I tried to optimize the Robot code with rooms but never finished it. It works to some degree though
        this.room = Room.GetRoom(base.transform.position);
        
        // no room? then the mob is probably outside of the world
        if (this.room == null)
        {
            Debug.LogError("npc fell out of a room here!"); // ah damn
            return;
        }

        // regular update
        if (!isDead)
        {
            // obtains the player singleton
            GameObject playerObject = GameObject.Find("Player");
            if (playerObject != null)
            {
                player = playerObject.GetComponent<Player>();
            }
            // player was found
            if (player != null)
            {
                // linearly interpolates the position offset to the height the robot will shoot the player at
                playerPosOffset = Vector3.Lerp(playerPosOffset, new Vector3(0.0f, player.shootAtHeight, 0.0f), Time.deltaTime * 2.5f);
                
                // distance to the player
                float dist = Vector3.Distance(player.transform.position, transform.position);

                // desired rotation that has conversions between quaternions and euler angles
                float wantedRot = transform.GetLookEulerRotation(predictedPos).y;

                // subtracts the body orientation from the desired rotation
                float turnAngle = Mathf.DeltaAngle(transform.eulerAngles.y, wantedRot);
                
                // checks visibility (mainly used to hide robots that stand behind obstacles)
                bool seesPlayer = false;

                // the robot's eye position
                Vector3 headPos = skeleton.bonesByName["Head"].transform.position;
                // box on the player's chest
                Ray ray = new Ray(headPos, player.center + new Vector3(0.0f, 0.4f, 0.0f) - headPos);

                // the robot's raycast can only hit the following layers
                RayHitInfo hit;
                // Only a robot in a visible room can see the player; the ray stops at the first
                // hit on these layers, so any obstacle in front blocks sight.
                if (this.room.isVisible && Main.Raycast(ray, out hit, 100.0f, new string[] { "Static", "Dynamic", "Default", "Player" }, null, false)) 
                {
                    // the first thing the ray had hit
                    if (hit.collider.gameObject.layer == LayerMask.NameToLayer("Player"))
                    {
                        seesPlayer = true;

                        // keeps counting up the amount of time the player has been seen for
                        playerSeenFor += Time.deltaTime;
                    }
                    else
                    {
                        playerSeenFor = 0.0f;
                    }
                }
                else
                {
                    playerSeenFor = 0.0f;
                }
                
                // the robot wakes up when the player has been spotted for a moment
                if (this.alerted && !this.inAir)
                {
                    // I should write a helper function for this, but I often forget to
                    this.assumedPlayerVelocity = Vector3.Lerp(this.assumedPlayerVelocity, (seesPlayer ? player.velocity : Vector3.zero), Time.deltaTime * 0.8f);
                    if (weapon != null)
                    {
                        // RPG shots are aimed at the current position with no lead.
                        if (weapon.weaponId == (int)WeaponId.GrenadeLauncher)
                        {
                            assumedPlayerVelocity = Vector3.zero;
                        }
                    }
                    // Only horizontal movement is led, so jumps do not make it aim high or low.
                    this.assumedPlayerVelocity.y = 0.0f;

                    // cooldown
                    if (fireCooldown > 0.0f)
                    {
                        fireCooldown -= Time.deltaTime;
                        // Clamped to exactly zero because the fire and punch checks test
                        // fireCooldown == 0.
                        if (fireCooldown < 0.0f)
                        {
                            fireCooldown = 0.0f;
                        }
                    }

                    // if the robot has a weapon
                    if (weapon != null)
                    {
                        // used later for calculating the amount of time it takes for the bullets to hit the player
                        Vector3 weapPos = weapon.transform.position;
                        // distance to the player
                        dist = Vector3.Distance(this.player.position + this.playerPosOffset, weapPos);
                        // how long the bullet takes to reach the player
                        float predict = dist / Bullet.defaultSpeed;
                        this.predictedPos = this.player.position + this.playerPosOffset + this.assumedPlayerVelocity * predict;
                        // Fires one shot per 2 s cooldown after 0.25 s of unbroken sight;
                        // primaryFire is held true for that single frame only.
                        if (seesPlayer && this.playerSeenFor >= 0.25f)
                        {
                            if (this.fireCooldown == 0.0f)
                            {
                                this.weapon.primaryFire = true;
                                this.fireCooldown = 2.0f;
                            }
                            else
                            {
                                this.weapon.primaryFire = false;
                            }
                        }
                        else
                        {
                            this.weapon.primaryFire = false;
                        }
                        // Stops when it cannot move or when it sees the player within 5 m;
                        // otherwise it keeps walking toward the player.
                        if (!this.canMove || seesPlayer && dist < 5.0f)
                        {
                            // Stop is guarded by enabled, since the agent can be switched off by
                            // losing legs or by dying.
                            if (navAgent.enabled)
                            {
                                this.navAgent.Stop();
                            }
                        }
                        else
                        {
                            this.navAgent.Resume();
                            this.navAgent.SetDestination(this.player.transform.position);
                        }
                        // Turns the body only when the target is more than 60 degrees to the side;
                        // smaller angles are left to the head and hand IK.
                        if (turnAngle > 60.0f || turnAngle < -60.0f)
                        {
                            Vector3 eulerAngles = transform.eulerAngles;
                            eulerAngles.y = Mathf.LerpAngle(eulerAngles.y, wantedRot, Time.deltaTime * 10f);
                            transform.eulerAngles = eulerAngles;
                        }
                    }
                    else
                    {
                        if (this.canMove)
                        {
                            this.predictedPos = this.player.position + this.playerPosOffset;
                            if (dist < 4.0f && fireCooldown == 0.0f && seesPlayer)
                            {
                                this.anim.SetTrigger("MeleePunch");
                                this.fireCooldown = 2.0f;
                                // The hit check runs 0.4 s after the punch trigger, for 0.25 s;
                                // the first hit cancels the delegate so one punch damages only
                                // once.
                                Extensions.InvokeDelegate(this, "robotPunch", 0.4f, 0.25f, delegate
                                {
                                    headPos = this.skeleton.bonesByName["Head"].transform.position;
                                    ray = new Ray(headPos, this.player.position + this.playerPosOffset - headPos);
                                    float reach = 2.5f;
                                    // Reach is 2.5 m from the head, and the ray ignores this
                                    // robot's own object.
                                    if (Main.DamageRaycast(ray, out hit, reach, base.gameObject, new string[]
									{
										"Default",
										"Static",
										"Player"
									}, null, DamageType.Kick, 2f, 3500f, true))
                                    {
                                        Main.EmitParticles("Sparks", hit.point - ray.direction * 0.005f, 1);
                                        Main.PlaySound("MetalImpact" + UnityEngine.Random.Range(1, 5), hit.point, 1f, 30f, false, null, 1f, 0.6f, 0f, false, 0);
                                        Extensions.CancelCurrentDelegate(this);
                                    }
                                    else
                                    {
                                        Debug.DrawLine(ray.origin, ray.origin + ray.direction * reach, Color.red, 0.01f);
                                    }
                                });
                            }
                            // Within 2 m it stops and turns in place; between 2 and 4 m it can
                            // punch while still walking in.
                            if (dist <= 2.0f)
                            {
                                this.navAgent.Stop();
                                if (this.canMove)
                                {
                                    if (turnAngle > 60.0f || turnAngle < -60.0f)
                                    {
                                        Vector3 eulerAngles = this.transform.eulerAngles;
                                        eulerAngles.y = Mathf.LerpAngle(eulerAngles.y, wantedRot, Time.deltaTime * 10f);
                                        this.transform.eulerAngles = eulerAngles;
                                    }
                                }
                            }
                            else
                            {
                                this.navAgent.Resume();
                                this.navAgent.SetDestination(this.player.transform.position);
                                // While walking it turns itself only during cooldown, right after
                                // a punch.
                                if (this.fireCooldown > 0.0f && this.canMove)
                                {
                                    if (turnAngle > 60.0f || turnAngle < -60.0f)
                                    {
                                        Vector3 eulerAngles = this.transform.eulerAngles;
                                        eulerAngles.y = Mathf.LerpAngle(eulerAngles.y, wantedRot, Time.deltaTime * 10f);
                                        this.transform.eulerAngles = eulerAngles;
                                    }
                                }
                            }
                        }
                        else 
                        {
                            if (navAgent.enabled)
                            {
                                this.navAgent.Stop();
                            }
                        }
                    }
                }
                else if (this.playerSeenFor > 0.4f)
                {
                    this.navAgent.enabled = true;
                    this.wantNavAgentDisabled = false;
                    this.alerted = true;
                    // Starts from the opposite of the player's velocity, so the lead blends in
                    // from the other side.
                    this.assumedPlayerVelocity = -this.player.velocity;
                }
            }

            // updates the weapon transforms
            if (weapon != null)
            {
                weapon.shootRotation = weapon.transform.GetLookRotation(predictedPos);
                weapon.shootPosition = weapon.transform.position; 
                // The shot leaves along the weapon's local forward axis.
                weapon.fireOffset = new Vector3(0.0f, 0.0f, 1.0f);

                // animType drives the animator; -1 means unarmed.
                anim.SetInteger("WeaponType", weapon.animType);
            }
            else
            {
                anim.SetInteger("WeaponType", -1);
            }

            // debug ragdoll (US spelling because this was reused from my other game)
            if (Input.GetKeyDown(KeyCode.M))
            {
                this.SetRagdoll(true);
            }

            // speaking
            this.speakDelay -= Time.deltaTime;
            if (this.speakDelay <= 0f)
            {
                // doesnt block global speaking
                if (Robot.globalSpeakDelay <= 0f)
                {
                    // plays random speaking sound
                    Transform head = this.skeleton.bonesByName["Head"].transform;
                    Main.PlaySound("RobotSpeaking" + UnityEngine.Random.Range(1, 5), head.position, 1f, 64f, false, head, 1f, 0.6f, 0f, false, 0);
                    Robot.globalSpeakDelay = 4f;
                }
                this.speakDelay = UnityEngine.Random.Range(5f, 20f);
            }
        }

        // added this hack to always recalculate jumping even when the robot is dead
        if (inAir) 
        {
            Movement();
        }
    }

    // initialize animation values right after other update functions are called
    public void LateUpdate()
    {
        Vector3 desiredVelocity = this.navAgent.desiredVelocity;
        Vector3 nextVector = new Vector3(Vector3.Dot(this.transform.right, desiredVelocity), Vector3.Dot(this.transform.up, desiredVelocity), Vector3.Dot(this.transform.forward, desiredVelocity));

        // interpolates the animations
        this.animVector = Vector3.Lerp(this.animVector, nextVector / this.navAgent.speed, Time.deltaTime * 5.0f);
        anim.SetFloat("MoveX", this.animVector.x);
        anim.SetFloat("MoveY", this.animVector.z);

        // hides missing bone meshes
        for (int i = 0; i < skeleton.bones.Length; i++)
        {
            Bone bone = skeleton.bones[i];
            if (bone.missing) 
            {
                // Missing bones are shrunk to 1% and pulled onto their parent every frame, after
                // the animator, so animation cannot bring them back.
                bone.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f); 
                bone.transform.localPosition = Vector3.zero;
            }
        }

        // offsets the gun position because I forgot to do it in the editor
        if (weapon != null)
        {
            // Done each frame, after animation, in the same way SetWeapon places it.
            weapon.transform.localPosition = Robot.weaponOffsets[weapon.weaponId];
        }

        // hides the robot if the room isnt visible
        if (room != null && room.visibilityChanged)
        {
            skinnedRenderer.enabled = room.isVisible;
            if (weapon != null)
            {
                weapon.meshRenderer.enabled = room.isVisible;
            }

            // this is the only part that only hides robots that are alive to avoid physic glitches
            if (!isDead) 
            {
                anim.enabled = room.isVisible;
            }
        }

    }
    // weapon offsets, indexed via weapon id
    private static Vector3[] weaponOffsets = { new Vector3(-1.5f, 27f, -1.75f), Vector3.zero, Vector3.zero };

    public void FixedUpdate()
    {
        // bleeding effects changed from update to fixed update because they sometimes tell the user where bullet holes are on the skeleton
        // this part is badly optimized but I kept it simple for game jam development sake
        for (int i = 0; i < skeleton.bones.Length; i++)
        {
            Bone bone = skeleton.bones[i];
            if (bone.bleeding) 
            {
                // dead robots bleed less
                if (UnityEngine.Random.Range(0.0f, 1.0f) < (isDead ? 0.001f : 0.01f))
                {
                    Main.EmitParticles("Sparks", bone.transform.position);
                    Main.CreateLight(bone.transform.position, Color.yellow, 0.3f, 2.0f, 0.0f, 1.0f, 1.0f, null);
                    Main.PlaySound("Sparks" + (UnityEngine.Random.Range(1, 6)), bone.transform.position, 0.5f, 10.0f);
                }
            }
        }
    }

    // saves the robot's mid-game state
    public override void Save(BinaryWriter writer)
    {
        base.Save(writer);
        writer.Write(animVector); // animations
        writer.Write(speakDelay); // speaking time
        writer.Write(predictedPos); // updated shooting position values
        writer.Write(health);
        writer.Write(rightHandIKWeight);
        writer.Write(assumedPlayerVelocity);
        writer.Write(playerPosOffset);
        writer.Write(playerSeenFor);
        writer.Write(fireCooldown); 
        writer.Write(alerted);
        writer.Write(canMove);
        writer.Write(wantNavAgentDisabled);

        // saves each bone's state
        for (int i = 0; i < skeleton.bones.Length; i++)
        {
            Bone bone = skeleton.bones[i];
            // writes missing and bleeding states
            writer.Write(bone.missing);
            writer.Write(bone.bleeding);
        }

        // if the robot is dead, save the ragdoll
        if (isDead)
        {
            for (int i = 0; i < skeleton.bones.Length; i++)
            {
                Bone bone = skeleton.bones[i];
                if (bone.rigidbody != null)
                {
                    writer.Write(true);
                    writer.Write(bone.rigidbody.position);
                    // Rotation is stored as Euler angles and rebuilt with Quaternion.Euler on
                    // load.
                    writer.Write(bone.rigidbody.rotation.eulerAngles);
                    writer.Write(bone.rigidbody.velocity);
                    writer.Write(bone.rigidbody.angularVelocity);
                }
                else
                {
                    writer.Write(false);
                }
            }
        }

        // saves the held weapon
        bool writeWeapon = weapon != null;
        writer.Write(writeWeapon);
        if (writeWeapon)
        {
            writer.Write(weapon.weaponId);
            weapon.Save(writer);
        }
    }
    public override void Load(BinaryReader reader)
    {
        base.Load(reader);
        
        // loads values in the same order they were saved
        this.animVector = reader.ReadVector3();
        this.speakDelay = reader.ReadSingle();
        this.predictedPos = reader.ReadVector3();
        this.health = reader.ReadSingle();
        this.rightHandIKWeight = reader.ReadSingle();
        this.assumedPlayerVelocity = reader.ReadVector3();
        this.playerPosOffset = reader.ReadVector3();
        this.playerSeenFor = reader.ReadSingle();
        this.fireCooldown = reader.ReadSingle();
        this.alerted = reader.ReadBoolean();
        this.canMove = reader.ReadBoolean();
        this.wantNavAgentDisabled = reader.ReadBoolean();

        for (int i = 0; i < skeleton.bones.Length; i++)
        {
            // read bleeding/missing states
            Bone bone = skeleton.bones[i];
            bone.missing = reader.ReadBoolean();
            bone.bleeding = reader.ReadBoolean();
        }

        // if dead, read ragdoll data
        if (isDead)
        {
            // Destroys the held weapon without dropping it, so Die's own SetWeapon(null) finds
            // nothing to drop and no extra loose weapon is spawned.
            SetWeapon(null, true);
            // Die builds the rigidbodies first so the saved ragdoll values below have components
            // to land on.
            Die();
            Debug.Log("did enable ragdoll");
            for (int i = 0; i < skeleton.bones.Length; i++)
            {
                Bone bone = skeleton.bones[i];
                // One flag per bone, written only for bones that had a rigidbody; a bone missing
                // when saved gets no rigidbody from SetRagdoll, and its flag is false.
                if (reader.ReadBoolean())
                {
                    bone.rigidbody.position = reader.ReadVector3();
                    bone.rigidbody.rotation = Quaternion.Euler(reader.ReadVector3());
                    bone.rigidbody.velocity = reader.ReadVector3();
                    bone.rigidbody.angularVelocity = reader.ReadVector3();
                }
            }
        }

        // gives the robot the savegame's weapon
        bool readWeapon = reader.ReadBoolean();
        if (readWeapon)
        {
            // picks the right weapon
            WeaponId id = (WeaponId)reader.ReadInt32();
            Debug.Log((int)id);
            // The id indexes weaponTypes directly, so weapon ids and that array must stay in the
            // same order.
            SetWeapon(Main.instance.weaponTypes[(int)id]);
            weapon.Load(reader);
        }
        else
        {
            SetWeapon(null);
        }
    }

    // Unity function called during the animator's IK pass
    // aims the head and right hand at the predicted position
    public void OnAnimatorIK(int layerIndex)
    {
        // target position
        Vector3 predicted = this.predictedPos;
        // the IK function
        anim.SetLookAtPosition(predicted);
        // sets the position weight
        anim.SetLookAtWeight(1);

        // goal weight 
        float ikWeight = 1.0f;
        // The hand IK fades out when the right hand is gone or there is no weapon.
        if (skeleton.bonesByName["RightHand"].missing || weapon == null)
        {
            ikWeight = 0.0f;
        }

        // interporlates to the goal weight
        rightHandIKWeight = Mathf.Lerp(rightHandIKWeight, ikWeight, Time.deltaTime * 2.0f);

        // adjusts the hand pos
        anim.SetIKPosition(AvatarIKGoal.RightHand, predicted);
        anim.SetIKPositionWeight(AvatarIKGoal.RightHand, rightHandIKWeight);
    }

    // enables the ragdoll, drops the weapon and stops the animator, navigation and pending delegates
    public void Die()
    {
        this.SetRagdoll(true);
        this.SetWeapon(null);
        this.isDead = true;
        this.anim.enabled = false;
        this.navAgent.enabled = false;
        this.CancelAllDelegates();
    }

    public void SetRagdoll(bool toggle)
    {
        // Only turns the ragdoll on; false does nothing, and a second true returns early.
        if (toggle && !skeleton.isRagdoll)
        {
            // enables the ragdol state only once
            skeleton.isRagdoll = true;
            
            // setup of all the ragdoll parts (it pains me to look at, and I cant update it without suffering)
            Dictionary<string, RagdollPart> dict;

            dict = new Dictionary<string, RagdollPart>()
            {
                { "Hips", RagdollPart.Box("", new Vector3(2.5f, 0.0f, 0.0f), new Vector3(27.5f, 35.0f, 25.0f), 1.0f) },
                { "Spine", RagdollPart.Box("Hips", new Vector3(-7.5f, 0.0f, 0.0f), new Vector3(27.5f, 35.0f, 25.0f), 1.0f) },
                { "Chest", RagdollPart.Box("Spine", new Vector3(-15.0f, 0.0f, 0.0f), new Vector3(29.0f, 35.0f, 25.0f), 1.0f) },
                { "LeftUpperLeg", RagdollPart.Capsule("Hips", new Vector3(-15.0f, 0.0f, 0.0f), 7.5f, 40.0f, 0, 1.0f) },
                { "LeftLowerLeg", RagdollPart.Capsule("LeftUpperLeg", new Vector3(-25.0f, 0.0f, 0.0f), 7.5f, 50.0f, 0, 1.0f) },
                { "LeftFoot", RagdollPart.Box("LeftLowerLeg", new Vector3(-11.0f, 0.0f, 0.0f), new Vector3(27.5f, 10.0f, 7.5f), 1.0f) },
                { "RightUpperLeg", RagdollPart.Capsule("Hips", new Vector3(-15.0f, 0.0f, 0.0f), 7.5f, 40.0f, 0, 1.0f) },
                { "RightLowerLeg", RagdollPart.Capsule("RightUpperLeg", new Vector3(-25.0f, 0.0f, 0.0f), 7.5f, 50.0f, 0, 1.0f) },
                { "RightFoot", RagdollPart.Box("RightLowerLeg", new Vector3(-11.0f, 0.0f, 0.0f), new Vector3(27.5f, 10.0f, 7.5f), 1.0f) },
                { "LeftUpperArm", RagdollPart.Capsule("Chest", new Vector3(-10.0f, 0.0f, 0.0f), 6.0f, 32.5f, 0, 1.0f) },
                { "LeftLowerArm", RagdollPart.Capsule("LeftUpperArm", new Vector3(-15.0f, 0.0f, 0.0f), 5.5f, 32.5f, 0, 1.0f) },
                { "LeftHand", RagdollPart.Box("LeftLowerArm", new Vector3(-15.0f, 0.0f, 0.0f), new Vector3(22.5f, 15.0f, 9.0f), 1.0f) },
                { "RightUpperArm", RagdollPart.Capsule("Chest", new Vector3(-10.0f, 0.0f, 0.0f), 6.0f, 32.5f, 0, 1.0f) },
                { "RightLowerArm", RagdollPart.Capsule("RightUpperArm", new Vector3(-15.0f, 0.0f, 0.0f), 5.5f, 32.5f, 0, 1.0f) },
                { "RightHand", RagdollPart.Box("RightLowerArm", new Vector3(-15.0f, 0.0f, 0.0f), new Vector3(22.5f, 15.0f, 9.0f), 1.0f) },
                { "Head", RagdollPart.Box("Chest", new Vector3(-9.0f, 0.0f, 1.5f), new Vector3(24.0f, 15.0f, 18.0f), 1.0f) }
            };

            // Parents come before children in the bone array, so a joint's parent already has its
            // Rigidbody when GetComponent looks it up.
            for (int i = 0; i < skeleton.bones.Length; i++)
            {
                Bone bone = skeleton.bones[i];
                // adds rigidbody components to all the bones
                if (!bone.missing && dict.ContainsKey(bone.name))
                {
                    RagdollPart ragdollPart = dict[bone.name];
                    GameObject obj = bone.transform.gameObject;
                    // adds a Rigidbody component
                    bone.rigidbody = obj.AddComponent<Rigidbody>();
                    bone.rigidbody.angularDrag = 1.0f;
                    bone.rigidbody.drag = 0.05f;
                    // also kickstarts the velocity so the ragdoll springs a bit
                    bone.rigidbody.AddForce(this.navAgent.velocity * bone.rigidbody.mass * 150.0f);

                    if (ragdollPart.colliderType == "box")
                    {
                        BoxCollider collider = obj.AddComponent<BoxCollider>();
                        collider.center = ragdollPart.colliderOffset;
                        collider.size = ragdollPart.colliderSize;
                        bone.collider = collider;
                    }
                    else if (ragdollPart.colliderType == "capsule")
                    {
                        CapsuleCollider collider = obj.AddComponent<CapsuleCollider>();
                        collider.center = ragdollPart.colliderOffset;
                        collider.radius = ragdollPart.colliderSize.x;
                        collider.height = ragdollPart.colliderSize.y;
                        collider.direction = ragdollPart.direction;
                        bone.collider = collider;
                    }

                    if (ragdollPart.attachment != string.Empty)
                    {
                        CharacterJoint joint = obj.AddComponent<CharacterJoint>();
                        // A missing parent has no Rigidbody, leaving connectedBody null, which
                        // ties the part to the world.
                        joint.connectedBody = skeleton.bonesByName[ragdollPart.attachment].transform.GetComponent<Rigidbody>();
                        bone.joint = joint;
                    }
                }
            }
        }
    }
    /// <summary>
    /// A weapon that already exists is always removed first; dontDrop destroys it instead of
    /// dropping it loose at the right hand.
    /// </summary>
    public void SetWeapon(Weapon w, bool dontDrop = false)
    {
        // drops the current weapon
        if (this.weapon != null)
        {
            if (!dontDrop)
            {
                this.weapon.OnDrop();
                this.weapon.transform.position = skeleton.bonesByName["RightItem"].transform.position;
            }
            else
            {
                UnityEngine.Object.Destroy(weapon.gameObject);
            }
            this.weapon = null;
        }
        // spawns the weapon that was passed into this function
        if (w != null)
        {
            // copies from the base weapon prefab
            bool dontspawnentities = Main.dontSpawnEntities;
            Main.dontSpawnEntities = false;
            this.weapon = UnityEngine.Object.Instantiate<Weapon>(w);
            Main.dontSpawnEntities = dontspawnentities;

            // binds the weapon in the armature
            this.weapon.transform.parent = this.transform.Find("Armature/Hips/Spine/Chest/RightShoulder/RightUpperArm/RightLowerArm/RightHand/RightItem");
            this.weapon.transform.localEulerAngles = new Vector3(270.0f, 0.0f, 90.0f);

            // #GameJam
            this.weapon.transform.localPosition = Robot.weaponOffsets[this.weapon.weaponId];
            // Keeps the robot's own bullets from hitting itself or its skinned collider.
            this.weapon.bulletIgnoredObjects = new GameObject[]
            {
                base.gameObject,
                this.skinnedCollider.gameObject
            };
            
            // binds to the animator
            this.weapon.anim = this.anim;
            this.weapon.owner = base.gameObject;

            this.weapon.OnSelect();
        }
        else
        {
            this.weapon = null;
        }
    }

    // so the bullet can hit this character
    public override bool OnHit(Ray ray, RayHitInfo hit, DamageType damageType, float damage, float rigidbodyForce)
    {
        // makes hit markers sound (the PlaySound function is a monster and I will update it in the next project)
        Main.PlaySound("MetalImpact" + UnityEngine.Random.Range(1, 5), hit.point, 1f, 30f, false, null, 1f, 0.6f, 0f, false, 5);
        // checks if the bullet hit a triangle of the skeleton mesh
        if (hit.triangleIndex >= 0 && damageType != DamageType.Physics)
        {
            // finds the bone that owns the hit triangle
            for (int i = 0; i < skeleton.bones.Length; i++)
            {
                Bone bone = skeleton.bones[i]; 
                if (bone.triangleIds != null)
                {
                    for (int j = 0; j < bone.triangleIds.Length; j++)
                    {
                        if (bone.triangleIds[j] == hit.triangleIndex)
                        {
                            // if your bullet hits a missing bone, go up the bones hierarchy until we find one that isnt
                            if (bone.missing) 
                            {
                                // A hit on a missing bone moves up to the nearest parent that is
                                // still there; if none is left, the hit is ignored and no damage
                                // is done.
                                while (bone.missing)
                                {
                                    bone = bone.parent;
                                    if (bone == null)
                                    {
                                        return true;
                                    }
                                }
                            }
                            
                            // damages the robot based off the victim bone damage multiplier
                            if (!isDead)
                            {
                                // Head 2x, Neck 3x, Spine 1.5x, shoulders 2x; with 3 health, a
                                // 1-damage hit on the neck kills at once.
                                float dmg = damage * bone.damageScale;
                                health -= dmg;

                                // makes the robot speak soon if they got hit hard
                                if (dmg >= 1.0f)
                                {
                                    speakDelay = 0.01f;
                                }

                                // does the robot die?
                                if (health <= 0)
                                {
                                    Die();
                                    // slowmo to the robot, but it takes time to transition from 1.0 to 0.2 time values so its shorter than expect
                                    float time = 0.75f;
                                    if (bone.name == "Head" || bone.name == "Neck")
                                    {
                                        time = 1.5f;
                                    }
                                    Main.slowmotionTime = Mathf.Max(Main.slowmotionTime, time);
                                }
                            }

                            // gibs the hit bone's fallback
                            if (damage > 0.0f)
                            {
                                // The head and neck only gib once the robot is dead; Awake keeps
                                // the hips, spine and chest from gibbing at all.
                                if (!bone.fallback.gibOnlyOnDeath || isDead)
                                {
                                    if (bone.fallback.destroyable || bone.gibFallback)
                                    {
                                        // losing the right hand drops the weapon
                                        if (weapon != null)
                                        {
                                            // Gibbing any bone above RightItem drops the weapon
                                            // and flags the missing hand for the animator.
                                            if (bone.fallback.IsParentOf(skeleton.bonesByName["RightItem"], false))
                                            {
                                                SetWeapon(null);
                                                anim.SetBool("RightHandMissing", true);
                                            }
                                        }

                                        // robots loses their balance when they cant stand straight on their two feet
                                        if (bone.fallback.IsParentOf(skeleton.bonesByName["RightFoot"], true) || bone.fallback.IsParentOf(skeleton.bonesByName["LeftFoot"], true))
                                        {
                                            canMove = false;
                                            anim.SetBool("LegsMissing", true);
                                            anim.SetLayerWeight(1, 0.0f);
                                            
                                            fireCooldown = 2.5f;
                                            navAgent.enabled = false; // no walking
                                        }
                                        
                                        bone.fallback.Gib(ray.direction * 2.5f); // gibs it
                                    }
                                }
                            }

                            // adds force if the bone has a rigidbody
                            if (bone.rigidbody != null)
                            {
                                bone.rigidbody.AddForce(ray.direction * rigidbodyForce);
                            }
                            else if (bone.parent != null)
                            {
                                // adds force to the bone's parent's rigidbody
                                if (bone.parent.rigidbody != null)
                                {
                                    bone.parent.rigidbody.AddForce(ray.direction * rigidbodyForce);
                                }
                            }

                            return true;
                        }
                    }
                }
            }
        }

        // if the bullet doesnt hit an indice for some reason, just apply damage pretty much
        health -= damage;

        // makes the robot speak soon if they got hit hard
        if (damage >= 1.0f)
        {
            speakDelay = 0.01f;
        }

        if (health <= 0)
        {
            Die();
        }

        return true;
    }
}
