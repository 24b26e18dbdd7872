using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuScalerTest : GameTest
{
	[Fact]
	public void CanvasMatchFollowsAspect()
	{
		Load("main_menu");
		CanvasScaler scaler = Get<CanvasScaler>("Canvas");
		Assert.Equal(0f, scaler.matchWidthOrHeight);
		Screen.width = 2400; Screen.height = 1080;
		Engine.Frames(1);
		Assert.Equal(1f, scaler.matchWidthOrHeight);
		Screen.width = 1600; Screen.height = 1200;
		Engine.Frames(1);
		Assert.Equal(0f, scaler.matchWidthOrHeight);
		Assert.Empty(Engine.errors);
	}
}
