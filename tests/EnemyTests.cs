/*
 * Tests for enemy behaviour: robots spotting, chasing, shooting and punching the player, per-bone
 * damage, gibbing, ragdoll and slow motion, the droid's aiming and firing, barrel chain
 * explosions, and breaking glass. ArmedPlayerFacing gives the player a pistol and places a robot
 * 6.5 units back; Shoot fires once and then plays eight more. Health traces from the assertions
 * show a robot starts at 3: a shot that hits no bone leaves it at 3.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class EnemyTests
{
  /// <summary>
  /// The bone name is passed on to WeaponTests.SpawnRobot, and the tests then expect that bone to
  /// take the shot.
  /// </summary>
  static Robot ArmedPlayerFacing(Game game, string bone)
  {
    WeaponTests.TakePistol(game);
    // Aimed low so that the recoil keeps the next shots on the robot.
    game.Turn(0, 10);
    return WeaponTests.SpawnRobot(game, new Vector3(0, 0, -6.5f), bone);
  }

  static void Shoot(Game game) => game.Play("Mouse1", "8");

  static bool Missing(Robot robot, string bone) => robot.skeleton.bonesByName[bone].missing;

  [Fact]
  public void RobotSpotsAlertsChasesAndShootsThePlayer()
  {
    var game = new Game();
    // After 120 more, the robot must have fired (fewer than 60 rounds left), moved closer (z below
    // 22) and killed the player. The dead player is moved to the Ignore Raycast layer.
    game.Play("E", "120");
    Robot robot = game.Find<Robot>();
    Assert.True(robot.alerted);
    Assert.True(robot.weapon.ammo < 60);
    Assert.True(game.player.isDead);
    Assert.Equal(LayerMask.NameToLayer("Ignore Raycast"), game.player.gameObject.layer);
    Assert.True(robot.transform.position.z < 22);
  }

  [Fact]
  public void ArmedRobotTurnsAndAimsAtThePlayer()
  {
    var game = new Game();
    Robot robot = WeaponTests.SpawnRobot(game, new Vector3(0, 0, -4), null);
    robot.transform.rotation = Quaternion.identity;
    game.Play("40");
    // Starting from identity, the robot must end within 60° of a yaw of 180. It must look within 1
    // unit of a point one unit above the player, with right-hand IK weight above 0.1.
    Assert.InRange(Mathf.Abs(Mathf.DeltaAngle(robot.transform.eulerAngles.y, 180)), 0, 60);
    Assert.True(Vector3.Distance(robot.anim.lookAtPosition, game.player.transform.position + Vector3.up) < 1);
    Assert.True(robot.anim.GetIKPositionWeight(AvatarIKGoal.RightHand) > 0.1f);
  }

  [Fact]
  public void UnarmedRobotPunchesThePlayer()
  {
    var game = new Game();
    Robot robot = WeaponTests.SpawnRobot(game, new Vector3(0, 0, -5), null);
    // Removing the weapon makes the robot use its melee punch instead.
    robot.SetWeapon(null, true);
    game.Play("90");
    Assert.True(robot.anim.GetBool("MeleePunch"));
    Assert.True(game.player.isDead);
  }

  [Fact]
  public void HeadshotsHurtDoubleGibOnlyOnceDeadAndEndInRagdollAndSlowMotion()
  {
    var game = new Game();
    Robot robot = ArmedPlayerFacing(game, "Head");
    // The speak delay is cleared before the first hit, after which the output must contain
    // RobotSpeaking.
    Robot.globalSpeakDelay = 0;
    Shoot(game);
    // A head shot costs 2 (3 → 1) without gibbing; the second head shot kills and gibs the head.
    Assert.Equal(1, robot.health);
    Assert.False(Missing(robot, "Head"));
    Assert.Contains("sound: RobotSpeaking", game.Output);
    Shoot(game);
    Assert.True(robot.isDead);
    Assert.True(Missing(robot, "Head"));
    Assert.True(robot.skeleton.isRagdoll);
    Assert.NotNull(robot.skeleton.bonesByName["Hips"].rigidbody);
    Assert.Null(robot.weapon);
    Assert.InRange(Main.slowmotionTime, 1.3f, 1.5f);
    Assert.True(Time.timeScale < 0.8f);
    // The player's death ends the slow motion at once.
    game.player.Die();
    game.Play("1");
    Assert.Equal(1f, Time.timeScale);
  }

  [Fact]
  public void SpineTakesOneAndAHalfNeverGibsShoulderDoubleGibsArm()
  {
    var game = new Game();
    Robot robot = ArmedPlayerFacing(game, "Spine");
    Shoot(game);
    // A spine shot costs 1.5 (3 → 1.5) and never gibs the spine.
    Assert.Equal(1.5f, robot.health);
    Assert.False(Missing(robot, "Spine"));
    // Moving Spine's triangle ids to LeftShoulder and clearing Spine's makes the same shot land on
    // LeftShoulder. That costs 2 (1.5 → -0.5) and gibs the shoulder and the arm bones below it.
    robot.skeleton.bonesByName["LeftShoulder"].triangleIds = robot.skeleton.bonesByName["Spine"].triangleIds;
    robot.skeleton.bonesByName["Spine"].triangleIds = null;
    Shoot(game);
    Assert.Equal(-0.5f, robot.health);
    Assert.True(robot.isDead);
    Assert.True(Missing(robot, "LeftShoulder") && Missing(robot, "LeftHand"));
    Assert.False(Missing(robot, "Chest"));
    Assert.InRange(Main.slowmotionTime, 0.55f, 0.75f);
  }

  [Fact]
  public void HitOnMissingBoneGoesToParentAndDoesNothingWhenNoneIsLeft()
  {
    var game = new Game();
    Robot robot = ArmedPlayerFacing(game, "Head");
    var chain = new[] { "Head", "Neck", "Chest", "Spine", "Hips" }.Select(n => robot.skeleton.bonesByName[n]).ToArray();
    foreach (Bone bone in chain)
      bone.missing = true;
    Shoot(game);
    // With Head and every parent up to Hips missing, the hit finds no bone and health stays at 3.
    Assert.Equal(3, robot.health);
    foreach (Bone bone in chain.Skip(1))
      bone.missing = false;
    Shoot(game);
    // Once only Head is missing, the hit passes to Neck, which takes the full 3 and gibs.
    Assert.Equal(0, robot.health);
    Assert.True(robot.isDead && Missing(robot, "Neck"));
    Assert.InRange(Main.slowmotionTime, 1.3f, 1.5f);
  }

  [Fact]
  public void LosingRightHandDropsWeaponAndLosingFootStopsIt()
  {
    var game = new Game();
    Robot robot = ArmedPlayerFacing(game, "RightHand");
    Weapon pistol = robot.weapon;
    Shoot(game);
    Assert.Null(robot.weapon);
    Assert.Null(pistol.owner);
    Assert.True(Missing(robot, "RightHand") && Missing(robot, "RightItem"));
    Assert.True(robot.anim.GetBool("RightHandMissing"));
    robot.skeleton.bonesByName["LeftFoot"].triangleIds = robot.skeleton.bonesByName["RightHand"].triangleIds;
    robot.skeleton.bonesByName["RightHand"].triangleIds = null;
    Shoot(game);
    // The hand and foot shots together cost 2 (3 → 1). Without a hand or a usable leg, the robot
    // stays at -6.5 and the player survives.
    Assert.Equal(1, robot.health);
    Assert.True(Missing(robot, "LeftFoot"));
    Assert.True(robot.anim.GetBool("LegsMissing"));
    game.Play("90");
    Assert.True(robot.alerted);
    Assert.Equal(-6.5f, robot.transform.position.z);
    Assert.False(game.player.isDead);
  }

  [Fact]
  public void DroidWalksAtThePlayerAndShoots()
  {
    var game = new Game();
    SceneManager.LoadScene(1);
    game.Play("60");
    Droid droid = game.Find<Droid>();
    Assert.True(droid.transform.position.z < 13);
    Assert.Contains("sound: MinigunFire", game.Output);
    game.Play("60");
    Assert.True(game.player.isDead);
  }

  [Fact]
  public void InactiveDroidAimsButDoesNotFire()
  {
    var game = new Game();
    // While inactive, the droid points its head at the player's chest height and fires nothing.
    // Once activated, two frames yield two bullets, each aimed at that point.
    game.Play("D 30");
    Droid droid = game.Find<Droid>();
    Transform head = droid.skeleton.bonesByName["Head"].transform;
    Vector3 toPlayer = (game.player.transform.position + Vector3.up - head.position).normalized;
    Assert.True(Vector3.Dot(head.forward, toPlayer) > 0.999f);
    Assert.Empty(game.FindAll<Bullet>());
    droid.activated = true;
    game.Play("2");
    Bullet[] bullets = game.FindAll<Bullet>().Where(b => b.owner == droid.gameObject).ToArray();
    Assert.Equal(2, bullets.Length);
    foreach (Bullet b in bullets)
      Assert.True(Vector3.Dot(b.velocity.normalized, (game.player.transform.position + Vector3.up - b.transform.position).normalized) > 0.999f);
  }

  [Fact]
  public void ShotBarrelExplodesHarmsWithinEightAndArmsOtherBarrels()
  {
    var game = new Game();
    WeaponTests.TakePistol(game);
    var first = game.Find<ExplosiveBarrel>();
    var second = Object.Instantiate(first, new Vector3(3, 1.8f, -2), Quaternion.identity);
    first.transform.position = new Vector3(0, 1.8f, 0);
    // Gravity is turned off so both barrels stay where they are placed. The robot is about 3.6
    // units from the first barrel, within its eight-unit reach, and takes 100 (3 → -97).
    first.body.useGravity = second.body.useGravity = false;
    Robot robot = WeaponTests.SpawnRobot(game, new Vector3(-3, 0, 1), null);
    game.Play("Mouse0 12");
    Assert.True(first == null && second != null);
    Assert.Equal(-97, robot.health);
    Assert.False(game.player.isDead);
    // The second barrel, armed by the first blast, goes off later and kills the player.
    game.Play("20");
    Assert.Empty(game.FindAll<ExplosiveBarrel>());
    Assert.True(game.player.isDead);
  }

  [Fact]
  public void PunchedGlassBreaks()
  {
    var game = new Game();
    var glass = game.Find<GlassObject>();
    var collider = glass.GetComponent<MeshCollider>();
    // Turning 180° and punching must destroy the glass, disable its collider, emit 1000 glass
    // particles and play GlassBreak.
    game.Turn(180).Play("Mouse0 40");
    Assert.Null(game.Find<GlassObject>());
    Assert.False(collider.enabled);
    Assert.Equal(1000, Main.instance.transform.Find("Glass").GetComponent<ParticleSystem>().particleCount);
    Assert.Contains("sound: GlassBreak", game.Output);
  }
}
