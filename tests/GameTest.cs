using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// Each test starts the player afresh with its own save folder, as a first start of the game.
public abstract class GameTest : IDisposable
{
	/// <summary>
	/// A new folder for each test instance, so no PlayerPrefs or save files carry over from one
	/// test into the next.
	/// </summary>
	readonly string dir = Path.Combine(Path.GetTempPath(), "TrainGameTest-" + Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		// Set ahead of Engine.Reset, so the reset player starts on this empty folder as on a first
		// start.
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dir);
		Engine.Reset();
		CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en-US"); // the machine's region decides the GDPR question; a test chooses it
	}

	protected void Load(string scene)
	{
		Engine.LoadScene(scene);
		// One frame lets the scene's start-up code run before the test reads it.
		Engine.Frames(1);
	}

	protected static GameObject Find(string path) => Engine.Find(path) ?? throw new ArgumentException("no object " + path);

	protected static void Click(string path)
	{
		GameObject b = Find(path);
		// A click fails as a player's would on a hidden or disabled button, instead of firing
		// anyway.
		Assert.True(b.activeInHierarchy, path + " is not shown");
		Assert.True(b.GetComponent<Button>().IsInteractable(), path + " is not interactable");
		b.GetComponent<Button>().onClick.Invoke();
		// One frame so changes the handler leaves for the next update are visible.
		Engine.Frames(1);
	}

	protected static T Get<T>(string path) where T : Component => Find(path).GetComponent<T>();

	protected static MenuPlayerPrefs Prefs => Get<MenuPlayerPrefs>("Canvas");

	protected static void Escape() { Engine.Key(KeyCode.Escape); Engine.Frames(1); }

	public void Dispose()
	{
		Engine.Reset();
		// Deleted after the reset so nothing still holds files in it.
		if (Directory.Exists(dir)) Directory.Delete(dir, true);
	}
}
