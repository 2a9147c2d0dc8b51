/*
 * Fires two shotgun modes that share Weapon's fireDelay, which counts down to zero each frame
 * before either mode can trigger again. Primary fire spawns up to three clusters of twelve pellets
 * at once, one ammo per cluster, then waits one second. Secondary fire, with at least 15 ammo,
 * queues a three-shot burst of heavier projectiles, 0.1 s apart at five ammo each, which runs on
 * later frames through shotsLeft and shotTimer. When a player holds the gun, each shot pushes the
 * player back and adds camera pitch recoil that is applied gradually.
 */
using UnityEngine;
using System;
public class Shotgun: Weapon {
	private float delayedRecoil;
	private int shotsLeft;
	private float shotTimer;

	public override void Awake() {
		base.Awake();

		ammo = 24;
		useLeftHand = true;
		throwSpeed = 10;
		weaponId = (int)WeaponId.Shotgun;
	}

	public override void OnSelect() {
		base.OnSelect();

		fireOffset = new Vector3(0.01f, 0, 0);
	}

	public void Update() {

		if (textMesh != null) {
			textMesh.text = ammo.ToString();
		}

		if (fireDelay == 0) { // Shoot Control
			if (primaryFire) { // Main Shoot Function
				if (ammo > 0) {
					
					for (int i = 0; i < 3; i++) {
						float range = 2;

						// Cluster angles around x and y: i=0 gives (2, -2), i=1 gives (2, 2), i=2
						// gives (-2, 0), forming a triangle.
						Quaternion rot = Quaternion.Euler(new Vector3(i < 2 ? range : -range, i == 0 ? -range : i == 1 ? range : 0, 0));

						// Buckshot
						for (int j = 0; j < 12; j++) {
							float rangeS = 2;

							// Each pellet adds up to 2 degrees of random spread on each axis on
							// top of its cluster angle.
							Quaternion bulletShootRotation = shootRotation * rot * Quaternion.Euler(UnityEngine.Random.Range(-rangeS, rangeS), UnityEngine.Random.Range(-rangeS, rangeS), 0);

							// The cast to ShotgunShot requires projectileTypes[2] to be that type;
							// each pellet's speed is scaled by 0.8 to 1.0.
							Projectile bulletClone = GameObject.Instantiate(Main.instance.projectileTypes[2], shootPosition, bulletShootRotation);
							((ShotgunShot)bulletClone).velocity *= UnityEngine.Random.Range(0.8f, 1.0f);

							bulletClone.ignoredObjects = bulletIgnoredObjects;
							bulletClone.owner = owner;
							bulletClone.damage = 1;

							Main.UpdateTimeScale();

							if (player != null) {// Is Player
								bulletClone.visualOffset = new Vector3(0.075f, 0, 0.3f);
							}
						}
						// Ammo drops per cluster, not per pellet; with 2 ammo, two clusters fire
						// and the loop stops at zero.
						ammo -= 1;

						if (ammo <= 0) {
							break;
						}
					}

					if (player != null) { // Player
						delayedRecoil -= 8; // Recoil Check

						// The player is pushed opposite the camera's facing by 10 units of
						// velocity per shot.
						player.velocity -= player.cam.transform.forward * 10;

						Main.PlaySound2D("HeavyShotgunFire", 1, UnityEngine.Random.Range(1.1f, 1.3f));
					} else { // NPC
						Main.PlaySound("HeavyShotgunFire", transform.position, 1, 64, false, null, 1f);
					}

					fireDelay = 1.0f; // Wait Time
				} else { // No Ammo
					Main.PlaySound2D("GunEmpty", 1, UnityEngine.Random.Range(1.1f, 1.3f));
					fireDelay = 0.1f; // Delay between spamming
				}
			}
			if (secondaryFire) { // Second Shooting Function
				// Starting needs 15 ammo, enough for all three shots, but each shot rechecks ammo,
				// so a shot without ammo clicks and still uses up its place in the burst.
				if (ammo >= 15) {
					shotsLeft = 3; // Bullets to shoot
					fireDelay = 0.6f; // Delay between shots
					shotTimer = 0;
				} else {
					Main.PlaySound2D("GunEmpty", 1, UnityEngine.Random.Range(1.1f, 1.3f));
					fireDelay = 0.1f; // Delay between spamming
				}
			}
		} else {
			fireDelay -= Time.deltaTime;

			if (fireDelay < 0)
				fireDelay = 0;
		}

		if (shotsLeft > 0) {
			if (shotTimer <= 0) {
				if (ammo >= 5) {
					{
						float range = 2;
						// Angles by shotsLeft: 3 gives (-2, 0), 2 gives (2, 2), 1 gives (2, -2),
						// the primary fire triangle in reverse order.
						Quaternion rot = Quaternion.Euler(new Vector3(shotsLeft < 3 ? range : -range, shotsLeft == 1 ? -range : shotsLeft == 2 ? range : 0, 0));
						Quaternion bulletShootRotation = shootRotation * rot;

						Projectile bulletClone = GameObject.Instantiate(Main.instance.projectileTypes[1], shootPosition, bulletShootRotation);

						bulletClone.ignoredObjects = bulletIgnoredObjects;
						bulletClone.owner = owner;
						bulletClone.damage = 1;

						Main.UpdateTimeScale();

						if (player != null) {
							bulletClone.visualOffset = new Vector3(0.075f, 0, 0.3f);
						}
					}
					ammo -= 5;

					if (player != null) {
						delayedRecoil -= 8; // Recoil Check

						player.velocity -= player.cam.transform.forward * 10;

						Main.PlaySound2D("HeavyShotgunFire", 1, UnityEngine.Random.Range(1.1f, 1.3f));
					} else {
						Main.PlaySound("HeavyShotgunFire", transform.position, 1, 64, false, null, 1f);
					}
					shotsLeft--;
					shotTimer = 0.1f;
				} else {
					Main.PlaySound2D("GunEmpty", 1, UnityEngine.Random.Range(1.1f, 1.3f));
					shotsLeft--;
					shotTimer = 0.1f;
				}
			} else {
				shotTimer -= Time.deltaTime;
			}
		}

		if (player != null) {
			// Each frame moves delayedRecoil times deltaTime times 20 into the camera pitch; at 60
			// fps a third is applied, so -8 adds about -2.67 and leaves -5.33.
			float recoilLerp = delayedRecoil * (Time.deltaTime * 20);

			player.camRot.x += recoilLerp;

			delayedRecoil -= recoilLerp;
		}
	}
}
