using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
  [Fact]
  public void LevelLoadsWithSkeletonsPlayerAndCrosshair()
  {
    var game = new Game();
    Assert.Same(game.player, GameObject.Find("Player").GetComponent<Player>());
    Assert.Equal(new[] { "Hips", "Head", "RightItem" }, new[] { "Hips", "Head", "RightItem" }.Intersect(Robot.baseSkeleton.bones.Select(b => b.name)));
    Assert.Equal(new[] { "Head", "GunLeft", "GunRight" }, Droid.baseSkeleton.bones.Skip(1).Select(b => b.name));
    Assert.NotNull(Main.instance.crosshair);
    Assert.Contains("level 0 loaded", game.Output);
    Assert.Contains("screen: [E] Use", game.Output);
  }
}
