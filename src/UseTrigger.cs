/*
 * Makes its object a usable trigger and carries out its effects once: it unlocks doors, enables
 * spawners, changes a text display, shows a message, optionally saves, and plays a sound. Each
 * activation records uniqueId in a static list. Any trigger whose id is in that list destroys
 * itself on its next Update, so every trigger sharing that id goes away.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(BoxCollider))]
[ExecuteInEditMode]
public class UseTrigger : MonoBehaviour
{
	/// <summary>
	/// Static, so the list persists across scene loads for as long as the process runs.
	/// </summary>
	public static List<string> activatedTriggers = new List<string>();

	[System.NonSerialized] public BoxCollider trigger;
	public string showMessage = "A door opened somewhere.";
	public Door[] doorsToOpen;
	public bool saveOnUse = false;
	public bool canBeUsed = true;
	public TextMesh textMesh;
	public string setText;
	public EnemySpawner[] spawnersToActivate;
	public string uniqueId;

	public void Awake()
	{
		gameObject.tag = "Trigger";
		gameObject.layer = LayerMask.NameToLayer("Trigger");
	}

	public void Update()
	{
		if (activatedTriggers.Contains(uniqueId))
		{
			Destroy(gameObject);
		}
	}

	public void ActivateTrigger()
	{
		if (doorsToOpen != null)
		{
			for (int i = 0; i < doorsToOpen.Length; i++)
			{
				// Setting alwaysOpen as well as clearing the lock keeps these doors open.
				doorsToOpen[i].isLocked = false;
				doorsToOpen[i].alwaysOpen = true;
			}

		}
		if (textMesh != null)
		{
			textMesh.text = "c:/robotstuff/dooropener.exe\n\n\n\n                                      success!";
		}
		if (spawnersToActivate != null)
		{
			for (int i = 0; i < spawnersToActivate.Length; i++)
			{
				spawnersToActivate[i].disabled = false;
			}
		}
		canBeUsed = false;
		if (saveOnUse)
		{
			this.InvokeDelegate("saveGame", 0.0001f, (object sender, EventArgs args) =>
				{
					Main.instance.SaveGame(Main.saveSlot);
				}
			);
		}
		// An empty message skips the on-screen notice.
		if (showMessage != string.Empty)
		{
			Main.message = showMessage;
			Main.messageTime = 5f;
		}
		Main.PlaySound("ComputerSound", transform.position, 1f, 10f);
		// The Contains check keeps each id in the list only once.
		if (!activatedTriggers.Contains(uniqueId))
		{
			activatedTriggers.Add(uniqueId);
		}
		Destroy(gameObject);
	}
}
