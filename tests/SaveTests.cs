/*
 * Checks dying, retrying and loading a save. A death turns on the glitch and noise effects and
 * shows a retry prompt. With no save0.sav under the data path, R restarts the level from scratch.
 * After a checkpoint or a direct SaveGame(0), R rebuilds the robot, loose entities, bullets in
 * flight, the door and the used triggers. Helpers flatten state to strings or compare positions
 * within a distance.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Xunit;

public class SaveTests
{
  // The looping sounds of this level: other tests may leave sounds kept between levels.
  static string[] Loops(Game game) { return game.FindAll<SoundInstance>().Where(s => s.GetComponent<AudioSource>().loop).Select(s => s.GetComponent<AudioSource>().clip.name).ToArray(); }

  // Around the shelf on the left, into the pit.
  static readonly string[] IntoThePit = { "W 15", "A 40", "S 30" };

  static bool Near(Vector3 a, Vector3 b, float within = 0.2f) { return Vector3.Distance(a, b) < within; }

  [Fact]
  public void PitKillsWithDeathCameraGlitchNoiseAndRetryPrompt()
  {
    var game = new Game().Play(IntoThePit);
    Camera cam = game.player.cam;
    Assert.True(game.player.isDead);
    Assert.True(cam.GetComponent<GlitchEffect>().enabled && cam.GetComponent<NoiseAndGrain>().enabled);
    Assert.Equal(new[] { "Music0", "Noise", "WhiteNoise" }, Loops(game));
    Assert.Contains("screen: Press R to retry", game.Output);
    // Sixty frames on, the death camera has tilted and turned past -5 degrees and sunk below local
    // height 1.
    game.Play("60");
    Assert.True(game.player.camRot.x < -5 && game.player.camRot.y < -5 && cam.transform.localPosition.y < 1);
  }

  [Fact]
  public void RetryWithoutSaveRestartsTheLevel()
  {
    var game = new Game();
    Player first = game.player;
    // R and E pressed before dying leave the same player object in place; only the R after death
    // replaces it.
    game.Play("R", "E").Play(IntoThePit);
    Assert.Same(first, game.player);
    game.Play("R", "1");
    Assert.NotSame(first, game.player);
    Assert.False(game.player.isDead || game.player.cam.GetComponent<GlitchEffect>().enabled);
    Assert.True(Near(new Vector3(0, 0, -8), game.player.transform.position, 0.01f));
    Assert.Equal(new[] { "Music0" }, Loops(game));
    Assert.True(game.door.isLocked);
    Assert.False(File.Exists(Path.Combine(game.dataPath, "save0.sav")));
    game.Play("E", "1");
    Assert.False(game.door.isLocked);
  }

  /// <summary>
  /// Joins into one string the bullets with their velocities, every entity not held by an owner,
  /// the door, both held weapons with their ammo, and the robot's health and alert flag. A state
  /// and its reload then compare in one assertion. Held weapons are left out of the entity list
  /// because their owners' fields already cover them.
  /// </summary>
  static string State(Game game)
  {
    Robot robot = game.Find<Robot>();
    return string.Join(" ", game.FindAll<Bullet>().Select(b => b.transform.position + "" + b.velocity))
      + string.Join(" ", Main.entities.Where(e => !(e is Weapon w && w.owner != null)).Select(e => e.GetType().Name + e.transform.position))
      + game.door.transform.position + game.door.isLocked + game.player.weapon.GetType().Name + game.player.weapon.ammo + robot.health + robot.alerted + robot.weapon.GetType().Name + robot.weapon.ammo;
  }

  [Fact]
  public void CheckpointSaveBringsBackTheRobotEntitiesAndBulletsInFlight()
  {
    var game = new Game().Turn(-90).Play("E").Turn(90);
    // God mode: the robot's bullets fly on past the player; the save is taken while a burst flies.
    game.player.godMode = true;
    // The first E uses the console and unlocks the door, and the walk reaches RoomB. Setting
    // health to 2 gives a value set by the test, which the load must bring back.
    game.Play("E", "W 125", "45");
    game.Find<Robot>().health = 2;
    // This E, at the checkpoint, writes the save. State is read in the same frame, while the burst
    // is still flying.
    game.Play("E");
    string saved = State(game);
    Vector3 robot = game.Find<Robot>().transform.position, player = game.player.transform.position;
    game.Play("1");
    string[] used = UseTrigger.activatedTriggers.ToArray();
    // As a later run of the program has it.
    UseTrigger.activatedTriggers.Clear();
    game.player.godMode = false;
    game.player.Die();
    game.Play("R", "1");
    Assert.NotEmpty(game.FindAll<Bullet>());
    Assert.Empty(game.FindAll<GlassObject>());
    // Both triggers destroy themselves on load because their ids are back in activatedTriggers.
    Assert.Empty(game.FindAll<UseTrigger>());
    Assert.Equal(new[] { "RoomA-Console", "RoomB-Checkpoint" }, used);
    Assert.Equal(used, UseTrigger.activatedTriggers);
    Assert.Equal(saved, State(game));
    Assert.True(Near(robot, game.Find<Robot>().transform.position) && Near(player, game.player.transform.position));
  }

  [Fact]
  public void DroidBulletsKeepTheirDamageThroughASave()
  {
    // After 30 frames of strafing right, the droid is activated, and two frames later there are
    // droid bullets in flight to save.
    var game = new Game().Play("D 30");
    game.Find<Droid>().activated = true;
    game.Play("2");
    Main.instance.SaveGame(0);
    game.player.Die();
    game.Play("R", "1");
    Assert.NotEmpty(game.FindAll<Bullet>());
    Assert.All(game.FindAll<Bullet>(), b => Assert.Equal(1.5f, b.damage));
  }

  [Fact]
  public void LevelThatSpawnsNoEnemiesSavesAndLoadsWithNone()
  {
    var game = new Game();
    // As the spawner wakes in a level set to spawn no enemies.
    Main.instance.spawnEnemies = false;
    game.Find<EnemySpawner>().Init();
    game.Play("1");
    Main.instance.SaveGame(0);
    game.player.Die();
    game.Play("R", "1");
    Assert.Null(game.Find<Robot>());
    Assert.NotNull(game.Find<EnemySpawner>());
  }

  static Vector3[] Ragdoll(Game game) { return game.Find<Robot>().skeleton.bones.Where(b => b.rigidbody != null).Select(b => b.rigidbody.position).ToArray(); }

  [Fact]
  public void DeadRobotComesBackAsItsRagdollBesideItsDroppedWeapon()
  {
    var game = new Game();
    game.player.godMode = true;
    // E opens the door, and the walk reaches RoomB, where the robot is killed and falls as a
    // ragdoll. Twenty-five more frames and an E reach the checkpoint, and the bone positions are
    // taken after that save.
    game.Play("E", "W 100");
    game.Find<Robot>().Die();
    game.Play("W 25", "E");
    Vector3[] bones = Ragdoll(game);
    game.Play("1");
    game.player.Die();
    game.Play("R", "1");
    Robot robot = game.Find<Robot>();
    Assert.True(robot.isDead && robot.weapon == null);
    Assert.Equal(bones.Length, Ragdoll(game).Length);
    Assert.All(bones.Zip(Ragdoll(game)), p => Assert.True(Near(p.First, p.Second)));
    // Two pistols: the level's own and the one the dead robot dropped.
    Assert.Equal(2, game.FindAll<Pistol>().Length);
  }

  [Fact]
  public void NextMapTriggerLoadsLevelOneWithItsMusic()
  {
    var game = new Game();
    // From z 26, 30 frames of walking forward reach the next-map trigger.
    game.player.transform.position = new Vector3(0, 0, 26);
    game.Play("W 30");
    Assert.Equal(MenuState.None, Main.menuState);
    Assert.Equal(1, Map.instance.mapIndex);
    Assert.Equal("Hall", Assert.Single(Room.rooms).name);
    Assert.Contains("level 1 loaded", game.Output);
    Assert.Equal(new[] { "Music1" }, Loops(game));
  }

  [Fact]
  public void PitAndExitIgnoreAnythingButThePlayer()
  {
    var game = new Game();
    // The pistol goes over the pit and the shotgun into the exit area. After 60 frames the player
    // still lives and the map index is still 0.
    game.Find<Pistol>().transform.position = new Vector3(-7, 1.5f, -8);
    game.Find<Shotgun>().transform.position = new Vector3(0, 1.5f, 29);
    game.Play("60");
    Assert.False(game.player.isDead);
    Assert.Equal(0, Map.instance.mapIndex);
  }
}
