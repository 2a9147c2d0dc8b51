/*
 * Drives the player by keys over frames and checks walking, view limits, sliding, dodging, riding
 * a lift, and picking up and throwing weapons. Each test builds a fresh Game, which resets the
 * game's statics first. A string such as "W 30" names the keys held and ends with a frame count,
 * the same form Game.Turn builds for aim.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PlayerTests
{
  [Fact]
  public void WalksLooksBobsAndJumps()
  {
    var game = new Game().Play("W 30");
    Player p = game.player;
    Assert.InRange(p.position.z, -5f, -3f);
    Assert.NotEqual(0f, p.bobTime);
    Assert.Contains("sound: Footstep", game.Output);
    // Turn(90, 30) runs 90 frames of aim=1,-0.333. The summed float steps are not exact, so the
    // rotation is rounded before comparing.
    game.Turn(90, 30);
    Assert.Equal(new Vector3(30, 90, 0), new Vector3(Mathf.Round(p.camRot.x), Mathf.Round(p.camRot.y), 0));
    game.Play("Space 10");
    Assert.True(p.position.y > 1f && !p.onGround);
    Assert.Contains("sound: FootstepJump", game.Output);
  }

  [Fact]
  public void PitchClampsAndYawWraps()
  {
    // Turn(-30, 120) is 120 frames of aim=-0.25,-1. Pitch stops at 85, and yaw goes below zero and
    // wraps to about 330. The later 200 degrees down stop at -90, so the two pitch limits differ.
    var game = new Game().Turn(-30, 120);
    Assert.Equal(85f, game.player.camRot.x);
    Assert.InRange(game.player.camRot.y, 329f, 331f);
    game.Turn(0, -200);
    Assert.Equal(-90f, game.player.camRot.x);
  }

  [Fact]
  public void SlidesLowThenCoolsDown()
  {
    var game = new Game().Play("W 20", "W LeftShift");
    CharacterController body = game.player.charControl;
    Assert.Equal(1f, body.height);
    Assert.Contains("sound: SlideStart", game.Output);
    // The slide ends within these 55 frames, and a shift press right after it must not start
    // another slide. Once 30 more frames have passed, shift slides again.
    game.Play("W 55");
    Assert.Equal(2f, body.height);
    game.Play("W LeftShift");
    Assert.Equal(2f, body.height);
    game.Play("W 30", "W LeftShift");
    Assert.Equal(1f, body.height);
  }

  [Fact]
  public void ShiftInAirSlidesOnLanding()
  {
    var game = new Game().Play("W 5", "W Space 5", "W LeftShift");
    Assert.Equal(2f, game.player.charControl.height);
    for (int i = 0; i < 60 && !game.player.onGround; i++)
      game.Play("W");
    Assert.Equal(1f, game.player.charControl.height);
  }

  [Fact]
  public void DodgesOnDoubleTapOrVThenCoolsDown()
  {
    var game = new Game().Play("D", "1", "D 3");
    Player p = game.player;
    Assert.False(p.onGround);
    Assert.Equal(15f, p.velocity.x, 0);
    for (int i = 0; i < 60 && !p.onGround; i++)
      game.Play("1");
    // V on the frame the player lands does nothing while the dodge cools down. Fifteen frames
    // later it dodges forward along z.
    game.Play("V 3");
    Assert.True(p.onGround);
    game.Play("15", "V 3");
    Assert.False(p.onGround);
    Assert.Equal(15f, p.velocity.z, 0);
  }

  [Fact]
  public void LiftCarriesPlayerUp()
  {
    var game = new Game();
    var lift = game.Find<Lift>();
    lift.offset = new Vector3(1, 3, 0);
    game.player.transform.position = lift.transform.position + new Vector3(0, 0.1f, 0);
    game.Play("90");
    Assert.True(lift.transform.position.y > 2f);
    Assert.InRange(Vector3.Distance(lift.transform.position + new Vector3(0, 0.1f, 0), game.player.position), 0f, 0.1f);
    Assert.True(game.player.onGround);
  }

  [Fact]
  public void PicksUpOnlyWithEmptyHandsAndThrows()
  {
    var game = new Game().Turn(-90).Play("E");
    var pistol = game.player.weapon as Pistol;
    Assert.NotNull(pistol);
    Assert.Same(game.player.gameObject, pistol.owner);
    game.Turn(180).Play("E");
    Assert.Same(pistol, game.player.weapon);
    Assert.Null(game.Find<Shotgun>().owner);
    game.Play("F 30");
    Assert.Null(game.player.weapon);
    Assert.Null(pistol.owner);
    Assert.Null(pistol.transform.parent);
    Assert.True(pistol.transform.position.x > 1.4f);
  }
}
