/*
 * Slides an unlocked door between its starting position and that position plus offset while the
 * game runs unpaused. It opens when alwaysOpen is set, or when the living player or any living mob
 * in Main.mobs is within openDistance of the starting point, and closes otherwise. A locked door
 * never moves in Update. Save and Load keep progress and settings in a fixed binary order, and
 * Load places the door from the restored progress.
 */
using UnityEngine;
using System;
using System.IO;

public class Door: MonoBehaviour {
	public bool isLocked;
	public Vector3 offset = new Vector3(0, 5, 0);
	[Range(0.01f, 10f)]
	public float toggleTime = 1f;
	public float openDistance = 6f;
	private Vector3 initialPos;

	public float openProgress;
	bool shouldBeOpen;
	public bool alwaysOpen;

	public void Awake () {
		initialPos = transform.position;
	}
	public void Update () {
		if (Application.isPlaying && !Main.isPaused) {

			if (!isLocked) { // Automatic
				// The previous frame's target is kept so the door sound plays only on the frame
				// the target flips while the door still has to move.
				bool previouslyShouldHaveBeenOpen = shouldBeOpen;
				shouldBeOpen = alwaysOpen;

				if (!shouldBeOpen && !Main.player.isDead && Vector3.Distance(Main.player.transform.position, initialPos) < openDistance) {
					shouldBeOpen = true;
				}

				if (!shouldBeOpen) {
					for (int i = 0; i < Main.mobs.Count; i++) {
						if (!Main.mobs[i].isDead && Vector3.Distance(Main.mobs[i].transform.position, initialPos) < openDistance) {
							shouldBeOpen = true;
							break;
						}
					}
				}

				if (shouldBeOpen && openProgress != 1) {
					if (!previouslyShouldHaveBeenOpen) {
						Main.PlaySound("DoorClose", initialPos, 1, 32, false, null, 1f);
					}
					// Progress moves by 1/toggleTime of the full travel per second; with
					// toggleTime 0.5 and a 0.02 s frame it rises by 0.04.
					openProgress += Time.deltaTime / toggleTime;

					if (openProgress > 1)
						openProgress = 1;

					transform.position = Vector3.Lerp(initialPos, initialPos + offset, openProgress);
				} else if (!shouldBeOpen && openProgress != 0) {
					if (previouslyShouldHaveBeenOpen) {
						Main.PlaySound("DoorClose", initialPos, 1, 32, false, null, 1f);
					}
					openProgress -= Time.deltaTime / toggleTime;

					if (openProgress < 0)
						openProgress = 0;

					transform.position = Vector3.Lerp(initialPos, initialPos + offset, openProgress);
				}
			}
		}
	}

	/// <summary>
	/// The fields carry no tags, so Load must read them in exactly this order and with these types.
	/// </summary>
	public void Save(BinaryWriter writer) {
		writer.Write(openProgress);
		writer.Write(isLocked);
		writer.Write(toggleTime);
		writer.Write(alwaysOpen);
	}

	public void Load(BinaryReader reader) {
		openProgress = reader.ReadSingle();
		isLocked = reader.ReadBoolean();
		toggleTime = reader.ReadSingle();
		alwaysOpen = reader.ReadBoolean();

		// Update moves the door only while progress differs from its target, so the position is
		// set here directly; initialPos comes from Awake, which must run before this.
		transform.position = Vector3.Lerp(initialPos, initialPos + offset, openProgress);
	}
}
