using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// The first object of every level, so its Update runs first each frame. Holds the game's shared
/// state, effects, casts and the save game.
/// </summary>
public class Main : MonoBehaviour
{
  public static Main instance;
  public static Player player;
  public static Camera camera;
  public static DepthOfField camDOF;
  public static List<Mob> mobs = new List<Mob>();
  public static List<Entity> entities = new List<Entity>();
  public static List<SoundInstance> sounds = new List<SoundInstance>();
  public static Options options = new Options();

  public static bool isPaused;
  public static bool wasPaused;
  public static bool isLoading;
  public static bool dontSpawnEntities;
  public static bool hasFocus;
  public static float mouseSensitivity = 1f;
  public static float timeScale = 1f;
  public static float slowmotionTime;
  public static int saveSlot;
  public static string message;
  public static float messageTime;
  public static MenuState menuState = MenuState.None;
  public static string cheatString = "";

  // Set by the level.
  public GameObject bulletPrefab;
  public Weapon[] weaponTypes;
  public Projectile[] projectileTypes;
  // By Entity.prefabId: 0 barrel, 2 glass.
  public Entity[] entityPrefabs;
  public bool spawnEnemies = true;
  public Texture crosshair;

  class FadingLight
  {
    public Light light;
    public float age;
    public float riseTime;
    public float startIntensity;
    public float peakIntensity;
    public float fadeSpeed;
  }

  static List<FadingLight> lights = new List<FadingLight>();
  // The save being loaded, carried over the level load to the new level's Main.
  static byte[] saveToLoad;

  const float fixedStep = 0.02f;
  // The longest cheat, idkf, has four letters.
  const int cheatLength = 4;
  const float maxQuake = 5f;

  public void Awake()
  {
    instance = this;

    // Nothing may still point at the previous level's objects.
    Room.rooms = new List<Room>();
    Room.initialized = false;
    mobs.Clear();
    entities.Clear();
    sounds.RemoveAll(s => s == null || !s.keepBetweenScenes);
    lights.Clear();
    Extensions.ClearDelegates();

    if (Mob.updateMethods == null)
    {
      Mob.InitMobs();
    }
    player = GameObject.Find("Player").GetComponent<Player>();
    camDOF = player.cam.GetComponent<DepthOfField>();
  }

  public void Start()
  {
    Map map = Map.GetMap();
    if (!string.IsNullOrEmpty(map.musicTrack))
    {
      PlaySound2D(map.musicTrack, 1f, 1f, true);
    }
    if (saveToLoad != null)
    {
      LoadSave();
    }
  }

  public void Update()
  {
    hasFocus = Application.isFocused;
    wasPaused = isPaused;
    if (GetKeyDown(KeyCode.Escape))
    {
      isPaused = !isPaused;
    }

    if (!isPaused)
    {
      // Slow motion runs in real time: eases toward 0.2 while it lasts and the player lives, then back to 1.
      if (slowmotionTime > 0f)
      {
        slowmotionTime -= Time.unscaledDeltaTime;
        timeScale = player.isDead ? 1f : Mathf.Lerp(timeScale, 0.2f, Time.unscaledDeltaTime * 10f);
      }
      else
      {
        timeScale = Mathf.Lerp(timeScale, 1f, Time.unscaledDeltaTime * 5f);
      }
    }
    UpdateTimeScale();

    foreach (char c in Input.inputString)
    {
      if (char.IsLetter(c))
      {
        cheatString += c;
      }
    }
    if (cheatString.Length > cheatLength)
    {
      cheatString = cheatString.Substring(cheatString.Length - cheatLength);
    }

    Mob.UpdateMobs();
    if (!isPaused)
    {
      Extensions.RunDelegates();
    }

    if (messageTime > 0f)
    {
      messageTime -= Time.unscaledDeltaTime;
    }

    for (int i = lights.Count - 1; i >= 0; i--)
    {
      FadingLight fading = lights[i];
      fading.age += Time.deltaTime;
      if (fading.age < fading.riseTime)
      {
        fading.light.intensity = Mathf.Lerp(fading.startIntensity, fading.peakIntensity, fading.age / fading.riseTime);
      }
      else
      {
        float intensity = fading.peakIntensity - (fading.age - fading.riseTime) * fading.fadeSpeed;
        if (intensity <= 0f)
        {
          Destroy(fading.light.gameObject);
          lights.RemoveAt(i);
        }
        else
        {
          fading.light.intensity = intensity;
        }
      }
    }

    if (player.isDead && GetKeyDown(KeyCode.R))
    {
      Retry();
    }

    if (menuState == MenuState.NextMap)
    {
      menuState = MenuState.None;
      SceneManager.LoadScene(Map.GetMap().mapIndex + 1);
    }
  }

  public void OnGUI()
  {
    if (messageTime > 0f)
    {
      GUI.skin.label.alignment = TextAnchor.MiddleCenter;
      GUI.Label(new Rect(0, -128, Screen.width, Screen.height), message);
    }
  }

  public static void UpdateTimeScale()
  {
    Time.timeScale = isPaused ? 0f : timeScale;
    if (!isPaused)
    {
      Time.fixedDeltaTime = fixedStep * timeScale;
    }
  }

  public static bool GetKey(KeyCode key)
  {
    return hasFocus && Input.GetKey(key);
  }

  public static bool GetKeyDown(KeyCode key)
  {
    return hasFocus && Input.GetKeyDown(key);
  }

  public static bool GetMouseButton(int button)
  {
    return hasFocus && Input.GetMouseButton(button);
  }

  public static bool GetMouseButtonDown(int button)
  {
    return hasFocus && Input.GetMouseButtonDown(button);
  }

  public static float GetAxis(string axis)
  {
    return hasFocus ? Input.GetAxis(axis) : 0f;
  }

  /// <summary>
  /// A 3D sound at position, following parent when given. timescalePower is how far its pitch
  /// follows the time scale; keepBetweenScenes keeps it playing over a level load.
  /// </summary>
  public static void PlaySound(string name, Vector3 position, float volume = 1f, float maxDistance = 64f, bool loop = false, Transform parent = null, float pitch = 1f, float timescalePower = 0.6f, float dopplerLevel = 0f, bool keepBetweenScenes = false, int priority = 0)
  {
    AudioSource source = CreateSound(name, position, volume, pitch, loop, timescalePower, keepBetweenScenes);
    source.transform.parent = parent;
    source.spatialBlend = 1f;
    source.maxDistance = maxDistance;
    source.dopplerLevel = dopplerLevel;
    source.priority = priority;
    source.Play();
  }

  public static void PlaySound2D(string name, float volume = 1f, float pitch = 1f, bool loop = false, float timescalePower = 0.6f)
  {
    AudioSource source = CreateSound(name, Vector3.zero, volume, pitch, loop, timescalePower, false);
    source.spatialBlend = 0f;
    source.Play();
  }

  static AudioSource CreateSound(string name, Vector3 position, float volume, float pitch, bool loop, float timescalePower, bool keepBetweenScenes)
  {
    GameObject obj = new GameObject("Sound " + name);
    obj.transform.position = position;
    AudioSource source = obj.AddComponent<AudioSource>();
    source.clip = Resources.Load<AudioClip>("Sounds/" + name);
    source.volume = volume;
    source.pitch = pitch;
    source.loop = loop;
    SoundInstance sound = obj.AddComponent<SoundInstance>();
    sound.initialPitch = pitch;
    sound.timescalePower = timescalePower;
    sound.keepBetweenScenes = keepBetweenScenes;
    if (keepBetweenScenes)
    {
      DontDestroyOnLoad(obj);
    }
    return source;
  }

  public static void EmitParticles(string name, Vector3 position, int count = 1)
  {
    ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams { position = position };
    GetParticles(name).Emit(emitParams, count);
  }

  /// <summary>
  /// Each particle starts at a random point of the box of that size centred on position.
  /// </summary>
  public static void EmitParticles(string name, Vector3 position, Vector3 size, int count)
  {
    ParticleSystem particles = GetParticles(name);
    ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
    for (int i = 0; i < count; i++)
    {
      emitParams.position = position + new Vector3((Random.value - 0.5f) * size.x, (Random.value - 0.5f) * size.y, (Random.value - 0.5f) * size.z);
      particles.Emit(emitParams, 1);
    }
  }

  static ParticleSystem GetParticles(string name)
  {
    return instance.transform.Find(name).GetComponent<ParticleSystem>();
  }

  /// <summary>
  /// A point light that brightens from startIntensity to peakIntensity over riseTime seconds, then
  /// dims by fadeSpeed intensity per second and is destroyed at zero.
  /// </summary>
  public static void CreateLight(Vector3 position, Color color, float riseTime, float range, float startIntensity, float peakIntensity, float fadeSpeed, Transform parent = null)
  {
    GameObject obj = new GameObject("Light");
    obj.transform.position = position;
    obj.transform.parent = parent;
    Light light = obj.AddComponent<Light>();
    light.type = LightType.Point;
    light.color = color;
    light.range = range;
    light.intensity = startIntensity;
    lights.Add(new FadingLight
    {
      light = light,
      riseTime = riseTime,
      startIntensity = startIntensity,
      peakIntensity = peakIntensity,
      fadeSpeed = fadeSpeed
    });
  }

  /// <summary>
  /// Shakes the player's camera up to maxQuake at position, less with distance, none beyond radius.
  /// </summary>
  public static void RadiusQuake(Vector3 position, float radius)
  {
    float distance = Vector3.Distance(player.transform.position, position);
    if (distance < radius)
    {
      player.cameraShake = Mathf.Max(player.cameraShake, maxQuake * (1f - distance / radius));
    }
  }

  /// <summary>
  /// The nearest hit on the named layers (null: all), skipping the ignored objects and their
  /// children. hittable is the IHittable on the hit object or its parents.
  /// </summary>
  public static bool Raycast(Ray ray, out RayHitInfo hit, float distance, string[] layers = null, GameObject[] ignoredObjects = null, bool ignoreTriggers = false)
  {
    return Cast(ray, out hit, distance, 0f, null, layers, ignoredObjects, ignoreTriggers);
  }

  /// <summary>
  /// Raycast that also skips owner and damages what it hits: hittable.OnHit, whose answer becomes
  /// hit.solid. True when something was hit.
  /// </summary>
  public static bool DamageRaycast(Ray ray, out RayHitInfo hit, float distance, GameObject owner, string[] layers, GameObject[] ignoredObjects, DamageType damageType, float damage, float rigidbodyForce, bool ignoreTriggers = false)
  {
    if (!Cast(ray, out hit, distance, 0f, owner, layers, ignoredObjects, ignoreTriggers))
    {
      return false;
    }
    Damage(ray, ref hit, damageType, damage, rigidbodyForce);
    return true;
  }

  public static bool DamageSpherecast(Ray ray, out RayHitInfo hit, float distance, float radius, GameObject owner, string[] layers, GameObject[] ignoredObjects, DamageType damageType, float damage, float rigidbodyForce)
  {
    if (!Cast(ray, out hit, distance, radius, owner, layers, ignoredObjects, true))
    {
      return false;
    }
    Damage(ray, ref hit, damageType, damage, rigidbodyForce);
    return true;
  }

  // A ray, or a sphere when radius > 0.
  static bool Cast(Ray ray, out RayHitInfo hit, float distance, float radius, GameObject owner, string[] layers, GameObject[] ignoredObjects, bool ignoreTriggers)
  {
    BakeMobs(layers);
    int mask = layers == null ? Physics.DefaultRaycastLayers : LayerMask.GetMask(layers);
    QueryTriggerInteraction triggers = ignoreTriggers ? QueryTriggerInteraction.Ignore : QueryTriggerInteraction.Collide;
    RaycastHit[] hits = radius > 0f ? Physics.SphereCastAll(ray, radius, distance, mask, triggers) : Physics.RaycastAll(ray, distance, mask, triggers);
    return Nearest(hits, ignoredObjects, owner, out hit);
  }

  // Mobs' mesh colliders only hold a mesh once baked.
  static void BakeMobs(string[] layers)
  {
    if (layers != null && System.Array.IndexOf(layers, "EnemyMesh") < 0)
    {
      return;
    }
    for (int i = 0; i < mobs.Count; i++)
    {
      mobs[i].BakeMesh();
    }
  }

  static bool Nearest(RaycastHit[] hits, GameObject[] ignoredObjects, GameObject owner, out RayHitInfo hit)
  {
    hit = new RayHitInfo();
    bool found = false;
    float nearest = Mathf.Infinity;
    for (int i = 0; i < hits.Length; i++)
    {
      if (hits[i].distance < nearest && !IsIgnored(hits[i].collider.transform, ignoredObjects, owner))
      {
        nearest = hits[i].distance;
        hit = hits[i];
        found = true;
      }
    }
    if (found)
    {
      for (Transform t = hit.collider.transform; t != null && hit.hittable == null; t = t.parent)
      {
        hit.hittable = t.GetComponent<IHittable>();
      }
    }
    return found;
  }

  static bool IsIgnored(Transform t, GameObject[] ignoredObjects, GameObject owner)
  {
    for (; t != null; t = t.parent)
    {
      if (t.gameObject == owner || (ignoredObjects != null && System.Array.IndexOf(ignoredObjects, t.gameObject) >= 0))
      {
        return true;
      }
    }
    return false;
  }

  static void Damage(Ray ray, ref RayHitInfo hit, DamageType damageType, float damage, float rigidbodyForce)
  {
    if (hit.hittable != null)
    {
      hit.solid = hit.hittable.OnHit(ray, hit, damageType, damage, rigidbodyForce);
    }
  }

  static string SavePath(int slot)
  {
    return Path.Combine(Application.persistentDataPath, "save" + slot + ".sav");
  }

  /// <summary>
  /// Layout: level, player, map, the loose entities (weapon flag, weaponId or prefabId, their
  /// data), the projectiles in flight (typeId, their data), then the used consoles' ids.
  /// </summary>
  public void SaveGame(int slot)
  {
    using (BinaryWriter writer = new BinaryWriter(File.Create(SavePath(slot))))
    {
      Map map = Map.GetMap();
      writer.Write(map.mapIndex);
      player.Save(writer);
      map.Save(writer);

      // Held weapons are saved by their holder.
      List<Entity> loose = entities.FindAll(e => !(e is Weapon) || (e as Weapon).owner == null);
      writer.Write(loose.Count);
      for (int i = 0; i < loose.Count; i++)
      {
        Weapon weapon = loose[i] as Weapon;
        writer.Write(weapon != null);
        if (weapon != null)
        {
          writer.Write(weapon.weaponId);
          weapon.Save(writer);
        }
        else
        {
          writer.Write(loose[i].prefabId);
          loose[i].Save(writer);
        }
      }

      Projectile[] projectiles = FindObjectsOfType<Projectile>();
      writer.Write(projectiles.Length);
      for (int i = 0; i < projectiles.Length; i++)
      {
        writer.Write(projectiles[i].typeId);
        projectiles[i].Save(writer);
      }

      writer.Write(UseTrigger.activatedTriggers.Count);
      UseTrigger.activatedTriggers.ForEach(writer.Write);
    }
  }

  /// <summary>
  /// R after death: the slot's save, or the level afresh when there is none.
  /// </summary>
  public void Retry()
  {
    string path = SavePath(saveSlot);
    if (File.Exists(path))
    {
      LoadGame(path);
    }
    else
    {
      UseTrigger.activatedTriggers.Clear();
      SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
  }

  /// <summary>
  /// Loads the saved level fresh: with isLoading and dontSpawnEntities set, its own entities remove
  /// themselves and spawners give no weapons. The new level's Main.Start then applies the save.
  /// </summary>
  void LoadGame(string path)
  {
    saveToLoad = File.ReadAllBytes(path);
    int level = new BinaryReader(new MemoryStream(saveToLoad)).ReadInt32();
    isLoading = true;
    dontSpawnEntities = true;
    SceneManager.LoadScene(level);
  }

  void LoadSave()
  {
    using (BinaryReader reader = new BinaryReader(new MemoryStream(saveToLoad)))
    {
      reader.ReadInt32();
      player.Load(reader);
      Map.GetMap().Load(reader);

      int count = reader.ReadInt32();
      for (int i = 0; i < count; i++)
      {
        bool isWeapon = reader.ReadBoolean();
        int id = reader.ReadInt32();
        dontSpawnEntities = false;
        if (isWeapon)
        {
          Instantiate(weaponTypes[id]).Load(reader);
        }
        else
        {
          Instantiate(entityPrefabs[id]).Load(reader);
        }
        dontSpawnEntities = true;
      }

      count = reader.ReadInt32();
      for (int i = 0; i < count; i++)
      {
        Instantiate(projectileTypes[reader.ReadInt32()]).Load(reader);
      }

      UseTrigger.activatedTriggers.Clear();
      for (count = reader.ReadInt32(); count > 0; count--)
      {
        UseTrigger.activatedTriggers.Add(reader.ReadString());
      }
    }
    saveToLoad = null;
    isLoading = false;
    dontSpawnEntities = false;
  }
}
