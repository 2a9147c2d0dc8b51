// The example's levels, built in code as a Unity scene holds them: each object's fields are set before the scene
// wakes, and prefabs are templates that never run.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityStandardAssets.ImageEffects;

public static class Levels
{
  /// <summary>
  /// Binds the builders to level indices 0 and 1; each builder passes the same index to MakeMain as
  /// the map's mapIndex, and Main loads mapIndex + 1 as the next level.
  /// </summary>
  public static void Register()
  {
    SceneManager.Register(0, Level0);
    SceneManager.Register(1, Level1);
  }

  /// <summary>
  /// Every object of the levels comes through here. The parent is set before the position, so
  /// position is always a world position, whatever the parent; the layer is looked up by name, so
  /// each layer name passed in must exist in the project.
  /// </summary>
  static GameObject Make(string name, Vector3 position, Transform parent = null, string tag = "Untagged", string layer = "Default")
  {
    var go = new GameObject(name) { tag = tag, layer = LayerMask.NameToLayer(layer) };
    go.transform.parent = parent;
    go.transform.position = position;
    return go;
  }

  /// <summary>
  /// An axis-aligned box centred on the origin with 8 shared corners: bits 0, 1 and 2 of the index
  /// pick the sign of x, y and z, so i = 5 (binary 101) with size (1, 2, 1) gives (0.5, -1, 0.5).
  /// The 36 indices make two triangles per face. Each corner serves three faces, so its normal
  /// points diagonally out from the centre, and its UV is just its x and y, in world units rather
  /// than 0 to 1.
  /// </summary>
  static Mesh Box(Vector3 size)
  {
    var mesh = new Mesh();
    var v = new List<Vector3>();
    for (int i = 0; i < 8; i++)
      v.Add(Vector3.Scale(size / 2, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)));
    mesh.vertices = v.ToArray();
    mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
    mesh.uv = v.Select(p => new Vector2(p.x, p.y)).ToArray();
    mesh.normals = v.Select(p => p.normalized).ToArray();
    return mesh;
  }

  /// <summary>
  /// A flat rectangle centred on the origin whose right and up are half-extents, so the full quad
  /// is twice as wide and tall. Its normal is Cross(up, right): Glass's right (1.5, 0, 0) and up
  /// (0, 1.5, 0) give a 3 by 3 pane facing -z, and MakeRoom's right along x and up along z give a
  /// floor facing +y.
  /// </summary>
  static Mesh Quad(Vector3 right, Vector3 up)
  {
    return new Mesh
    {
      vertices = new[] { -right - up, right - up, -right + up, right + up },
      triangles = new[] { 0, 2, 1, 1, 2, 3 },
      uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) },
      normals = Enumerable.Repeat(Vector3.Cross(up, right).normalized, 4).ToArray(),
    };
  }

  /// <summary>
  /// Adds a MeshFilter with the mesh and a MeshRenderer with that many new materials, one per slot;
  /// Weapon asks for 2.
  /// </summary>
  static void Renderer(GameObject go, Mesh mesh, int materials = 1)
  {
    go.AddComponent<MeshFilter>().sharedMesh = mesh;
    go.AddComponent<MeshRenderer>().sharedMaterials = Enumerable.Range(0, materials).Select(i => new Material()).ToArray();
  }

  /// <summary>
  /// The collider and the drawn box share one size, so what is seen is what is hit. The T component
  /// is added last and returned so the caller can set its fields; Barrel uses this to get its
  /// Light.
  /// </summary>
  static T Solid<T>(GameObject go, Vector3 size) where T : Component
  {
    go.AddComponent<BoxCollider>().size = size;
    Renderer(go, Box(size));
    return go.AddComponent<T>();
  }

  /// <summary>
  /// One child per name, each with a ParticleSystem; Main.EmitParticles finds them by name under
  /// Main's transform, so these are the names effects such as Bullet's "Sparks" must use.
  /// </summary>
  static void Particles(Transform main, params string[] names)
  {
    foreach (string name in names)
      Make(name, Vector3.zero, main).AddComponent<ParticleSystem>();
  }

  /// <summary>
  /// Builds the Main object and the level's Map. The projectile templates' typeIds 0 to 2 match
  /// their places in projectileTypes, and weaponTypes and entityPrefabs are indexed by weaponId and
  /// prefabId; Main.LoadSave instantiates saved objects through these indices. Index 1 is null in
  /// both. The Map starts with empty doors, spawners and spawned enemies, which Level0 replaces.
  /// </summary>
  static Map MakeMain(int mapIndex)
  {
    var go = Make("Main", Vector3.zero);
    var main = go.AddComponent<Main>();
    Particles(go.transform, "Explosion", "Sparks", "Glass", "Scrap", "BulletHit");
    // The bullet template is also projectileTypes[0], the one with typeId 0.
    main.bulletPrefab = Projectile<Bullet>("Bullet", 0).gameObject;
    main.projectileTypes = new Projectile[] { main.bulletPrefab.GetComponent<Bullet>(), Projectile<Bullet>("Slug", 1), Projectile<ShotgunShot>("Pellet", 2) };
    main.weaponTypes = new Weapon[] { Weapon<Pistol>(Vector3.zero, null, true), null, Weapon<Shotgun>(Vector3.zero, null, true) };
    main.entityPrefabs = new Entity[] { Barrel(Vector3.zero, null, true), null, Glass(Vector3.zero, null, true) };
    main.spawnEnemies = true;
    main.crosshair = new Texture2D(32, 32) { name = "Crosshair" };
    // The Map object is tagged "Map"; its name and music track derive from the index, e.g.
    // "Level0" and "Music0", and Main.Start plays the track as a looping 2D sound.
    var map = Make("Map", Vector3.zero, null, "Map").AddComponent<Map>();
    map.mapIndex = mapIndex;
    map.mapName = "Level" + mapIndex;
    map.musicTrack = "Music" + mapIndex;
    map.doors = new Door[0];
    map.enemySpawners = new EnemySpawner[0];
    map.spawnedEnemies = new Mob[0];
    return map;
  }

  /// <summary>
  /// A projectile template: Engine.Prefab is applied before the component is added. Its "Render"
  /// child carries the TrailRenderer that Bullet.Awake picks up with GetComponentInChildren.
  /// </summary>
  static T Projectile<T>(string name, int typeId) where T : Projectile
  {
    var go = Engine.Prefab(Make(name, Vector3.zero));
    var projectile = go.AddComponent<T>();
    projectile.typeId = typeId;
    projectile.renderTransform = Make("Render", Vector3.zero, go.transform).transform;
    projectile.renderTransform.gameObject.AddComponent<TrailRenderer>();
    return projectile;
  }

  /// <summary>
  /// When prefab is true the object becomes a template before the weapon component is added, as in
  /// MakeMain; otherwise it is a live weapon in the level, like the two on the shelves in Level0.
  /// The 0.5 cube collider is larger than the 0.1 by 0.2 by 0.4 visible box, and textMesh lives on
  /// an "Ammo" child.
  /// </summary>
  static T Weapon<T>(Vector3 position, Transform parent, bool prefab = false) where T : Weapon
  {
    var go = Make(typeof(T).Name, position, parent, "Weapon", "Weapon");
    if (prefab)
      Engine.Prefab(go);
    var weapon = go.AddComponent<T>();
    go.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
    go.AddComponent<Rigidbody>();
    Renderer(go, Box(new Vector3(0.1f, 0.2f, 0.4f)), 2);
    weapon.textMesh = Make("Ammo", Vector3.zero, go.transform).AddComponent<TextMesh>();
    return weapon;
  }

  /// <summary>
  /// The collider and box mesh are 1.2 high and centred on the position, so a barrel at y = 0.6, as
  /// in Level0, stands on the floor. Solid adds a Light here, of range 3, which becomes
  /// barrel.light.
  /// </summary>
  static ExplosiveBarrel Barrel(Vector3 position, Transform parent, bool prefab = false)
  {
    var go = Make("Barrel", position, parent, "Barrel", "Barrel");
    if (prefab)
      Engine.Prefab(go);
    var barrel = go.AddComponent<ExplosiveBarrel>();
    go.AddComponent<Rigidbody>().mass = 1;
    Solid<Light>(go, new Vector3(1, 1.2f, 1)).range = 3;
    barrel.light = go.GetComponent<Light>();
    return barrel;
  }

  /// <summary>
  /// Tagged "Destroyable" on the Default layer, one of Bullet's hit layers. The quad is both its
  /// collider and what is drawn; at y = 1.5, as in Level0, the 3 by 3 pane reaches from the floor
  /// to y = 3.
  /// </summary>
  static GlassObject Glass(Vector3 position, Transform parent, bool prefab = false)
  {
    var go = Make("Glass", position, parent, "Destroyable");
    if (prefab)
      Engine.Prefab(go);
    var glass = go.AddComponent<GlassObject>();
    var mesh = Quad(new Vector3(1.5f, 0, 0), new Vector3(0, 1.5f, 0));
    go.AddComponent<MeshCollider>().sharedMesh = mesh;
    Renderer(go, mesh);
    return glass;
  }

  // A room's floor stands at y = 0; its box reaches a little below it.
  static Room MakeRoom(string name, Vector3 center, Vector3 size)
  {
    // The room object sits on the floor under the centre, whatever center.y is; its floor quad
    // covers size.x by size.z and is also its collider.
    var go = Make(name, new Vector3(center.x, 0, center.z), null, "Room", "Static");
    var floor = Quad(new Vector3(size.x / 2, 0, 0), new Vector3(0, 0, size.z / 2));
    go.AddComponent<MeshCollider>().sharedMesh = floor;
    Renderer(go, floor);
    var room = go.AddComponent<Room>();
    // For Level0's centre y 2.5 and height 5, the bounds are centred at y 2 and 6 high, so they
    // span y -1 to 5: a unit below the floor up to the walls' top.
    room.boundingBoxes = new[] { new Bounds(center - new Vector3(0, 0.5f, 0), size + Vector3.up) };
    room.connections = new List<RoomConnection>();
    // The light hangs at the centre point under a "Lights" child; at Level0's centre that is 2.5
    // up, half the wall height.
    Make("Light", center, Make("Lights", center, go.transform).transform).AddComponent<Light>();
    Make("Reflections", center, go.transform);
    return room;
  }

  // The room's walls on the Static layer, as high as the room and centred on its edges: the back (-z) one unless
  // another room's front stands there, the sides, and the front with a doorway of the given width and height.
  static void Walls(Room room, Vector3 size, bool back = true, float doorWidth = 0, float doorHeight = 0)
  {
    // Width of each front segment beside the doorway: for Level0's room A, (20 - 4) / 2 = 8.
    float side = (size.x - doorWidth) / 2;
    if (back)
      Wall(room, new Vector3(0, 0, -size.z / 2), new Vector3(size.x, size.y, 0));
    Wall(room, new Vector3(-size.x / 2, 0, 0), new Vector3(0, size.y, size.z));
    Wall(room, new Vector3(size.x / 2, 0, 0), new Vector3(0, size.y, size.z));
    // The two front segments are centred at ±(size.x - side) / 2, here ±6, so they span -10 to -2
    // and 2 to 10 and leave the 4 wide doorway between. With no door, side is half the width and
    // the two halves meet at x = 0.
    Wall(room, new Vector3((side - size.x) / 2, 0, size.z / 2), new Vector3(side, size.y, 0));
    Wall(room, new Vector3((size.x - side) / 2, 0, size.z / 2), new Vector3(side, size.y, 0));
    // The lintel over the doorway starts at doorHeight and fills the rest of the height: for room
    // A it spans y 4 to 5.
    if (doorWidth > 0)
      Wall(room, new Vector3(0, doorHeight, size.z / 2), new Vector3(doorWidth, size.y - doorHeight, 0));
  }

  // A wall standing on the given point of the room's floor, half a unit thick where its size is 0.
  static void Wall(Room room, Vector3 at, Vector3 size)
  {
    // at is the wall's foot, so the position is raised by half the height; the lintel's at.y of
    // doorHeight lifts its foot to the doorway's top.
    Vector3 position = room.transform.position + at + new Vector3(0, size.y / 2, 0);
    // Front and back walls have size.z 0 and side walls size.x 0; that axis becomes 0.5, centred
    // on the edge, so half the thickness stands outside the room.
    Solid<MeshRenderer>(Make("Wall", position, room.transform, "Untagged", "Static"), size + new Vector3(size.x == 0 ? 0.5f : 0, 0, size.z == 0 ? 0.5f : 0));
  }

  /// <summary>
  /// Both rooms get a connection to the other through the same door, so the link can be followed
  /// from either side.
  /// </summary>
  static void Connect(Room a, Room b, Door door)
  {
    a.connections.Add(new RoomConnection(b, door));
    b.connections.Add(new RoomConnection(a, door));
  }

  /// <summary>
  /// Main.Awake finds this object by the name "Player" and takes the DepthOfField from player.cam,
  /// so both must exist when Main wakes. The controller's centre is 1 up so its capsule stands on
  /// the feet at position, the camera sits 1.8 above them, and the glitch and grain effects start
  /// disabled. The viewmodel is a skinned mesh at the camera on the Viewmodel layer, with arm and
  /// leg bones 0.1 apart.
  /// </summary>
  static Player MakePlayer(Vector3 position)
  {
    var go = Make("Player", position, null, "Player", "Player");
    var controller = go.AddComponent<CharacterController>();
    controller.center = new Vector3(0, 1, 0);
    var camera = Make("Camera", position + new Vector3(0, 1.8f, 0), go.transform, "MainCamera");
    var player = go.AddComponent<Player>();
    player.cam = camera.AddComponent<Camera>();
    camera.AddComponent<DepthOfField>();
    camera.AddComponent<GlitchEffect>().enabled = false;
    camera.AddComponent<NoiseAndGrain>().enabled = false;
    var viewmodel = Make("Viewmodel", camera.transform.position, camera.transform, "Untagged", "Viewmodel");
    player.viewmodel = viewmodel.AddComponent<SkinnedMeshRenderer>();
    viewmodel.AddComponent<Animator>();
    Bones(viewmodel.transform, "ViewmodelArmature", 0.1f, "LeftUpperArm", "RightUpperArm/RightLowerArm/RightHand/RightItem", "LeftUpperLeg", "RightUpperLeg");
    return player;
  }

  // Makes the bone chains under a new armature, each path's bones one below the other; returns them all in order.
  static List<Transform> Bones(Transform parent, string armature, float step, params string[] paths)
  {
    // The armature root sits at the parent's position as its child.
    var root = Make(armature, parent.position, parent).transform;
    var bones = new List<Transform>();
    foreach (string path in paths)
    {
      Transform bone = root;
      foreach (string name in path.Split('/'))
      {
        // Find reuses a bone an earlier path already made, so shared prefixes such as "Body" or
        // "Hips/Spine/Chest" become one chain instead of duplicates.
        Transform next = bone.Find(name) ?? Make(name, Vector3.zero, bone).transform;
        // A path's first bone sits at the root, each later one step above its parent: with
        // "Body/Head" and step 0.15, Head is 0.15 above Body.
        next.localPosition = bone == root ? Vector3.zero : new Vector3(0, step, 0);
        // Each bone is listed once, in the order first reached, so bones[0] is the first path's
        // first bone and its parent is the root; the Droid's paths give Body, Head, GunLeft,
        // GunRight.
        if (!bones.Contains(next))
          bones.Add(next);
        bone = next;
      }
    }
    return bones;
  }

  static T MakeMob<T>(string name, float armatureScale, params string[] paths) where T : Mob
  {
    var go = Engine.Prefab(Make(name, Vector3.zero, null, "Enemy"));
    var mob = go.AddComponent<T>();
    go.AddComponent<CharacterController>().center = new Vector3(0, 1, 0);
    go.AddComponent<NavMeshAgent>();
    go.AddComponent<Animator>();
    // The step is divided by the scale the armature root gets next, so bones stay 0.15 apart in
    // the world: the Robot's scale 0.01 makes a step of 15 local units.
    List<Transform> bones = Bones(go.transform, "Armature", 0.15f / armatureScale, paths);
    bones[0].parent.localScale = Vector3.one * armatureScale;
    // The first bone is lifted one world unit, 1 / armatureScale in local units, e.g. 100 for the
    // Robot.
    bones[0].localPosition = new Vector3(0, 1 / armatureScale, 0);
    // Two skinned meshes share the bones and a 1 by 2 by 1 box: one is drawn, the other sits on
    // the EnemyMesh layer, which Bullet casts against and for which Main bakes the mobs' meshes
    // before a cast.
    mob.skinnedRenderer = Make("Mesh", Vector3.zero, go.transform).AddComponent<SkinnedMeshRenderer>();
    mob.skinnedCollider = Make("Collision", Vector3.zero, go.transform, "Untagged", "EnemyMesh").AddComponent<SkinnedMeshRenderer>();
    mob.skinnedRenderer.bones = mob.skinnedCollider.bones = bones.ToArray();
    mob.skinnedRenderer.sharedMesh = mob.skinnedCollider.sharedMesh = Box(new Vector3(1, 2, 1));
    mob.skinnedCollider.transform.localPosition = new Vector3(0, 1, 0);
    return mob;
  }

  /// <summary>
  /// Each call builds a fresh Droid template and places a live copy; activated is set on the copy
  /// only, false in Level0 and true in Level1.
  /// </summary>
  static Droid MakeDroid(Vector3 position, bool activated)
  {
    var droid = Object.Instantiate(MakeMob<Droid>("Droid", 1, "Body/Head", "Body/GunLeft", "Body/GunRight"), position, Quaternion.identity);
    droid.activated = activated;
    return droid;
  }

  /// <summary>
  /// A use console on the Trigger layer. No BoxCollider is added here, so the one resized to a 1 by
  /// 1 by 0.2 trigger has to come with UseTrigger. Its uniqueId joins room and console name, e.g.
  /// "RoomB-Checkpoint", so it is unique only while console names differ within a room.
  /// </summary>
  static UseTrigger Console(string name, Vector3 position, Transform room)
  {
    var use = Make(name, position, room, "Untagged", "Trigger").AddComponent<UseTrigger>();
    use.GetComponent<BoxCollider>().size = new Vector3(1, 1, 0.2f);
    use.GetComponent<BoxCollider>().isTrigger = true;
    use.saveOnUse = true;
    use.uniqueId = room.name + "-" + name;
    return use;
  }

  /// <summary>
  /// Rooms A and B are 20 by 20 with centres 20 apart, so A's front edge and B's back edge meet at
  /// z = 10, where B gets no wall of its own; the 4 by 4 door centred at y 2 fills A's doorway. The
  /// spawner at z 24 is turned 180° to face -z, toward room A, and spawnedEnemies gets one slot for
  /// it. The player starts at z -8, 2 units behind the console.
  /// </summary>
  static void Level0()
  {
    Map map = MakeMain(0);
    Room a = MakeRoom("RoomA", new Vector3(0, 2.5f, 0), new Vector3(20, 5, 20));
    Room b = MakeRoom("RoomB", new Vector3(0, 2.5f, 20), new Vector3(20, 5, 20));
    Walls(a, new Vector3(20, 5, 20), true, 4, 4);
    Walls(b, new Vector3(20, 5, 20), false);
    var door = Solid<Door>(Make("Door", new Vector3(0, 2, 10), null, "Untagged", "Static"), new Vector3(4, 4, 0.5f));
    door.isLocked = true;
    Connect(a, b, door);
    var spawner = Make("Spawner", new Vector3(0, 0, 24)).AddComponent<EnemySpawner>();
    spawner.transform.eulerAngles = new Vector3(0, 180, 0);
    map.doors = new[] { door };
    map.enemySpawners = new[] { spawner };
    map.spawnedEnemies = new Mob[1];
    MakePlayer(new Vector3(0, 0, -8));

    // Room A: the console ahead, a pistol on a shelf to the left and a shotgun to the right, the lift further right
    // (its top level with the floor), the pit further left, the glass pane behind. The console doesn't save: its save
    // would come before the robot spawns, and no spawner's state is saved, so a retry would bring no robot.
    UseTrigger use = Console("Console", new Vector3(0, 1.8f, -6), a.transform);
    use.saveOnUse = false;
    // Using the console opens the locked door and activates the robot's spawner; its Screen text
    // sits on the console.
    use.doorsToOpen = new[] { door };
    use.spawnersToActivate = new[] { spawner };
    use.textMesh = Make("Screen", use.transform.position, use.transform).AddComponent<TextMesh>();
    Solid<MeshRenderer>(Make("ShelfLeft", new Vector3(-2, 1.6f, -8), a.transform, "Untagged", "Static"), new Vector3(1, 0.2f, 1));
    Solid<MeshRenderer>(Make("ShelfRight", new Vector3(2, 1.6f, -8), a.transform, "Untagged", "Static"), new Vector3(1, 0.2f, 1));
    Weapon<Pistol>(new Vector3(-2, 1.75f, -8), a.transform);
    Weapon<Shotgun>(new Vector3(2, 1.75f, -8), a.transform);
    // The lift is 0.2 thick and centred 0.1 below the floor; offset and toggleTime make it rise 3
    // units over 2 seconds and come back the same way.
    var lift = Solid<Lift>(Make("Lift", new Vector3(7, -0.1f, -8), a.transform, "Untagged", "Dynamic"), new Vector3(3, 0.2f, 3));
    lift.offset = new Vector3(0, 3, 0);
    lift.toggleTime = 2;
    Glass(new Vector3(0, 1.5f, -9.5f), a.transform);
    // The box collider is not added here, so it has to come with DeathTrigger; resized below to a
    // 2 unit trigger cube centred on the floor, it reaches 1 below and 1 above it.
    var pit = Make("Pit", new Vector3(-7, 0, -8), a.transform);
    pit.AddComponent<DeathTrigger>();
    pit.GetComponent<BoxCollider>().size = new Vector3(2, 2, 2);
    pit.GetComponent<BoxCollider>().isTrigger = true;

    // Room B: the robot's spawner (disabled until the console is used), a barrel, a droid that only aims, and the
    // way to the next level.
    spawner.enemy = MakeMob<Robot>("Robot", 0.01f, "Hips/Spine/Chest/Neck/Head",
      "Hips/Spine/Chest/LeftShoulder/LeftUpperArm/LeftLowerArm/LeftHand", "Hips/Spine/Chest/RightShoulder/RightUpperArm/RightLowerArm/RightHand/RightItem",
      "Hips/LeftUpperLeg/LeftLowerLeg/LeftFoot", "Hips/RightUpperLeg/RightLowerLeg/RightFoot");
    spawner.weapon = WeaponId.Pistol;
    spawner.disabled = true;
    // This console keeps saveOnUse true from Console, so using it saves the game, and it shows
    // "Checkpoint.".
    Console("Checkpoint", new Vector3(0, 1.8f, 13), b.transform).showMessage = "Checkpoint.";
    Barrel(new Vector3(5, 0.6f, 18), b.transform);
    MakeDroid(new Vector3(-6, 0, 26), false);
    Sky(new Vector3(0, 40, 60));
    // Room B keeps its front wall whole at z 30, so the exit is a 4 by 2 by 1 trigger just inside
    // it at z 29; its collider, as with the pit, has to come with NextMapTrigger.
    var exit = Make("Exit", new Vector3(0, 1, 29), b.transform);
    exit.AddComponent<NextMapTrigger>();
    exit.GetComponent<BoxCollider>().size = new Vector3(4, 2, 1);
    exit.GetComponent<BoxCollider>().isTrigger = true;
  }

  // The decor: a planet with its clouds in the sky, its mesh's tangents recalculated, and a colour-cycling glow.
  static void Sky(Vector3 position)
  {
    // A 10 unit box with a Clouds child as cloudsSphere, and a 1 unit glow box whose
    // ExplosionEffect draws through the glow's own MeshRenderer.
    var planet = Make("Planet", position);
    Renderer(planet, Box(new Vector3(10, 10, 10)));
    planet.AddComponent<TangentTest>();
    planet.AddComponent<Planet>().cloudsSphere = Make("Clouds", position, planet.transform);
    var glow = Make("Glow", position, planet.transform);
    Renderer(glow, Box(Vector3.one));
    var effect = glow.AddComponent<ExplosionEffect>();
    effect.meshRenderer = glow.GetComponent<MeshRenderer>();
    effect.loopDuration = 2;
    effect.lifeTimeMax = 4;
  }

  static void Level1()
  {
    // One 40 by 40 hall with full walls; the player starts 15 behind its centre and an activated
    // droid 15 ahead. The map's doors and spawners stay as MakeMain left them, empty.
    MakeMain(1);
    Walls(MakeRoom("Hall", new Vector3(0, 2.5f, 0), new Vector3(40, 5, 40)), new Vector3(40, 5, 40));
    MakePlayer(new Vector3(0, 0, -15));
    MakeDroid(new Vector3(0, 0, 15), true);
  }
}
