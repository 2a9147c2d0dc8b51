// Starts the example's level for a test and plays it as a player would, with keys through the frame loop.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Game
{
  public readonly StringWriter output = new StringWriter();
  public readonly Host host;
  public readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString());

  // One process runs every test: the game's statics start as a new process has them.
  public Game()
  {
    UseTrigger.activatedTriggers.Clear();
    Main.isPaused = Main.isLoading = Main.dontSpawnEntities = false;
    Main.timeScale = 1;
    Main.slowmotionTime = Main.messageTime = 0;
    Main.menuState = MenuState.None;
    host = new Host(dataPath, output);
  }

  public Game Play(params string[] lines)
  {
    foreach (string line in lines)
      host.Play(line);
    return this;
  }

  public string Output { get { return output.ToString(); } }
  public Player player { get { return Main.player; } }
  public Door door { get { return Map.instance.doors[0]; } }
  public Room Room(string name) { return global::Room.rooms.First(r => r.name == name); }
  public T Find<T>() where T : class { return UnityEngine.Object.FindObjectOfType<T>(); }
  public T[] FindAll<T>() where T : class { return UnityEngine.Object.FindObjectsOfType<T>(); }

  // Turns the player's view by whole degrees over as many frames.
  public Game Turn(float yaw, float pitch = 0)
  {
    int frames = (int)Mathf.Max(Mathf.Abs(yaw), Mathf.Abs(pitch));
    return Play(string.Format("aim={0},{1} {2}", yaw / frames, -pitch / frames, frames));
  }
}
