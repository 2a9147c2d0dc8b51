/// <summary>
/// Four quality levels for a setting, from disabled up to high.
/// </summary>
public enum SettingQuality
{
    Disabled,
    Low,
    Medium,
    High,
}
