/// <summary>
/// Lightning bolt animation modes: none, random, loop or ping-pong.
/// </summary>
public enum LightningBoltAnimationMode
{
    None,
    Random,
    Loop,
    PingPong
}
