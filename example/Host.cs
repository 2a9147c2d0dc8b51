// The example host: it plays the engine's part for the game on the stand-in of stubs/. It loads a level, runs
// frames of 1/60 s from the keys typed on standard input, and prints what happens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Drives the game frame by frame from lines of text and prints only what changes. The constructor
/// points the static log hook at itself, sets the save folder and random seed, registers the
/// levels, loads scene 0 and plays one idle frame. For each frame, Play sets Input, calls
/// Engine.Frame and then Observe, which compares levels, labels, textures and sounds against what
/// earlier frames saw. After the last frame it prints a Status line. Print folds runs of identical
/// lines into a count, which Flush writes at the end.
/// </summary>
public class Host
{
  public const float FrameTime = 1 / 60f;
  /// <summary>
  /// The log handler is static and registered once, so log messages go to the most recently
  /// constructed Host.
  /// </summary>
  static Host current;
  readonly TextWriter output;
  string lastLine;
  int repeats;
  Main level;
  HashSet<string> shown = new HashSet<string>();
  HashSet<Texture> drawn = new HashSet<Texture>();
  HashSet<AudioSource> heard = new HashSet<AudioSource>();

  static Host()
  {
    Application.logMessageReceived += (message, stackTrace, type) => current?.Print("log: " + message);
  }

  public Host(string dataPath, TextWriter output, int seed = 1)
  {
    current = this;
    this.output = output;
    Directory.CreateDirectory(dataPath);
    Application.persistentDataPath = dataPath;
    UnityEngine.Random.InitState(seed);
    Levels.Register();
    SceneManager.LoadScene(0);
    // "1" parses as a frame count with no keys, so one idle frame runs and the first level and
    // screen are reported.
    Play("1");
  }

  // A line names the keys and buttons held (KeyCode names), an optional aim move per frame (aim=x,y) and a frame
  // count (default 1). The keys are pressed on the first frame and held for the rest. A '#' starts a comment.
  public void Play(string line)
  {
    // A blank or comment-only line plays no frames and prints no status.
    line = line.Split('#')[0];
    if (line.Trim() == "")
      return;
    var keys = new List<KeyCode>();
    float aimX = 0, aimY = 0;
    int frames = 1;
    // A token that parses as an integer sets the frame count, and the last one wins; any other
    // token must be a KeyCode name in any case, or Enum.Parse throws.
    foreach (string token in line.Split(' ', StringSplitOptions.RemoveEmptyEntries))
    {
      if (token.StartsWith("aim="))
      {
        // Two comma-separated parts are required; "aim=1" makes aim[1] throw.
        string[] aim = token.Substring(4).Split(',');
        aimX = float.Parse(aim[0]);
        aimY = float.Parse(aim[1]);
      }
      else if (int.TryParse(token, out int count))
        frames = count;
      else
        keys.Add(Enum.Parse<KeyCode>(token, true));
    }
    // Letter keys become typed text in the order given, e.g. "I D K F" gives "idkf" for Main's
    // cheat buffer; it is sent on the first frame only.
    string typed = string.Concat(keys.Where(k => k >= KeyCode.A && k <= KeyCode.Z).Select(k => k.ToString().ToLower()));
    Input.Set(new KeyCode[0], 0, 0, "");
    for (int i = 0; i < frames; i++)
    {
      Input.Set(keys, aimX, aimY, i == 0 ? typed : "");
      Engine.Frame(FrameTime);
      Observe();
    }
    Print(Status());
  }

  void Observe()
  {
    // A new level's Main replaces Main.instance, so reloading the same level also counts as a
    // load.
    if (Main.instance != level)
    {
      level = Main.instance;
      Print("level " + SceneManager.GetActiveScene().buildIndex + " loaded");
    }
    foreach (string label in GUI.labels)
      if (!shown.Contains(label))
        Print("screen: " + label);
    // Replacing the set with this frame's labels means a label that vanishes and returns is
    // printed again.
    shown = new HashSet<string>(GUI.labels);
    foreach (Texture texture in GUI.textures)
      if (!drawn.Contains(texture))
        Print("drawn: " + texture.name);
    drawn = new HashSet<Texture>(GUI.textures);
    // Destroyed sources compare equal to null and are dropped; a living source is reported once,
    // even if it plays again.
    heard.RemoveWhere(source => source == null);
    foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType<AudioSource>())
      if (source.isPlaying && source.clip != null && heard.Add(source))
        Print("sound: " + source.clip.name);
  }

  public string Status()
  {
    Player player = Main.player;
    Weapon weapon = player.weapon;
    Planet planet = UnityEngine.Object.FindObjectOfType<Planet>();
    return string.Format("t={0:F2} scale={1:F2} player={2} view=({3:F0}, {4:F0}) ground={5} dead={6} weapon={7} doors=[{8}] rooms=[{9}] robots=[{10}] droids=[{11}] entities=[{12}] particles={13} lights={14} shake={15:F1} planet={16}",
      Time.time, Time.timeScale, player.transform.position, player.camRot.x, player.camRot.y, player.onGround, player.isDead,
      weapon == null ? "none" : weapon.GetType().Name + " ammo " + weapon.ammo,
      string.Join(" ", Map.instance.doors.Select(d => d.openProgress.ToString("F2"))),
      string.Join(" ", Room.rooms.Where(r => r.isVisible).Select(r => r.name)),
      string.Join(" ", UnityEngine.Object.FindObjectsOfType<Robot>().Select(r => r.transform.position + " health " + r.health + (r.alerted ? " alerted" : "") + (r.isDead ? " dead" : ""))),
      string.Join(" ", UnityEngine.Object.FindObjectsOfType<Droid>().Select(d => d.transform.position + (d.activated ? " active" : ""))),
      string.Join(" ", Main.entities.Where(e => !(e is Weapon w && w.owner != null)).Select(e => e.GetType().Name)),
      Main.instance.transform.Cast<Transform>().Sum(t => t.GetComponent<ParticleSystem>().particleCount),
      UnityEngine.Object.FindObjectsOfType<Light>().Count(l => l.enabled && l.transform.parent == null), player.cameraShake,
      planet == null ? "-" : planet.transform.eulerAngles.y.ToString("F0"));
  }

  // A line that repeats is counted, not printed again.
  void Print(string line)
  {
    if (line == lastLine)
    {
      repeats++;
      return;
    }
    if (repeats > 0)
      output.WriteLine("  (" + (repeats + 1) + " times)");
    repeats = 0;
    lastLine = line;
    output.WriteLine(line);
  }

  public void Flush()
  {
    if (repeats > 0)
      output.WriteLine("  (" + (repeats + 1) + " times)");
    output.Flush();
  }
}

public static class Program
{
  // The first argument, if any, is the folder for the save games.
  public static void Main(string[] args)
  {
    var host = new Host(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "SaveData"), Console.Out);
    string line;
    // Plays each line until standard input ends.
    while ((line = Console.ReadLine()) != null)
      host.Play(line);
    host.Flush();
  }
}
