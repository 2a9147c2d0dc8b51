/*
 * Checks the level's world rules: the locked door and the console that opens it, doors opening for
 * nearby living mobs, and rooms shown only while a door chain links them. It also covers the
 * spawner, pause, sounds and effects. Each test plays keyed frames, then reads door progress, room
 * visibility, GUI labels, output lines and the live sounds, particles and lights.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class WorldTests
{
  static int Playing(string clip) { return Main.sounds.Count(s => s.audioSource.clip.name == clip); }

  [Fact]
  public void LockedDoorHoldsThePlayerInRoomAUntilTheConsoleUnlocksIt()
  {
    // 120 frames of walking stop at the shut door, between z 9 and 9.75, with the player still in
    // RoomA.
    var game = new Game().Play("W 120");
    Assert.Equal(0f, game.door.openProgress);
    Assert.InRange(game.player.transform.position.z, 9f, 9.75f);
    Assert.Same(game.Room("RoomA"), game.player.room);
    // Back to the console, then through the door; the robot that the console spawns must not end the walk.
    game.player.godMode = true;
    // Each aim=6,0 30 turns 180 degrees. The player walks 75 frames back to the console and uses
    // it with E, then turns again and walks through into RoomB.
    game.Play("aim=6,0 30", "30", "W 75", "30", "E", "aim=6,0 30", "W 120");
    Assert.True(game.player.transform.position.z > 11);
    Assert.Same(game.Room("RoomB"), game.player.room);
  }

  [Fact]
  public void UnlockedDoorOpensAndClosesForPlayer()
  {
    var game = new Game();
    Door door = game.door;
    door.isLocked = false;
    game.player.transform.position = new Vector3(0, 0, 7);
    // With the player at z 7, 30 frames raise the door halfway, from y 2 to 4.5. Exactly one
    // DoorClose sound is playing, not one per frame.
    game.Play("30");
    Assert.Equal(0.5f, door.openProgress, 1);
    Assert.Equal(4.5f, door.transform.position.y, 1);
    Assert.Equal(1, Playing("DoorClose"));
    game.Play("40");
    // Moved back to the start, the player is out of range, and the door closes at the same pace.
    // It is shut after 70 frames.
    game.player.transform.position = new Vector3(0, 0, -8);
    game.Play("30");
    Assert.Equal(0.5f, door.openProgress, 1);
    Assert.Equal(1, Playing("DoorClose"));
    game.Play("40");
    Assert.Equal(0f, door.openProgress);
    Assert.Equal(2f, door.transform.position.y);
  }

  [Fact]
  public void DoorOpensForLivingMobOnly()
  {
    var game = new Game();
    game.door.isLocked = false;
    Droid droid = game.Find<Droid>();
    droid.transform.position = new Vector3(0, 0, 13);
    // A droid beyond the door at z 13 opens it. Once the droid is marked dead, the door shuts
    // within 70 frames.
    game.Play("20");
    Assert.True(game.door.openProgress > 0.2f);
    droid.isDead = true;
    game.Play("70");
    Assert.Equal(0f, game.door.openProgress);
  }

  [Fact]
  public void RoomShowsThroughOpenDoorHidesItsThingsAndDropsColliderAfter5s()
  {
    var game = new Game();
    Room b = game.Room("RoomB");
    var barrel = game.Find<ExplosiveBarrel>();
    GameObject lights = b.transform.Find("Lights").gameObject;
    Assert.False(b.isVisible || b.meshCollider.enabled || barrel.light.enabled || lights.activeSelf);
    // The console makes the door always open, so 5 frames later RoomB and all its things are
    // shown.
    game.Play("E", "5");
    var robot = game.Find<Robot>();
    Assert.True(b.isVisible && b.meshCollider.enabled && b.meshRenderer.enabled && lights.activeSelf);
    Assert.True(barrel.GetComponent<MeshRenderer>().enabled && barrel.light.enabled && robot.skinnedRenderer.enabled);
    game.door.alwaysOpen = false;
    // Ten frames after alwaysOpen is cleared, the room and its things are hidden. Its mesh
    // collider stays on 300 frames after that and is off 10 frames later.
    game.Play("10");
    Assert.False(b.isVisible || b.meshRenderer.enabled || lights.activeSelf);
    Assert.False(barrel.GetComponent<MeshRenderer>().enabled || barrel.light.enabled || robot.skinnedRenderer.enabled || robot.weapon.meshRenderer.enabled);
    game.Play("290");
    Assert.True(b.meshCollider.enabled);
    game.Play("10");
    Assert.False(b.meshCollider.enabled);
    game.door.alwaysOpen = true;
    game.Play("2");
    Assert.True(b.isVisible && b.meshCollider.enabled);
  }

  [Fact]
  public void RoomWithoutDoorChainStaysHidden()
  {
    var game = new Game();
    // With its paths cleared, RoomB has no chain to the open door and stays hidden.
    game.Room("RoomB").paths.Clear();
    game.Play("E", "30");
    Assert.Equal(0.5f, game.door.openProgress, 1);
    Assert.False(game.Room("RoomB").isVisible);
  }

  [Fact]
  public void ConsoleOpensDoorSetsScreenShowsMessage5sWithoutSaving()
  {
    var game = new Game();
    TextMesh screen = game.Find<UseTrigger>().textMesh;
    game.Play("E", "1");
    Assert.True(!game.door.isLocked && game.door.alwaysOpen);
    Assert.EndsWith("success!", screen.text);
    Assert.Contains("screen: A door opened somewhere.", game.Output);
    Assert.Contains("sound: ComputerSound", game.Output);
    Assert.False(File.Exists(Path.Combine(game.dataPath, "save0.sav")));
    Assert.Equal(new[] { "RoomB-Checkpoint" }, game.FindAll<UseTrigger>().Select(t => t.uniqueId));
    Assert.Contains("RoomA-Console", UseTrigger.activatedTriggers);
    // The message is still among the labels 290 frames after it appears and is gone 15 frames
    // later.
    game.Play("290");
    Assert.Contains("A door opened somewhere.", GUI.labels);
    game.Play("15");
    Assert.DoesNotContain("A door opened somewhere.", GUI.labels);
  }

  [Fact]
  public void UsedConsoleDestroysItself()
  {
    var game = new Game();
    UseTrigger.activatedTriggers.Add("RoomB-Checkpoint");
    game.Play("1");
    Assert.Equal(new[] { "RoomA-Console" }, game.FindAll<UseTrigger>().Select(t => t.uniqueId));
  }

  [Fact]
  public void SpawnerReleasesArmedRobotOnceEnabledAndRoomVisible()
  {
    // The console enables the spawner and the open door shows RoomB. The spawner then releases a
    // pistol-armed robot at (0,0,24), lists it in the map's spawned enemies and removes itself.
    var game = new Game().Play("E", "5");
    var robot = game.Find<Robot>();
    Assert.Same(robot, Map.instance.spawnedEnemies[0]);
    Assert.IsType<Pistol>(robot.weapon);
    Assert.Equal(new Vector3(0, 0, 24), robot.transform.position);
    Assert.Empty(game.FindAll<EnemySpawner>());
  }

  [Fact]
  public void SpawnerWaitsWhileDisabledOrRoomHidden()
  {
    var game = new Game();
    var spawner = game.Find<EnemySpawner>();
    // The spawner is first enabled with RoomB hidden, then disabled with RoomB shown. Neither case
    // spawns a robot, so both conditions are needed.
    spawner.disabled = false;
    game.Play("10");
    Assert.Null(game.Find<Robot>());
    spawner.disabled = true;
    game.door.isLocked = false;
    game.door.alwaysOpen = true;
    game.Play("10");
    Assert.True(game.Room("RoomB").isVisible);
    Assert.Null(game.Find<Robot>());
  }

  [Fact]
  public void PauseStopsDoorsPlayerSoundsAndTheRobotsBleeding()
  {
    // Between the two Escape presses, 30 frames of W change nothing: sparks, door, player position
    // and music all stay put, and Time.timeScale is 0.
    var game = new Game().Play("E", "20");
    var music = Main.sounds.Single(s => s.audioSource.clip.name == "Music0").audioSource;
    float progress = game.door.openProgress;
    // Every bone of the robot bleeds: sparks come often, but not while paused.
    foreach (Bone bone in game.Find<Robot>().skeleton.bones)
      bone.bleeding = true;
    var sparks = Main.instance.transform.Find("Sparks").GetComponent<ParticleSystem>();
    game.Play("Escape");
    int count = sparks.particleCount;
    game.Play("W 30");
    Assert.Equal(count, sparks.particleCount);
    Assert.Equal(progress, game.door.openProgress);
    Assert.Equal(new Vector3(0, 0, -8), game.player.position);
    Assert.Equal(0f, Time.timeScale);
    Assert.False(music.isPlaying);
    game.Play("Escape", "W 30");
    Assert.True(sparks.particleCount > count);
    Assert.True(game.door.openProgress > progress);
    Assert.True(game.player.position.z > -6f);
    Assert.True(music.isPlaying);
  }

  [Fact]
  public void SoundsPlay3DAnd2DAndMusicLoops()
  {
    var game = new Game().Play("W 20");
    AudioSource step = game.FindAll<AudioSource>().First(s => s.clip.name.StartsWith("Footstep"));
    Assert.Equal(1f, step.spatialBlend);
    Assert.Equal(10f, step.maxDistance);
    var music = game.FindAll<AudioSource>().Single(s => s.clip.name == "Music0");
    Assert.True(music.loop && music.spatialBlend == 0f);
    game.Play("80");
    Assert.True(step == null);
    Assert.True(music.isPlaying);
  }

  [Fact]
  public void SoundPitchFollowsTimeScaleByPower()
  {
    var game = new Game();
    // These are three looping sounds with pitch 2 and a last argument of 1, 0 and 0.5. The
    // expected pitches are 2 times Lerp(1, timeScale, last), so 1 follows slow motion fully and 0
    // ignores it.
    Main.PlaySound2D("Noise", 1, 2, true, 1);
    Main.PlaySound2D("Noise", 1, 2, true, 0);
    Main.PlaySound2D("Noise", 1, 2, true, 0.5f);
    Main.slowmotionTime = 1;
    game.Play("20");
    float scale = Time.timeScale;
    Assert.InRange(scale, 0.2f, 0.5f);
    // Skip(1) leaves out the sound listed before these three.
    float[] pitches = Main.sounds.Skip(1).Select(s => s.audioSource.pitch).ToArray();
    Assert.Equal(new[] { 2 * scale, 2, 2 * Mathf.Lerp(1, scale, 0.5f) }, pitches);
  }

  [Fact]
  public void EffectsEmitLightShakeAndFocus()
  {
    var game = new Game();
    var sparks = Main.instance.transform.Find("Sparks").GetComponent<ParticleSystem>();
    Main.EmitParticles("Sparks", Vector3.one, 3);
    Main.EmitParticles("Sparks", Vector3.zero, Vector3.one, 4);
    Assert.Equal(7, sparks.particleCount);
    Main.CreateLight(Vector3.zero, Color.red, 0.5f, 7, 0, 4, 4);
    Light light = game.FindAll<Light>().Single(l => l.range == 7);
    // A quake 10 units from the player, with 20 passed, sets a shake of 2.5. It has decayed to
    // between 0.1 and 2 after 15 frames.
    Main.RadiusQuake(game.player.position + new Vector3(10, 0, 0), 20);
    Assert.Equal(2.5f, game.player.cameraShake);
    game.Play("15");
    // The light holds an intensity near 2 at 15 and at 60 frames and is gone by 91.
    Assert.Equal(2f, light.intensity, 1);
    Assert.InRange(game.player.cameraShake, 0.1f, 2f);
    game.Play("45");
    Assert.Equal(2f, light.intensity, 1);
    game.Play("31");
    Assert.True(light == null);
    // The focus point sits where the view meets the wall at the door, z 9.75, and moves behind the
    // player after a half turn. With depth of field off, turning back leaves it at -9.5.
    Assert.Equal(9.75f, game.player.camFocus.position.z, 2);
    game.Turn(180);
    Assert.Equal(-9.5f, game.player.camFocus.position.z, 1);
    Main.camDOF.enabled = false;
    game.Turn(180);
    Assert.Equal(-9.5f, game.player.camFocus.position.z, 1);
  }
}
