/// <summary>
/// Kinds of damage a hit can carry: bullets, kicks and physics.
/// </summary>
public enum DamageType
{
    Bullet,
    Kick,
    Physics,
}
