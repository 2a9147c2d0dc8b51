using UnityEngine;

/// <summary>
/// Primary queues a five-round burst spaced 0.05 s apart. Secondary fires one spread shot every
/// 0.075 s while held.
/// </summary>
public class Pistol: Weapon {
	private float delayedRecoil;
	private int shotsLeft;
	private float shotTimer;

	// Set "Free" Variables
	public override void Awake() {
		base.Awake();
		ammo = 60;// Ammo State
		throwSpeed = 22.5f;
	}
	public override void OnSelect() {
		base.OnSelect();
		fireOffset = new Vector3(0.01f, 0, 0);
	}
	// Main Logic
	public void Update() {

		// The glow eases back toward orange each frame. Firing darkens it below.
		Color col = meshRenderer.materials[1].GetColor("_EmissionColor");
		meshRenderer.materials[1].SetColor("_EmissionColor", Color.Lerp(col, new Color(1.0f, 0.6f, 0f), Time.deltaTime * 3.5f));// Glow Settings!

		if (textMesh != null) {
			textMesh.text = ammo.ToString();

		}

		// fireDelay is clamped to exactly 0 further down, so this equality test does fire.
		if (fireDelay == 0) { // When delay is 0, shoot
			if (primaryFire) { // Primary Shooting
				if (ammo > 0) { // How many Bullets do you have
					if(anim != null)
						anim.SetTrigger("PrimaryFire");
				}

				// The burst is queued even with no ammo. Each queued round then plays the empty
				// click instead.
				shotsLeft = 5;
				fireDelay = 0.6f;// Delay between shots
				shotTimer = 0;
			}
			if (secondaryFire) { // Secondary Shooting
				if (ammo > 0) {
					ammo--;

					float randomRange = 3.5f;//Spread of the bullet

					// Each axis gets up to ±3.5 degrees.
					Quaternion bulletShootRotation = shootRotation * Quaternion.Euler(Random.Range(-randomRange, randomRange), Random.Range(-randomRange, randomRange), 0);//Random Direction

					Projectile bulletClone = GameObject.Instantiate(Main.instance.bulletPrefab, shootPosition, bulletShootRotation).GetComponent<Projectile>();//Bullet Structure
					bulletClone.ignoredObjects = bulletIgnoredObjects;//Ignore
					bulletClone.owner = owner;
					bulletClone.damage = 1;
					if (player != null) { // Is the player pulling the trigger

						bulletClone.visualOffset = new Vector3(0.05f, 0, 0.9f); // How the bullet visually looks


						Main.PlaySound2D("PistolFire", 1, Random.Range(1f, 1.3f)); // SFX!
						// Negative recoil is added to the camera gradually by the recoil step at
						// the end.
						delayedRecoil -= 5; // Recoil
					} else { // Shot by a non-player
						Main.PlaySound("PistolFire", transform.position, 1, 64, false, null, Random.Range(1f, 1.3f));
					}

					col = meshRenderer.materials[1].GetColor("_EmissionColor");
					// A t of 0.75 removes three quarters of the current glow per shot.
					meshRenderer.materials[1].SetColor("_EmissionColor", Color.Lerp(col, new Color(0, 0, 0), (0.75f)));// Glow Settings

					fireDelay = 0.075f;
				} else { // Out of ammo, but pulling trigger
					Main.PlaySound2D("GunEmpty", 1, Random.Range(1.1f, 1.3f));// Dry SFX
					fireDelay = 0.1f;
				}
			}
		} else {
			fireDelay -= Time.deltaTime; // Time to shoot until 0f


			if (fireDelay < 0) // if negative it will equal 0
				fireDelay = 0;
		}

		// The burst runs on its own timer. The 0.6 s fireDelay outlasts 5 × 0.05 = 0.25 s of
		// burst.
		if (shotsLeft > 0) {
			if (shotTimer <= 0) {
				if (ammo > 0) {
					ammo--;
					shotsLeft--;
					shotTimer = 0.05f;

					Quaternion bulletShootRotation = shootRotation * Quaternion.Euler(0, Random.Range(-1f, 1f), 0);//Random Direction

					Projectile bulletClone = GameObject.Instantiate(Main.instance.bulletPrefab, shootPosition, bulletShootRotation).GetComponent<Projectile>();
					bulletClone.ignoredObjects = bulletIgnoredObjects;//Ignore
					bulletClone.owner = owner;
					bulletClone.damage = 1;

					Main.UpdateTimeScale();

					if (player != null) {

						bulletClone.visualOffset = new Vector3(0.05f, 0, 0.9f); // How the bullet visually looks

						Main.PlaySound2D("PistolFire", 1, Random.Range(1f, 1.2f));//SFX
						delayedRecoil -= 1.5f;//Recoil
					} else {
						Main.PlaySound("PistolFire", transform.position, 1, 64, false, null, Random.Range(1f, 1.2f));
					}

					col = meshRenderer.materials[1].GetColor("_EmissionColor");
					// shotsLeft is already decremented here: the first round gives (5-4+1)/5 = 0.4
					// and the last gives 6/5 = 1.2. Color.Lerp clamps that to 1, which is full
					// black.
					meshRenderer.materials[1].SetColor("_EmissionColor", Color.Lerp(col, new Color(0, 0, 0), (5 - shotsLeft + 1)/5f));// Glow Settings
				} else {
					Main.PlaySound2D("GunEmpty", 1, Random.Range(1.1f, 1.3f));
					// A dry round still uses up its slot, so the burst always ends.
					shotsLeft--;
					shotTimer = 0.05f;
				}
			} else {
				shotTimer -= Time.deltaTime;
			}
		}

		if (player != null) {
			// Each frame applies deltaTime*20 of the remaining recoil, about a third per frame at
			// 60 fps.
			float recoilLerp = delayedRecoil * (Time.deltaTime *20);

			player.camRot.x += recoilLerp;

			delayedRecoil -= recoilLerp;
		}
	}

	/// <summary>
	/// The write order must match Load: base data, then shotsLeft as Int32, then shotTimer as
	/// Single.
	/// </summary>
	public override void Save(System.IO.BinaryWriter writer) {
		base.Save(writer);

		writer.Write(shotsLeft);
		writer.Write(shotTimer);
	}

	public override void Load(System.IO.BinaryReader reader) {
		base.Load(reader);

		shotsLeft = reader.ReadInt32();
		shotTimer = reader.ReadSingle();
	}
}
