public class Options
{
  // 0 to 2: Mob keeps a baked collision mesh 2 - collisionQuality extra frames.
  public int collisionQuality = 2;
}
