/*
 * Checks that a fresh level loads with the named player object, with the crosshair texture drawn
 * and the use prompt shown.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
  [Fact]
  public void LevelLoadsWithPlayerPromptAndCrosshair()
  {
    var game = new Game();
    Assert.Same(game.player, GameObject.Find("Player").GetComponent<Player>());
    Assert.Contains(Main.instance.crosshair, GUI.textures);
    Assert.Contains("drawn: Crosshair", game.Output);
    Assert.Contains("level 0 loaded", game.Output);
    Assert.Contains("screen: [E] Use", game.Output);
  }
}
