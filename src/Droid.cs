/*
 * A Mob that chases and shoots at the object named Player. StaticInit must run before any Awake,
 * because Awake copies the shared skeleton it loads. While activated, each Update steers the
 * navigation agent toward the player. LateUpdate runs after animation: it turns the head and both
 * gun bones toward a point one unit above the player, then fires a volley every 0.1 seconds.
 */
using UnityEngine;
public class Droid : Mob, IHittable
{
  public static Skeleton baseSkeleton;
  public static string skeletonPath = "Objects/Actors/Droid/Droid";
  public static string meshPath = "Objects/Actors/Droid/Droid";

  public bool activated;
  /// <summary>
  /// Seconds left until the next volley; LateUpdate counts it down and resets it to 0.1 after each
  /// shot.
  /// </summary>
  public float fireDelay;
  /// <summary>
  /// Cycles 0, 1, 2 to choose where along the gun barrel each volley spawns.
  /// </summary>
  public int fireNum;

  public static void StaticInit()
  {
    baseSkeleton = Skeleton.Load(skeletonPath);
    baseSkeleton.LoadMeshes(meshPath);
  }

  public static void StaticUpdate()
  {
  }

  public override void Awake()
  {
    base.Awake();

    skeleton = baseSkeleton.Copy();
    skeleton.SetTransforms(this, transform.Find("Armature"), skinnedRenderer.bones);
  }

  public override void Update()
  {
    base.Update();

    if (activated)
    {
      var player = GameObject.Find("Player");
      navAgent.SetDestination(player.transform.position);
    }
  }

  public void LateUpdate()
  {
    var player = GameObject.Find("Player");
    var playerPos = player.transform.position + new Vector3(0, 1, 0);

    var head = skeleton.bonesByName["Head"].transform;
    var leftGun = skeleton.bonesByName["GunLeft"].transform;
    var rightGun = skeleton.bonesByName["GunRight"].transform;

    head.eulerAngles = head.GetLookEulerRotation(playerPos) + new Vector3(0, 0, -90);
    leftGun.eulerAngles = leftGun.GetLookEulerRotation(playerPos) + new Vector3(270, 0, 90);
    rightGun.eulerAngles = rightGun.GetLookEulerRotation(playerPos) + new Vector3(270, 0, 90);

    // Do shooting
    if (activated)
    {
      if (fireDelay > 0)
      {
        fireDelay -= Time.deltaTime;
      }
      else
      {
        fireDelay = 0.1f;
        var guns = new Transform[2]{leftGun, rightGun};
        for (var i = 0; i < guns.Length; i++)
        {
          var gun = guns[i];
          var pos = gun.position;
          // With the 0.11 offset, volley 0 spawns behind the bone, volley 1 at it and volley 2
          // ahead of it, so successive shots change position.
          if (fireNum == 0)
            pos -= gun.forward * 0.11f;
          else if (fireNum == 2)
            pos += gun.forward * 0.11f;
          var rot = gun.rotation * Quaternion.Euler(0, 270, 0);
          var bullet = Main.Instantiate(Main.instance.bulletPrefab, pos, rot).GetComponent<Bullet>();
          // Bullets ignore both the droid and its skinned collider's object, so they don't hit the
          // shooter.
          bullet.ignoredObjects = new GameObject[] {gameObject, skinnedCollider.gameObject};
          bullet.owner = gameObject;
          bullet.damage = 1.5f;
        }
        Main.PlaySound("MinigunFire", transform.position);
        if (fireNum >= 2)
          fireNum = 0;
        else
          fireNum++;
      }
    }
  }
}
