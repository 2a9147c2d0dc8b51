/// <summary>
/// A shotgun pellet: a Bullet whose velocity Shotgun scales after it is made.
/// </summary>
public class ShotgunShot : Bullet
{
}
