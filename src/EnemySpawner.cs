/*
 * Places an enemy in the map and replaces itself with it once its room becomes visible. Init tags
 * the object, takes its id from its index in the map's spawner array and finds its room. Update
 * then calls DoSpawn, which records the new Mob in the map's spawnedEnemies under that same id and
 * destroys the spawner. In the editor it draws the enemy's outline as a gizmo.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EnemySpawner : MonoBehaviour
{
  public Mob enemy;
  public WeaponId weapon;

  public Room room;
  public int id;

  public static int lastId = -1;

  public bool disabled;

  public void Awake()
  {
    Init();
  }

  public void Init()
  {
    gameObject.tag = "EnemySpawner";

    id = GetId();
    if (!Main.instance.spawnEnemies)
    {
      Destroy(gameObject);
    }

    room = Room.GetRoom(transform.position);
    if (room == null)
      Debug.LogError("room is null, " + transform.parent.parent.name);
  }

  public void Update()
  {
    if (disabled)
      return;
    if (!room.isVisible)
      return;
    DoSpawn();
  }

  public Mob DoSpawn()
  {
    var newEnemy = Main.Instantiate(enemy, transform.position, transform.rotation);
    var map = Map.GetMap();
    map.spawnedEnemies[id] = newEnemy;
    newEnemy.id = id;

    // A weapon of zero or above is given only to Robot enemies, and not while Main.isLoading is
    // set.
    if (weapon >= 0 && newEnemy is Robot)
    {
      var robot = newEnemy as Robot;
      if (!Main.isLoading)
      {
        robot.SetWeapon(Main.instance.weaponTypes[(int)weapon], false);
      }
    }

    Destroy(gameObject);

    return newEnemy;
  }

  public void OnDrawGizmos()
  {
    if (Application.isPlaying)
      return;

    Gizmos.matrix = transform.localToWorldMatrix;

    var size = enemy.navAgent.radius * 2;
    var height = enemy.navAgent.height;
    Gizmos.color = new Color(1, 1, 1, 0.25f);
    Gizmos.DrawWireCube(new Vector3(0, height/2, 0), new Vector3(size, height, size));
    Gizmos.DrawMesh(enemy.skinnedRenderer.sharedMesh, Vector3.zero, transform.rotation, Vector3.one/100);
  }

  public int GetId()
  {
    var map = Map.GetMap();
    for (var i = 0; i < map.enemySpawners.Length; i++)
    {
      if (map.enemySpawners[i] == this)
        return i;
    }
    Debug.LogError("Couldn't find my id");
    return -1;
  }
}
