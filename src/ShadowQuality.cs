/// <summary>
/// Four shadow quality levels, ordered from lowest to highest.
/// </summary>
public enum ShadowQuality
{
    Crappy,
    Low,
    Medium,
    High
}
