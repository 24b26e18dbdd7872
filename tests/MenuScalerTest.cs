using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuScalerTest : GameTest
{
	[Fact]
	public void CanvasMatchFollowsAspect()
	{
		new GameObject("Main Camera", typeof(Camera)).tag = "MainCamera";
		GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(Main_menu_scaler));
		Screen.width = 2400; Screen.height = 1080;
		Engine.Frames(1);
		Assert.Equal(1f, canvas.GetComponent<CanvasScaler>().matchWidthOrHeight);
		Screen.width = 1600; Screen.height = 1200;
		Engine.Frames(1);
		Assert.Equal(0f, canvas.GetComponent<CanvasScaler>().matchWidthOrHeight);
	}
}
