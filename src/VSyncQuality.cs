/// <summary>
/// Three vertical sync options: off, half and full.
/// </summary>
public enum VSyncQuality
{
	Off,
	Half,
	Full
}
