/*
 * Tests firing, dry firing and kicking. Helpers take the level's pistol by turning to it and back,
 * spawn a robot from the level's spawner at a chosen spot, and count audio sources by clip. The
 * tests then read ammo, bullets, sounds and recoil, and what rounds and kicks do to glass, barrels
 * and robots.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class WeaponTests
{
  internal static Pistol TakePistol(Game game)
  {
    game.Turn(-90).Play("E").Turn(90);
    return (Pistol)game.player.weapon;
  }

  internal static Robot SpawnRobot(Game game, Vector3 at, string bone)
  {
    var robot = (Robot)game.Find<EnemySpawner>().DoSpawn();
    robot.transform.position = at;
    // Every triangle of the robot's collision box then belongs to this bone.
    if (bone != null)
      robot.skeleton.bonesByName[bone].triangleIds = Enumerable.Range(0, 12).ToArray();
    return robot;
  }

  /// <summary>
  /// Counts live AudioSources with the clip, one for each play still sounding.
  /// </summary>
  internal static int Sounds(Game game, string clip) => game.FindAll<AudioSource>().Count(s => s.clip.name == clip);

  [Fact]
  public void PistolFiresBurstAndSpreadWithRecoilGlowAndAmmoText()
  {
    var game = new Game();
    Pistol pistol = TakePistol(game);
    // One 20-frame press fires a five-round burst: 55 ammo left, five bullets, five fire sounds,
    // and recoil pushing pitch below -3.
    game.Play("Mouse0 20");
    Assert.Equal(55, pistol.ammo);
    Assert.Equal("55", pistol.textMesh.text);
    Assert.Equal(5, game.FindAll<Bullet>().Length);
    Assert.Equal(5, Sounds(game, "PistolFire"));
    Assert.True(game.player.camRot.x < -3);
    Assert.True(pistol.meshRenderer.materials[1].GetColor("_EmissionColor").r < 0.5f);
    game.Play("20", "Mouse1 30");
    Assert.Equal(50, pistol.ammo);
  }

  [Fact]
  public void PistolDryBurstClicksOncePerRoundAndEnds()
  {
    var game = new Game();
    Pistol pistol = TakePistol(game);
    pistol.ammo = 0;
    game.Play("Mouse0 30");
    // A burst with no ammo still runs its five rounds, each a GunEmpty click. The spread
    // afterwards clicks once more, making six.
    Assert.Equal(5, Sounds(game, "GunEmpty"));
    Assert.Empty(game.FindAll<Bullet>());
    game.Play("10", "Mouse1");
    Assert.Equal(6, Sounds(game, "GunEmpty"));
  }

  [Fact]
  public void ShotgunFiresPelletClustersAndSlugsWithKnockback()
  {
    var game = new Game();
    game.Turn(90).Play("E").Turn(0, -20);
    var shotgun = (Shotgun)game.player.weapon;
    game.Play("Mouse0");
    Assert.Equal(36, game.FindAll<ShotgunShot>().Length);
    Assert.Equal(21, shotgun.ammo);
    Assert.Contains("sound: HeavyShotgunFire", game.Output);
    game.Play("10");
    Assert.True(game.player.transform.position.x < -0.5f);
    // Mouse1 fires three slugs, which are bullets of type 1, at five shells each, taking ammo from
    // 21 down to 6.
    game.Play("60", "Mouse1 20");
    Assert.Equal(3, game.FindAll<Bullet>().Count(b => b.typeId == 1));
    Assert.Equal(6, shotgun.ammo);
  }

  [Fact]
  public void ShotgunDryFireAndSlugsNeedFifteenAtFivePerSlug()
  {
    var game = new Game();
    game.Turn(90).Play("E").Turn(0, -20);
    var shotgun = (Shotgun)game.player.weapon;
    shotgun.ammo = 14;
    // With 14 shells the slugs' 15 are not there, so nothing is spent and one click sounds.
    game.Play("Mouse1", "10");
    Assert.Equal(14, shotgun.ammo);
    Assert.Equal(1, Sounds(game, "GunEmpty"));
    shotgun.ammo = 15;
    game.Play("Mouse1 20");
    Assert.Equal(3, game.FindAll<Bullet>().Count(b => b.typeId == 1));
    Assert.Equal(0, shotgun.ammo);
    game.Play("40", "Mouse0");
    Assert.Empty(game.FindAll<ShotgunShot>());
    // GunEmpty appears twice in the output, once per dry try, so splitting on it gives three
    // parts.
    Assert.Equal(3, game.Output.Split("sound: GunEmpty").Length);
  }

  [Fact]
  public void BulletFliesThroughGlassAndExplodingBarrelAndStopsOnWall()
  {
    var game = new Game();
    Pistol pistol = TakePistol(game);
    pistol.ammo = 1;
    game.Find<GlassObject>().transform.position = new Vector3(0, 1.5f, -5);
    var barrel = game.Find<ExplosiveBarrel>();
    // Held in the line of fire, behind the glass and before the door.
    barrel.transform.position = new Vector3(0, 1.8f, 4);
    barrel.body.useGravity = false;
    game.Play("Mouse0 40");
    Assert.Null(game.Find<GlassObject>());
    Assert.Null(game.Find<ExplosiveBarrel>());
    Assert.Empty(game.FindAll<Bullet>());
    // The single round breaks the glass and sets off the barrel, so neither exists afterwards. Its
    // last spark lies between 9.7 and 9.75 in z, at the door's wall, and the blast leaves the
    // player alive.
    Assert.InRange(Main.instance.transform.Find("Sparks").GetComponent<ParticleSystem>().lastEmitPosition.z, 9.7f, 9.75f);
    Assert.False(game.player.isDead);
  }

  [Fact]
  public void KickKillsRobotAndPushesItsRagdoll()
  {
    var game = new Game();
    // The robot stands 2.5 units ahead of the player at z -8, with its whole collision box counted
    // as spine.
    Robot robot = SpawnRobot(game, new Vector3(0, 0, -5.5f), "Spine");
    game.Play("Q 30");
    Assert.True(robot.isDead);
    Assert.Equal(-1.5f, robot.health);
    Assert.True(robot.skeleton.bonesByName["Spine"].transform.position.z > -5.3f);
  }

  [Fact]
  public void KickPushesBarrelWithoutSettingItOffUntilItHitsTheDoor()
  {
    var game = new Game();
    var barrel = game.Find<ExplosiveBarrel>();
    // The barrel floats 1.7 units ahead and is kicked forward at over 10 units per second without
    // exploding. Forty frames later it meets the door and blows up.
    barrel.transform.position = new Vector3(0, 1, -6.3f);
    barrel.body.useGravity = false;
    game.Play("Q 30");
    Assert.NotNull(game.Find<ExplosiveBarrel>());
    Assert.True(barrel.body.velocity.z > 10);
    game.Play("40");
    Assert.Null(game.Find<ExplosiveBarrel>());
    Assert.Contains("sound: Explosion", game.Output);
  }
}
