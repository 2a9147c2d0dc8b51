/*
 * Runs a first-person player each frame. Update handles use prompts, pickup, throwing, kicking and
 * punching, then calls Movement for physics and UpdateCamera for view, head bob and viewmodel
 * sway. Movement combines WASD input, V or double-tap dodges, a timed slide, jumps and a downward
 * ground raycast into one CharacterController.Move. SetWeapon owns the equipped Weapon: it
 * destroys the old one, then parents the new one to the viewmodel hand and wires it to this
 * player. OnHit and Die switch on the isDead state that the other methods check, and Save and Load
 * share one field order.
 */
using System;
using System.IO;
using LitJson;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Implements IHittable so damage casts reach OnHit; needs a CharacterController on the same object
/// and the cam and viewmodel references assigned.
/// </summary>
public class Player : MonoBehaviour, IHittable
{
  public Vector3 velocity = Vector3.zero;
  public float jumpSpeed = 9f;
  public Weapon weapon;
  public bool isDead;
  public bool canSlowmoJump;
  public bool godMode;

  /// <summary>
  /// When true, Update skips Movement, so velocity, ground state, bob and slide timers freeze while
  /// camera and weapon input keep running.
  /// </summary>
  public bool noPhysics;

  /// <summary>
  /// False zeroes movement input in Movement and blocks jumping; the kick clears it and its kickEnd
  /// delegate sets it back.
  /// </summary>
  private bool canMove = true;
  public float moveSpeed = 10f;
  public Vector3 gravity = new Vector3(0, -19f, 0);

  public bool onGround;
  private float timeOnGround;

  /// <summary>
  /// Set for the length of a kick; while true, throwing, kicking, punching and weapon fire input
  /// are all refused.
  /// </summary>
  public bool isBusy;

  public Vector3 position {
    get {
      return transform.position;
    }
  }
  /// <summary>
  /// Body midpoint, 1 unit above the feet or 0.5 while sliding, matching the shorter collider
  /// Movement sets for a slide.
  /// </summary>
  public Vector3 center {
    get {
      return transform.position + new Vector3(0, isSliding ? 0.5f : 1f, 0);
    }
  }
  public float shootAtHeight {
    get {
      return isSliding ? 0.5f : 1.5f;
    }
  }

  /// <summary>
  /// The first tap of a direction key and when it happened, compared by Movement to detect a
  /// double-tap dodge.
  /// </summary>
  private float lastMovementKeyTime;
  private KeyCode lastMovementKey;
  /// <summary>
  /// Marks a dodge already in the air; Movement's local of the same name is only this frame's dodge
  /// request.
  /// </summary>
  private bool isDodging;

  private Vector2 slideVelocity;
  private bool slideOnLand;
  private bool isSliding;
  private float slideTime;
  private float slideCameraRoll;
  /// <summary>
  /// Cooldown after a slide ends, counted down in Movement; a grounded slide can't start until it
  /// reaches zero.
  /// </summary>
  private float slideDelay;
  /// <summary>
  /// Cooldown after landing from a dodge, counted down from dodgeDelayMax before another dodge is
  /// allowed.
  /// </summary>
  private float dodgeDelay;

  private float footstepVolume = 0.8f;

  private const float slideDelayMax = 0.5f;
  private const float dodgeDelayMax = 0.2f;

  /// <summary>
  /// Accumulated camera pitch (x), yaw (y) and roll (z) in degrees; the body follows y and the
  /// camera takes the rest locally.
  /// </summary>
  public Vector3 camRot;

  /// <summary>
  /// Head-bob offset, the sine of bobTime (a phase in radians advanced by bobFrequency per second)
  /// times bobStrength.
  /// </summary>
  private float bob;
  public float bobTime;
  private float bobFrequency = 23;
  private float bobStrength = 0.01f;
  private float rollOffset;

  public float mouseFactor = 1f;

  public Camera cam;
  public Camera viewmodelCam;
  public Transform camFocus;
  public SkinnedMeshRenderer viewmodel;
  private Animator viewmodelAnim;
  private Quaternion viewmodelRot;

  private bool leftArmVisible = true;
  private bool rightArmVisible = true;

  /// <summary>
  /// Largest random angle in degrees added to the camera each frame; UpdateCamera decays it toward
  /// zero.
  /// </summary>
  public float cameraShake;

  public Room room;

  private Transform leftArm;
  private Transform rightArm;
  private Transform leftLeg;
  private Transform rightLeg;
  private bool leftLegVisible;
  private bool rightLegVisible;

  public CharacterController charControl;

  private float lastSoundTime;

  private bool showUsePrompt;

  /// <summary>
  /// A throw waits out throwDelay before the weapon detaches, so the Throw animation plays first.
  /// </summary>
  private bool isThrowing;
  private float throwDelay;

  /// <summary>
  /// punchTime counts down from 1.1 s during a punch; punchHit limits each punch to one landed hit.
  /// </summary>
  public bool isPunching;
  private float punchTime;
  private bool punchHit;

  public Transform rightItem;

  /// <summary>
  /// Takes the starting view angles from the body and registers the camera in Main. It creates a
  /// free-standing CameraFocus object that LateUpdate moves for depth of field, then finds the
  /// viewmodel limb bones by path. SetWeapon(null) starts the player unarmed.
  /// </summary>
  public void Awake()
  {
    camRot = transform.eulerAngles;
    Main.camera = cam;
    viewmodelAnim = viewmodel.GetComponent<Animator>();
    charControl = GetComponent<CharacterController>();
    camFocus = new GameObject("CameraFocus").transform;
    cam.GetComponent<DepthOfField>().focalTransform = camFocus;

    leftArm = transform.Find("Camera/Viewmodel/ViewmodelArmature/LeftUpperArm");
    rightArm = transform.Find("Camera/Viewmodel/ViewmodelArmature/RightUpperArm");
    leftLeg = transform.Find("Camera/Viewmodel/ViewmodelArmature/LeftUpperLeg");
    rightLeg = transform.Find("Camera/Viewmodel/ViewmodelArmature/RightUpperLeg");

    SetWeapon(null);
  }

  public void Update()
  {
    // Resolved from the camera position every frame, even while paused.
    room = Room.GetRoom(cam.transform.position);

    if(!Main.isPaused)
    {
      // handle interaction with active objects
      RayHitInfo hit;
      // The use ray reaches 3 units on the Trigger and Weapon layers. showUsePrompt is reset
      // first, so OnGUI only shows the prompt while something usable is aimed at.
      Ray ray = new Ray(cam.transform.position, cam.transform.forward);
      showUsePrompt = false;
      if(!Main.isLoading && Main.Raycast(ray, out hit, 3f, new [] {"Trigger", "Weapon"}))
      {
        UseTrigger useTrigger = hit.collider.GetComponent<UseTrigger>();
        if(useTrigger != null && useTrigger.canBeUsed)
        {
          showUsePrompt = true;
          if(Main.GetKeyDown(KeyCode.E))
          {
            useTrigger.ActivateTrigger();
          }
        }

        // Pickup is only offered when empty-handed and only for a weapon with no owner; passing
        // true makes SetWeapon take this world object rather than a copy.
        if(weapon == null)
        {
          Weapon hitWeapon = hit.collider.GetComponent<Weapon>();
          if(hitWeapon != null && hitWeapon.owner == null)
          {
            showUsePrompt = true;
            if(Main.GetKeyDown(KeyCode.E))
            {
              SetWeapon(hitWeapon, true);
            }
          }
        }
      }

      if(isThrowing)
      {
        throwDelay -= Time.deltaTime;
        if(throwDelay <= 0f)
        {
          // When the delay runs out, the weapon is dropped 1 unit in front of the camera and
          // launched along the view. weapon is cleared before SetWeapon(null) so SetWeapon doesn't
          // destroy the thrown object.
          throwDelay = 0f;
          weapon.OnDrop();
          weapon.transform.position = cam.transform.position + cam.transform.forward * 1f;
          if(weapon.rigidbody != null)
          {
            weapon.rigidbody.velocity = cam.transform.forward * weapon.throwSpeed;
          }
          weapon = null;
          SetWeapon(null);
          isThrowing = false;
        }
      }

      // if we're done we can start checking for other stuff
      if(Main.GetKeyDown(KeyCode.F) && Main.cheatString != "idkf" && !isBusy && !isDead && weapon != null)
      {
        // Pressing F only starts the animation and the 0.35 s timer; the detach happens in the
        // block above.
        viewmodelAnim.SetTrigger("Throw");
        isThrowing = true;
        throwDelay = 0.35f;
      }

      if(Main.GetKeyDown(KeyCode.Q) && !isBusy && !isDead && !isSliding)
      {
        // The kick locks movement and other actions, then queues a timeline of delegates: sound,
        // forward lunge, damage cast, control release and leg hide.
        viewmodelAnim.SetTrigger("MeleeKick");
        canMove = false;
        isBusy = true;
        rightLegVisible = true;
        
        // set up coroutines
        this.CancelAllDelegates();
        this.InvokeDelegate("kickSound", 0.041f, (sender, e) =>
        {
          Main.PlaySound2D("Kick");
        });
        this.InvokeDelegate("kickAttackStart", 0.31f, (sender, e) =>
        {
          // The lunge only happens on the ground and adds 12.5 along the full camera forward,
          // vertical part included.
          if(onGround)
          {
            velocity += cam.transform.forward * 12.5f;
          }  
        });
        this.InvokeDelegate("kickAttack", 0.327f, 0.175f, (sender, e) =>
        {
          float range = 2.5f;
          ray = new Ray(cam.transform.position, cam.transform.forward);
          // A 0.33-radius spherecast over 2.5 units from the camera, excluding the player's own
          // object, deals Kick damage 3 with force 6000.
          if(Main.DamageSpherecast(ray, out hit, range, 0.33f, this.gameObject, new [] {"Default", "Static", "EnemyMesh", "Gibs", "Barrel"}, null, DamageType.Kick, 3f, 6000f))
          {
            // do kick impact stuff
            if(hit.collider.gameObject.layer == LayerMask.NameToLayer("Gibs"))
            {
              hit.collider.attachedRigidbody.AddForce(ray.direction * 5000f);
            }
            Main.EmitParticles("Sparks", hit.point - cam.transform.forward * 0.005f, 1);
            Main.PlaySound("MetalImpact" + UnityEngine.Random.Range(1, 5), hit.point, 1f, 30f);
            
            // A kick that lands in midair pushes the player back along the view at 10 units per
            // second, a recoil off the target.
            if(!onGround)
            {
              velocity -= cam.transform.forward * 10f;
            }
            // Once something is hit, the running kickAttack delegate is cancelled.
            this.CancelCurrentDelegate();
          }
        });
        // At 0.62 s controls come back and mouseFactor is reset to 1.
        this.InvokeDelegate("kickEnd", 0.62f, (sender, e) =>
        {
          // emable controls
          canMove = true;
          isBusy = false;
          mouseFactor = 1f;
        });

        this.InvokeDelegate("hideLeg", 1f, (sender, e) =>
        {
          rightLegVisible = false;
        });
      }

      if(!noPhysics)
      {
        Movement();
      }
      
      UpdateCamera();
      
      if(!isDead)
      {
        if(weapon != null)
        {
          // Primary fire is true only on the press frame, secondary while held. Shots originate at
          // the camera, not the viewmodel.
          weapon.primaryFire = Main.GetMouseButtonDown(0) && !isBusy;
          weapon.secondaryFire = Main.GetMouseButton(1) && !isBusy;
          weapon.shootPosition = cam.transform.position;
          weapon.shootRotation = cam.transform.rotation;
        }
        else if(isPunching)
        {
          // punchTime starts at 1.1, so damage is tried from 0.3 s to 0.6 s after the punch
          // begins, until the first hit.
          if(punchTime > 0.5f && punchTime < 0.8f && !punchHit)
          {
            float punchRange = 3f;
            ray = new Ray(cam.transform.position, cam.transform.forward);
            // Same cast as the kick but with radius 0.2, range 3 and Bullet damage.
            if(Main.DamageSpherecast(ray, out hit, punchRange, 0.2f, this.gameObject, new [] {"Default", "Static", "EnemyMesh", "Barrel"}, null, DamageType.Bullet, 3f, 6000f))
            {
              // do kick impact stuff
              if(hit.collider.gameObject.layer == LayerMask.NameToLayer("Gibs"))
              {
                hit.collider.attachedRigidbody.AddForce(ray.direction * 5000f);
              }
              Main.EmitParticles("Sparks", hit.point - cam.transform.forward * 0.005f, 1);
              Main.PlaySound("MetalImpact" + UnityEngine.Random.Range(1, 5), hit.point, 1f, 30f);
              punchHit = true;
            }
          }
          punchTime -= Time.deltaTime;

          // Comparing the previous value (punchTime + deltaTime) with the new one plays the swing
          // exactly once, on the frame the timer crosses 0.95, about 0.15 s in.
          if(punchTime < 0.95 && punchTime + Time.deltaTime >= 0.95f)
          {
            Main.PlaySound2D("Swing" + UnityEngine.Random.Range(1, 4));
          }

          // While a punch runs, this branch takes priority, so further clicks are ignored until it
          // ends at zero.
          if(punchTime < 0f)
          {
            punchTime = 0f;
            isPunching = false;
          }
        }
        else if(Main.GetMouseButtonDown(0) && !isBusy)
        {
          // A punch starts only when unarmed and not busy.
          isPunching = true;
          punchHit = false;
          punchTime = 1.1f;
          rightArmVisible = true;
          viewmodelAnim.SetFloat("Random", UnityEngine.Random.value);
          viewmodelAnim.SetTrigger("PrimaryFire");
          viewmodelAnim.SetTrigger("PrimaryFire");
          viewmodelAnim.SetTrigger("PrimaryFire");
        }
      }
    }
  }

  public void FixedUpdate()
  {
    
  }

  public void LateUpdate()
  {
    // The ray runs from screen centre with no range limit and ignores the player, so depth of
    // field focuses on what is under the crosshair. If nothing is hit, the focus keeps its last
    // point.
    if(Main.camDOF != null && Main.camDOF.enabled)
    {
      RayHitInfo hit;
      if(Main.Raycast(cam.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0.5f)), out hit, Mathf.Infinity, null, new [] {gameObject}, true))
      {
        camFocus.transform.position = hit.point;
      }
    }

    // viewmodel stuff
    if(weapon != null)
    {
      // Re-pins the weapon to the hand after animation each frame, in the same local pose
      // SetWeapon gives it.
      weapon.transform.localPosition = new Vector3(0, 0, 0);
      weapon.transform.localEulerAngles = new Vector3(270, 0, 90);
    }

    // Huge local bounds stop Unity from culling the skinned viewmodel when animation moves it
    // outside its computed bounds.
    Bounds bounds = viewmodel.localBounds;
    bounds.extents = new Vector3(1000, 1000, 1000);
    viewmodel.localBounds = bounds;
  }

  public void OnAnimatorIK(int layer)
  {
    
  }

  public void OnGUI()
  {
    GUI.color = new Color(1, 1, 1, 0.5f);
    // A 32x32 crosshair at half opacity, centred on screen. The death prompt takes precedence over
    // the use prompt below.
    GUI.DrawTexture(new Rect(Screen.width / 2f - 16, Screen.height / 2f - 16, 32, 32), Main.instance.crosshair);
    GUI.color = new Color(1, 1, 1, 1);

    if(isDead)
    {
      GUI.skin.label.alignment = TextAnchor.MiddleCenter;
      GUI.Label(new Rect(0, 128, Screen.width, Screen.height), "Press R to retry");
    }
    else if(showUsePrompt)
    {
      GUI.skin.label.alignment = TextAnchor.MiddleCenter;
      GUI.Label(new Rect(0, 128, Screen.width, Screen.height), "[E] Use");
    }
  }

  /// <summary>
  /// Any held weapon is destroyed first. Unless noInstantiation is true, w is treated as a template
  /// and cloned. Main.dontSpawnEntities is forced false only around the Instantiate, then restored.
  /// </summary>
  public void SetWeapon(Weapon w, bool noInstantiation = false)
  {
    if(weapon != null)
    {
      Destroy(weapon.gameObject);
      weapon = null;
    }

    if(w != null)
    {
      bool dontSpawnEntities = Main.dontSpawnEntities;
      Main.dontSpawnEntities = false;
      weapon = noInstantiation ? w : GameObject.Instantiate(w.gameObject).GetComponent<Weapon>();
      Main.dontSpawnEntities = dontSpawnEntities;
      
      // Parents to the RightItem slot under the viewmodel's right hand and moves the weapon's root
      // onto the Viewmodel layer.
      weapon.transform.parent = viewmodel.transform.Find("ViewmodelArmature/RightUpperArm/RightLowerArm/RightHand/RightItem");
      weapon.transform.localPosition = new Vector3(0, 0, 0);
      weapon.transform.localEulerAngles = new Vector3(270, 0, 90);
      weapon.gameObject.layer = LayerMask.NameToLayer("Viewmodel");

      // Bullets skip the player. Setting owner also stops Update from offering this weapon for
      // pickup, since pickup requires a null owner.
      weapon.bulletIgnoredObjects = new [] {gameObject};
      weapon.player = this;
      weapon.owner = gameObject;
      weapon.anim = viewmodelAnim;
      weapon.OnSelect();

      // WeaponId drives the viewmodel animator; the unarmed branch sets -1.
      viewmodelAnim.SetInteger("WeaponId", weapon.weaponId);
      leftArmVisible = weapon.useLeftHand;
      rightArmVisible = true;
    }
    else
    {
      viewmodelAnim.SetInteger("WeaponId", -1);

      // The left arm hides after a 0.3 s delay, letting the unequip animation play out, unless a
      // weapon that uses it was taken meanwhile.
      this.InvokeDelegate("hideLeftHand", 0.3f, (sender, e) =>
      {
        // Reads weapon when the delegate runs, not when it was scheduled.
        leftArmVisible = weapon != null && weapon.useLeftHand;
      });
    }
  }

  public void UpdateCamera()
  {
    if(!isDead)
    {
      // Pitch is clamped to -90..85 and yaw wrapped into [0, 359.99). Input is scaled by
      // sensitivity and mouseFactor and is zero without focus.
      camRot.x = Mathf.Clamp(camRot.x - (Main.hasFocus ? Main.GetAxis("AimY") : 0f) * Main.mouseSensitivity * mouseFactor, -90f, 85f);
      camRot.y = Mathf.Repeat(camRot.y + (Main.hasFocus ? Main.GetAxis("AimX") : 0f) * Main.mouseSensitivity * mouseFactor, 359.99f);
      camRot.z = Mathf.Lerp(camRot.z, isSliding ? slideCameraRoll : rollOffset, Time.deltaTime * 10f);
      // Eye height eases toward 0.75 while sliding, or 1.8 plus bob otherwise.
      cam.transform.localPosition = new Vector3(0f, Mathf.Lerp(cam.transform.localPosition.y, isSliding ? 0.75f : 1.8f + bob, Time.deltaTime * 6f));
      // The viewmodel lags the camera. In the air it pitches by velocity.y degrees, so falling at
      // 10 tilts it 10 degrees. Unscaled time keeps sway speed unchanged in slow motion.
      viewmodelRot = Quaternion.Lerp(viewmodelRot, cam.transform.rotation * Quaternion.Euler(onGround ? 0f : velocity.y, 0f, rollOffset * 0.75f), Time.unscaledDeltaTime * 12f);
    }
    else
    {
      // When dead, the camera drifts toward -45 pitch, spins yaw at 10 degrees per second and
      // sinks toward 0.05 height.
      camRot.x = Mathf.Lerp(camRot.x, -45f, Time.deltaTime * 0.3f);
      camRot.y -= Time.deltaTime * 10;
      camRot.z = Mathf.Lerp(camRot.x, 45f, Time.deltaTime * 0.3f);
      cam.transform.localPosition = Vector3.Lerp(cam.transform.localPosition, new Vector3(0, 0.05f, 0), Time.deltaTime * 2f);
      viewmodelRot = Quaternion.Lerp(viewmodelRot, cam.transform.rotation * Quaternion.Euler(90, 0, -90), Time.deltaTime * 0.4f);
    }

    // The body yaw chases camRot.y. The camera's local yaw is the difference, so the camera's
    // world yaw equals camRot.y despite the body's lag.
    transform.eulerAngles = new Vector3(0f, Mathf.LerpAngle(transform.eulerAngles.y, camRot.y, Time.deltaTime * 10f), 0f);
    cam.transform.localEulerAngles = new Vector3(camRot.x, camRot.y - transform.eulerAngles.y, camRot.z);

    if(cameraShake > 0f)
    {
      cam.transform.localEulerAngles += new Vector3(UnityEngine.Random.Range(-cameraShake, cameraShake), UnityEngine.Random.Range(-cameraShake, cameraShake), 0);
      // While alive, the decay rate averages scaled and unscaled delta time and then triples it,
      // so shake still fades under a slowed time scale.
      cameraShake = Mathf.Lerp(cameraShake, 0f, isDead ? Time.unscaledDeltaTime : Mathf.Lerp(Time.deltaTime, Time.unscaledDeltaTime, 0.5f) * 3f);
      if(cameraShake < 0f)
      {
        cameraShake = 0f;
      }
    }

    viewmodel.transform.rotation = viewmodelRot;
    viewmodel.transform.localPosition = new Vector3(0f, bob * 0.5f, 0f);
  }

  /// <summary>
  /// Returns false under godMode and true otherwise, even if already dead. Knockback is 8 along the
  /// ray times 1 minus the clamped speed: standing still gives 8, speed 0.5 gives 4, and speed 1 or
  /// more gives none.
  /// </summary>
  public bool OnHit(Ray ray, RayHitInfo hit, DamageType damageType, float damage, float rigidbodyForce)
  {
    if(godMode)
    {
      return false;
    }

    if(!isDead)
    {
      Die();
      velocity += ray.direction * 8f * (1f - Mathf.Clamp01(velocity.magnitude));
    }
    return true;
  }

  /// <summary>
  /// Has no effect once dead. Moving to Ignore Raycast takes the body out of later casts. It also
  /// enables the glitch and grain effects, plays the noise sounds, resets Main.timeScale to 1 and
  /// sets shake to 10.
  /// </summary>
  public void Die()
  {
    if(!isDead)
    {
      gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
      isDead = true;
      cam.GetComponent<GlitchEffect>().enabled = true;
      cam.GetComponent<NoiseAndGrain>().enabled = true;
      Main.PlaySound2D("Noise", 1f, 1f, true, 0f);
      Main.PlaySound2D("WhiteNoise", 1f, 1f, true, 0f);
      Main.timeScale = 1f;
      cameraShake = 10f;
    }
  }

  public void Movement()
  {
    if(Time.deltaTime == 0f)
    {
      Debug.Log("division by zero");
    }
    // Each axis is -1, 0 or 1 from opposing keys; pressing both of a pair cancels to 0.
    Vector2 input = new Vector2((Main.GetKey(KeyCode.D) ? 1f : 0f) - (Main.GetKey(KeyCode.A) ? 1f : 0f), (Main.GetKey(KeyCode.W) ? 1f : 0f) - (Main.GetKey(KeyCode.S) ? 1f : 0f));
    // start the dodge timer once the button is pressed
    // do this by seeing if the last time the button was pressed is within the dodge delay
    // e.g. if it's 0.15f seconds since the last press, and the dodge delay is 0.2f, then it'll count

    if(dodgeDelay > 0f)
    {
      dodgeDelay -= Time.deltaTime;
      if(dodgeDelay < 0f)
      {
        dodgeDelay = 0;
      }
    }

    // This frame's dodge request from V, allowed only with no cooldown and no slide; the
    // double-tap check below can also set it.
    bool isDodging = (dodgeDelay <= 0f && !isSliding && Main.GetKeyDown(KeyCode.V));

    if(!isDodging && !isSliding && input != Vector2.zero && dodgeDelay <= 0f)
    {
      KeyCode[] keys = {KeyCode.W, KeyCode.A, KeyCode.S, KeyCode.D};
      for(int i = 0; i < keys.Length; i++)
      {
        if(Main.GetKeyDown(keys[i]))
        {
          // check if you can dodge
          if(lastMovementKey == keys[i] && Time.unscaledTime - lastMovementKeyTime < dodgeDelayMax)
          {
            isDodging = true;
            lastMovementKeyTime = 0f;
          }
          else
          {
            lastMovementKey = keys[i];
            lastMovementKeyTime = Time.unscaledTime;
          }
          break;
        }
      }
    }

    // Normalizing after the dodge check makes diagonals no faster: (1,1) becomes about
    // (0.707,0.707).
    input.Normalize();

    if(!canMove || isDead)
    {
      input = Vector2.zero;
    }

    if(!isSliding && input.magnitude > 0f && onGround)
    {
      float lastBobTime = bobTime;
      // At 23 radians per second the phase wraps every 2π/23, about 0.27 s, and each wrap plays
      // one footstep.
      bobTime += bobFrequency * Time.deltaTime;
      if(bobTime >= Mathf.PI * 2f)
      {
        bobTime -= Mathf.PI * 2f;
        if(lastBobTime < Mathf.PI * 2f)
        {
          Main.PlaySound("Footstep" + UnityEngine.Random.Range(1, 4), transform.position, footstepVolume, 10f);
        }
      }
      bob = Mathf.Sin(bobTime) * bobStrength;
    }
    else
    {
      bobTime = 0f;
      bob = Mathf.Lerp(bob, 0f, Time.deltaTime * 10f);
    }

    // Strafing right (x = 1) eases the roll toward -5 degrees at rate 4.
    rollOffset = Mathf.Lerp(rollOffset, -input.x * 5f, Time.deltaTime * 4f);

    // handle moving platforms
    bool lastOnGround = onGround;
    onGround = charControl.isGrounded;
    Ray groundRay = new Ray(transform.position + new Vector3(0, isSliding ? 0.5f : 1f, 0), Vector3.down);
    RayHitInfo hit;
    float groundVelocity = 0;
    Vector3 groundNormal = Vector3.zero;
    Vector3 extraVelocity = Vector3.zero;
    // The ray starts at the body centre and reaches 0.025 below the feet, plus this frame's fall
    // distance. For example, falling at 10 with a 0.02 s frame adds 0.2.
    if(Main.Raycast(groundRay, out hit, (isSliding ? 0.525f : 1.025f) + (velocity.y > 0f ? 0f : -velocity.y * Time.deltaTime), new [] {"Default", "Static", "Dynamic"}))
    {
      onGround = true;
      // The vertical speed that moves the feet onto the hit point in one frame; grounded movement
      // uses it as velocity.y to stick to slopes and platforms.
      groundVelocity = (hit.point.y - transform.position.y) / Time.deltaTime;
      groundNormal = hit.normal;
      if(hit.collider.gameObject.layer == LayerMask.NameToLayer("Dynamic"))
      {
        // Objects on the Dynamic layer must carry a Lift, whose velocity the player rides.
        extraVelocity = hit.collider.GetComponent<Lift>().velocity;
      }
    }

    if(onGround)
    {
      timeOnGround += Time.deltaTime;
    }
    else
    {
      timeOnGround = 0f;
    }

    // A landing sound plays only when arriving faster than 5 downward.
    if(onGround && !lastOnGround && velocity.y < -5f)
    {
      Main.PlaySound("Footstep" + UnityEngine.Random.Range(1, 4), transform.position, footstepVolume, 10f);
    }

    Vector3 targetVelocity = transform.TransformDirection(new Vector3(input.x * moveSpeed, velocity.y, input.y * moveSpeed));
    // The blend rate is 2 when dead, 8 on the ground, 1 in the air with input and 0 otherwise, so
    // airborne movement without input keeps its momentum.
    velocity = Vector3.Lerp(velocity, targetVelocity,  (isDead ? 2f : onGround ? 8f : input.magnitude > 0f ? 1f : 0f) * Time.deltaTime);

    // handle sliding
    if(!isSliding)
    {
      if(slideDelay > 0f)
      {
        slideDelay -= Time.deltaTime;
        if(slideDelay < 0f)
        {
          slideDelay = 0f;
        }
      }

      // slideOnLand carries a press made in the air to landing. A press on the ground needs
      // movement input and an expired slideDelay.
      if(slideOnLand || ((!onGround || (input.magnitude > 0 && slideDelay <= 0f)) && Main.GetKeyDown(KeyCode.LeftShift)))
      {
        if(onGround)
        {
          isSliding = true;
          if(input.magnitude == 0f)
          {
            // With no input, the slide keeps the current horizontal direction at moveSpeed; a zero
            // velocity normalizes to zero and gives a stationary slide.
            slideVelocity = new Vector2(velocity.x, velocity.z).normalized * moveSpeed;
          }
          else
          {
            slideVelocity = new Vector2(targetVelocity.x, targetVelocity.z);
          }
          velocity.x = slideVelocity.x;
          velocity.z = slideVelocity.y;
          float sideScale = transform.InverseTransformDirection(velocity).x / moveSpeed;
          // Lerp clamps t to 0..1: sideScale 1 gives 15, -1 gives -15, 0 gives 10, and 0.5 gives
          // 12.5.
          slideCameraRoll = Mathf.Lerp(Mathf.Lerp(10f, -15f, -sideScale), 15f, sideScale);
          Main.PlaySound2D("SlideStart" + UnityEngine.Random.Range(1, 4));
          // Halves the collider for the slide; the slide-end branch restores height 2, centre 1
          // and step 0.6.
          charControl.height = 1f;
          charControl.center = new Vector3(0, 0.5f, 0);
          charControl.stepOffset = 0.3f;
          slideOnLand = false;
        }
        else
        {
          slideOnLand = true;
        }
      }
    }
    else
    {
      // resume running & movement on slide end
      slideTime += Time.deltaTime;
      // A slide lasts 0.9 s, and during it the horizontal velocity is pinned to slideVelocity,
      // overriding the blend above.
      if(slideTime > 0.9f)
      {
        slideTime = 0f;
        isSliding = false;
        slideDelay = slideDelayMax;
        charControl.height = 2f;
        charControl.center = new Vector3(0, 1, 0);
        charControl.stepOffset = 0.6f;
      }
      else
      {
        velocity.x = slideVelocity.x;
        velocity.z = slideVelocity.y;
      }
    }
    
    Vector3 jumpVelocity = Vector3.zero;
    if(onGround)
    {
      canSlowmoJump = false;
      // On the ground, vertical speed follows the ground snap plus the lift's vertical speed.
      velocity.y = extraVelocity.y + groundVelocity;
      
      // handle dodge finishing
      if(this.isDodging)
      {
        this.isDodging = false;
        dodgeDelay = dodgeDelayMax;
      }
      if(isDodging)
      {
        if(targetVelocity.x != 0f || targetVelocity.z != 0f)
        {
          // Dodges go 1.5 times the target velocity, or straight forward at 1.5 times moveSpeed
          // without input (15 at the default 10), with half a jump upward.
          velocity = targetVelocity * 1.5f;
        }
        else
        {
          velocity = transform.TransformDirection(new Vector3(0, velocity.y, moveSpeed * 1.5f));
        }
        velocity.y = jumpSpeed * 0.5f;
        // Added straight to this frame's displacement, outside the delta-time scaling.
        jumpVelocity.y += 0.03f; // small boost
        this.isDodging = true;
        Main.PlaySound("FootstepJump" + UnityEngine.Random.Range(1, 4), transform.position, footstepVolume, 10f);
      }
      else if(!isSliding && Main.GetKeyDown(KeyCode.Space) && canMove && !isDead)
      {
        // Scales the whole velocity by 1.25 before adding jumpSpeed, so running speed carries into
        // the jump.
        velocity *= 1.25f;
        velocity.y += jumpSpeed;
        jumpVelocity.y += 0.03f; // small boost
        Main.PlaySound("FootstepJump" + UnityEngine.Random.Range(1, 4), transform.position, footstepVolume, 10f);
      }
    }
    else
    {
      if((charControl.collisionFlags & CollisionFlags.Above) != 0)
      {
        // Hitting a ceiling removes upward speed.
        velocity.y = Mathf.Clamp(velocity.y, float.NegativeInfinity, 0f);
      }
      velocity += gravity * Time.deltaTime;
    }

    // Adds the lift's horizontal motion here, because its vertical part is already in velocity.y
    // when grounded.
    charControl.Move((velocity + new Vector3(extraVelocity.x, 0, extraVelocity.z)) * Time.deltaTime + jumpVelocity);
  }

  public void Save(BinaryWriter writer)
  {
    // Field order must match Load exactly; the weapon id and data follow only if a weapon is held.
    writer.Write(transform.position);
    writer.Write(camRot);
    writer.Write(velocity);
    writer.Write(isSliding);
    writer.Write(slideTime);
    writer.Write(slideCameraRoll);
    writer.Write(slideDelay);
    writer.Write(slideOnLand);
    writer.Write(slideVelocity);
    bool containsWeapon = weapon != null;
    writer.Write(containsWeapon);
    if(containsWeapon)
    {
      writer.Write(weapon.weaponId);
      weapon.Save(writer);
    }
  }

  public void Load(BinaryReader reader)
  {
    transform.position = reader.ReadVector3();
    camRot = reader.ReadVector3();
    // Sets body yaw straight from camRot.y so the view doesn't swing into place after loading.
    transform.eulerAngles = new Vector3(0, camRot.y, 0);
    velocity = reader.ReadVector3();
    isSliding = reader.ReadBoolean();
    slideTime = reader.ReadSingle();
    slideCameraRoll = reader.ReadSingle();
    slideDelay = reader.ReadSingle();
    slideOnLand = reader.ReadBoolean();
    slideVelocity = reader.ReadVector2();
    bool containsWeapon = reader.ReadBoolean();
    if(containsWeapon)
    {
      int weaponId = reader.ReadInt32();
      Debug.Log(weaponId);
      // Rebuilds the weapon by cloning its weaponTypes entry, then lets it read its own data.
      SetWeapon(Main.instance.weaponTypes[weaponId]);
      weapon.Load(reader);
    }
    else
    {
      SetWeapon(null);
    }
  }
}
