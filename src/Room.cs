/*
 * Keeps a static registry of rooms and decides each frame whether a room is shown, from the
 * player's current room and the door states along the routes to it. In play mode, Awake walks the
 * connection graph to record every non-looping route from this room to each reachable room.
 * LateUpdate shows the room when the player is inside it, or when any recorded route to the
 * player's room has every door at least partly open. SetVisible toggles lights, props, reflections
 * and the renderer. The static GetRoom and GetRooms look rooms up by their bounding boxes.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

[ExecuteInEditMode]
public class Room : MonoBehaviour
{
	/// <summary>
	/// Shared by all instances; stays null until Initialize first runs.
	/// </summary>
	public static List<Room> rooms = null;
	public static bool initialized = false;
	public static Dictionary<string, Room> byName;
	
	/// <summary>
	/// Keyed by destination room; each value holds every route found from this room, as the ordered
	/// connections crossed. Filled only in play mode.
	/// </summary>
	public Dictionary<Room, List<List<RoomConnection>>> paths;
	public List<RoomConnection> connections;
	
	[System.NonSerialized] public bool visibilityChanged = true;
	
	GameObject propsParent;
	GameObject lightsParent;
	GameObject enemiesParent;
	GameObject entitiesParent;
	GameObject reflectionsParent;
	
	List<ReflectionProbe> reflectionProbes;
	/// <summary>
	/// Frames left before the probes stop refreshing every frame; zero means idle.
	/// </summary>
	int probePauseTimer = 0;
	
	[System.NonSerialized] public MeshCollider meshCollider;
	[System.NonSerialized] public MeshRenderer meshRenderer;
	[System.NonSerialized] public MeshFilter meshFilter;
	[System.NonSerialized] public bool isVisible = false;
	[System.NonSerialized] public bool firstLateUpdate = true;
	
	public Bounds[] boundingBoxes;
	
	/// <summary>
	/// Seconds spent hidden; once past 5, the collider is switched off.
	/// </summary>
	public float wasNotVisibleFor = 0f;

	/// <summary>
	/// Rebuilds both registries from objects tagged Room; byName.Add throws if two rooms share a
	/// name.
	/// </summary>
	public static void Initialize()
	{
		rooms = new List<Room>();
		byName = new Dictionary<string, Room>();
		GameObject[] roomObjs = GameObject.FindGameObjectsWithTag("Room");
		for (int i = 0; i < roomObjs.Length; i++)
		{
			Room room = roomObjs[i].GetComponent<Room>();
			if (room != null)
			{
				rooms.Add(room);
				byName.Add(room.name, room);
			}
		}
		initialized = true;
	}

	public void Awake()
	{
		if (!initialized)
		{
			Initialize();
		}

		// The tag search may already have found this room, so the Contains check avoids
		// registering it twice.
		if (!rooms.Contains(this))
		{
			rooms.Add(this);
			byName.Add(name, this);
		}

		// Tagging ensures that a later Initialize finds this room.
		gameObject.tag = "Room";
		
		meshCollider = GetComponent<MeshCollider>();
		meshRenderer = GetComponent<MeshRenderer>();
		meshFilter = GetComponent<MeshFilter>();

		// A box with zero extents falls back to the renderer's world bounds, so a default entry
		// covers the whole mesh.
		for (int i = 0; i < boundingBoxes.Length; i++)
		{
			if (boundingBoxes[i].extents == Vector3.zero)
			{
				boundingBoxes[i] = meshRenderer.bounds;
			}
		}

		// GetChild creates any missing group, so these fields are never null afterwards.
		propsParent = GetChild("StaticProps");
		lightsParent = GetChild("Lights");
		enemiesParent = GetChild("Enemies");
		entitiesParent = GetChild("Entities");
		reflectionsParent = GetChild("Reflections");

		if (Application.isPlaying)
		{
			paths = new Dictionary<Room, List<List<RoomConnection>>>();
			
			// The search reads only the connections lists of other rooms, so it does not depend on
			// their Awake having run.
			FindPaths(this, null, new List<RoomConnection>());
			
			reflectionProbes = new List<ReflectionProbe>();
			foreach (Transform child in reflectionsParent.transform)
			{
				ReflectionProbe probe = child.GetComponent<ReflectionProbe>();
				if (probe != null)
				{
					probe.mode = UnityEngine.Rendering.ReflectionProbeMode.Realtime;
					probe.refreshMode = UnityEngine.Rendering.ReflectionProbeRefreshMode.EveryFrame;
					probe.timeSlicingMode = UnityEngine.Rendering.ReflectionProbeTimeSlicingMode.NoTimeSlicing;
					reflectionProbes.Add(probe);
				}
			}
			// Update counts this down over two frames and then switches the probes to
			// script-driven refresh.
			probePauseTimer = 2;

			SetVisible(false);
			// Starting at 5 means the first hidden LateUpdate pushes the value past 5 and disables
			// the collider.
			wasNotVisibleFor = 5f;
		}
	}
	
	/// <summary>
	/// Once the timer reaches zero, every probe stops refreshing each frame and waits for scripted
	/// renders.
	/// </summary>
	public void Update()
	{
		if (probePauseTimer > 0)
		{
			probePauseTimer--;
			if (probePauseTimer <= 0)
			{
				for (int i = 0; i < reflectionProbes.Count; i++)
				{
					reflectionProbes[i].refreshMode = UnityEngine.Rendering.ReflectionProbeRefreshMode.ViaScripting;
				}
				probePauseTimer = 0;
			}
		}
	}
	
	public void LateUpdate()
	{
		if (!Application.isPlaying)
			return;
		// Reset each frame, so the flag is true only on a frame where visibility flips, or on the
		// first LateUpdate.
		visibilityChanged = false;
		Room playerRoom = Main.player.room;
		// With no player room, the current visibility is left as it is.
		if (playerRoom != null)
		{
			bool visible = true;
			if (playerRoom != this)
			{
				if (paths.ContainsKey(playerRoom))
				{
					// A route is open only if none of its doors has openProgress exactly 0, and
					// the first open route ends the search. For example, with route [A] closed and
					// route [B, C] open, the room becomes visible on the second route.
					foreach (List<RoomConnection> conCombination in paths[playerRoom])
					{
						bool isOpen = true;
						for (int j = 0; j < conCombination.Count; j++)
						{
							if (conCombination[j].door.openProgress == 0)
							{
								isOpen = false;
							}
						}
						visible = isOpen;
						if (visible == true)
							break;
					}
				}
				else
				{
					// A room that no route reaches is hidden.
					visible = false;
				}
			}
			if (visible == true)
			{
				if (!isVisible)
				{
					visibilityChanged = true;
					SetVisible(true);
					wasNotVisibleFor = 0f;
					
					if (!meshCollider.enabled)
						meshCollider.enabled = true;
				}
			}
			else
			{
				if (isVisible)
				{
					visibilityChanged = true;
					SetVisible(false);
				}
				else
				{
					// Time accumulates only while the room stays hidden; the collider returns when
					// the room becomes visible again.
					wasNotVisibleFor += Time.deltaTime;
					if (wasNotVisibleFor > 5f && meshCollider.enabled)
						meshCollider.enabled = false;
				}
			}
		}
		// The first LateUpdate always reports a change, even when there is no player room.
		if (firstLateUpdate)
		{
			visibilityChanged = true;
			firstLateUpdate = false;
		}
	}

	/// <summary>
	/// The Enemies and Entities groups are left untouched. Showing the room makes the probes
	/// refresh every frame for one Update.
	/// </summary>
	private void SetVisible(bool visible)
	{
		isVisible = visible;
		lightsParent.SetActive(isVisible);
		propsParent.SetActive(isVisible);
		reflectionsParent.SetActive(isVisible);

		meshRenderer.enabled = isVisible;

		if (visible)
		{
			// refresh cubemaps
			for (int i = 0; i < reflectionProbes.Count; i++)
			{
				reflectionProbes[i].refreshMode = UnityEngine.Rendering.ReflectionProbeRefreshMode.EveryFrame;
			}
			probePauseTimer = 1;
		}
	}

	/// <summary>
	/// Depth-first search that stores a copy of the route to each room it reaches. A neighbour is
	/// skipped if it is the room just left, the starting room, or already a destination in the
	/// current route, so routes never loop. Example with links A–B, B–C and A–C, starting from A: B
	/// via [AB], C via [AB, BC], C via [AC], B via [AC, CB].
	/// </summary>
	private void FindPaths(Room room, Room prevRoom, List<RoomConnection> currentPath)
	{
		for (int i = 0; i < room.connections.Count; i++)
		{
			Room connectedRoom = room.connections[i].room;
			if (connectedRoom != prevRoom && connectedRoom != this && !currentPath.Any(c => c.room == connectedRoom))
			{
				// Each branch needs its own list, because sharing one list would mix sibling
				// routes.
				List<RoomConnection> newPath = new List<RoomConnection>();
				foreach (RoomConnection con in currentPath)
				{
					newPath.Add(con);
				}
				newPath.Add(room.connections[i]);
				
				if (!paths.ContainsKey(connectedRoom))
				{
					paths.Add(connectedRoom, new List<List<RoomConnection>>(){newPath});
				}
				else
				{
					paths[connectedRoom].Add(newPath);
				}
				
				FindPaths(connectedRoom, room, newPath);
			}
		}
	}
	
	/// <summary>
	/// Returns the named child, or creates an empty one at the room's origin when it is missing.
	/// </summary>
	private GameObject GetChild(string childName)
	{
		Transform result = transform.Find(childName);
		if (result == null)
		{
			return new GameObject(childName)
			{
				transform =
				{
					parent = transform,
					localPosition = Vector3.zero,
					localRotation = Quaternion.identity,
					localScale = Vector3.one
				}
			};
		}
		else
		{
			return result.gameObject;
		}
	}
	
	/// <summary>
	/// Returns the first room in registry order with a box that contains pos, so overlapping boxes
	/// resolve to the earlier room; returns null when none matches.
	/// </summary>
	public static Room GetRoom(Vector3 pos)
	{
		for (int i = 0; i < rooms.Count; i++)
		{
			for (int j = 0; j < rooms[i].boundingBoxes.Length; j++)
			{
				if (rooms[i].boundingBoxes[j].Contains(pos))
				{
					return rooms[i];
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// A room is added once for each of its boxes that intersects, so it can appear more than once
	/// in the result.
	/// </summary>
	public static Room[] GetRooms(Bounds bounds)
	{
		List<Room> result = new List<Room>();
		for (int i = 0; i < rooms.Count; i++)
		{
			for (int j = 0; j < rooms[i].boundingBoxes.Length; j++)
			{
				if (rooms[i].boundingBoxes[j].Intersects(bounds))
				{
					result.Add(rooms[i]);
				}
			}
		}
		return result.ToArray();
	}

    public void OnDrawGizmosSelected()
	{
		// The boxes are stored in world space, so the identity matrix draws them unchanged.
		Gizmos.matrix = Matrix4x4.identity;
		for (int i = 0; i < boundingBoxes.Length; i++)
		{
			Gizmos.DrawWireCube(boundingBoxes[i].center, boundingBoxes[i].size);
		}
	}
}
