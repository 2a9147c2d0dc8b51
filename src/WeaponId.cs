/// <summary>
/// Weapon ids; Fists is -1, so Pistol starts at zero.
/// </summary>
public enum WeaponId
{
	Fists = -1,
	Pistol,
	GrenadeLauncher,
	Shotgun
}
