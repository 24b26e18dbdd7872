/*
 * Checks that the canvas scaler's width/height match is 0 at the default screen size and 1 when
 * the player is started with a 2400x1080 screen on the command line.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuScalerTest : GameTest
{
	[Fact]
	public void CanvasMatchFollowsAspect()
	{
		Load("main_menu");
		Assert.Equal(0f, Get<CanvasScaler>("Canvas").matchWidthOrHeight);
		Engine.CommandLine(new[] { "-screen-width", "2400", "-screen-height", "1080" });  // a wide screen, as the player is started
		Load("main_menu");
		Assert.Equal(1f, Get<CanvasScaler>("Canvas").matchWidthOrHeight);
		Assert.Empty(Engine.errors);
	}
}
