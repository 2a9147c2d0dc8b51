/*
 * Holds the scene's doors, enemy spawners and spawned enemies, and writes their state to a binary
 * stream or reads it back. Save and Load walk doors first and then spawners in the same order, so
 * the stream lines up. Awake stores the latest instance for GetMap.
 */
using UnityEngine;
using System.IO;

[ExecuteInEditMode]
public class Map : MonoBehaviour
{
    public static Map instance;

    public EnemySpawner[] enemySpawners;
    public Mob[] spawnedEnemies;
    public Door[] doors;

    public string mapName;
    public int mapIndex;
    public string musicTrack;

    public virtual void Awake()
    {
        instance = this;
    }

    public virtual void Update()
    {
    }

    public virtual void Save(BinaryWriter writer)
    {
        for (int i = 0; i < doors.Length; i++)
        {
            doors[i].Save(writer);
        }
        // The spawner count comes before one existence flag per index, and each flag is followed
        // by that enemy's state when it is true.
        writer.Write(enemySpawners.Length);
        for (int i = 0; i < enemySpawners.Length; i++)
        {
            bool exist = spawnedEnemies[i] != null;
            writer.Write(exist);
            if (exist)
            {
                spawnedEnemies[i].Save(writer);
            }
        }
    }

    public virtual void Load(BinaryReader reader)
    {
        for (int i = 0; i < doors.Length; i++)
        {
            doors[i].Load(reader);
        }
        int count = reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            bool exists = reader.ReadBoolean();
            // A saved enemy is recreated through the spawner at the same index, and the new mob
            // then reads its own state.
            if (exists)
                enemySpawners[i].DoSpawn().Load(reader);
        }
    }

    public static Map GetMap()
    {
        // When no Map has run Awake yet, this looks for the object tagged "Map".
        return instance != null ? instance : GameObject.FindGameObjectWithTag("Map").GetComponent<Map>();
    }
}
