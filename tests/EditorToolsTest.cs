using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// The editor tools, run as the host runs them: the level opened with --editor (Application.isPlaying false),
/// then the host's `call <object> <Component> <method or field> [value]`.
public class EditorToolsTest : GameTest
{
	readonly string dir = Application.persistentDataPath;

	void OpenInEditor(string scene)
	{
		Directory.CreateDirectory(dir);
		Application.isPlaying = false;
		controls.CTRL = null; // as in a new host process: no level has played before the editor opens it
		PlayerPrefs.SetInt("Mission_Difficulty", 2); // the hard difficulty saved, at which a level makes all its AI trains
		Load(scene);
	}

	// what the host's call does: an inspector edit (field and value) or an inspector button (method), then a frame
	static void Call(string obj, string component, string member, object value = null)
	{
		// Single throws when the object has none or several components of that type name, so a
		// wrong name fails at once.
		MonoBehaviour m = Find(obj).GetComponents<MonoBehaviour>().Single(c => c.GetType().Name == component);
		// Setting the field by reflection bypasses the inspector, so OnValidate is called by hand,
		// as an inspector edit would trigger it.
		if (value != null) { m.GetType().GetField(member).SetValue(m, value); Engine.Call(m, "OnValidate"); }
		else Engine.Call(m, member);
		Engine.Frames(1);
	}

	/// <summary>
	/// Enumerating a Transform gives only its direct children, in child order.
	/// </summary>
	static float[] Markers(string generator) => Find(generator).transform.Cast<Transform>().Select(t => t.position.x).ToArray();

	// opening a level in the editor makes no train and stops no time in the edited scene, and gives no error
	static void AssertNoToolErrors()
	{
		// FindObjectsOfTypeAll also finds inactive objects, so a hidden train would fail this too.
		Assert.Empty(Resources.FindObjectsOfTypeAll<DummyTrain>());
		Assert.Null(Engine.Find("train"));
		Assert.Equal(1f, Time.timeScale);
		Assert.Empty(Engine.errors);
	}

	[Fact]
	public void MakeAllInTheLevelWritesItsFilesFromTheHandMadeTrack()
	{
		OpenInEditor("freeplay_1");
		string terrain = Path.Combine(Application.dataPath, "Resources", "terrain");
		// Level_name is read relative to Resources/terrain; the relative path sends the output
		// here instead of over the shipped files.
		Call("objects", "ObjectsGenerator", "Level_name", Path.GetRelativePath(terrain, dir) + "/level_1"); // the files go to the test's folder
		Call("path", "PathAnalizeSave", "MakeAll");
		// The generated path and stations files must match the shipped ones exactly.
		foreach (string f in new[] { "level_1_path.txt", "level_1_stations.txt" })
			Assert.Equal(File.ReadAllText(Path.Combine(terrain, f)), File.ReadAllText(Path.Combine(dir, f)));
		Assert.False(File.Exists(Path.Combine(dir, "level_1_brakers.txt")));
		AssertNoToolErrors();
	}

	[Fact]
	public void GenerateFlagsPlaceTheLevelsObjectsAndMarkersAndDeleteFlagsRemoveThem()
	{
		OpenInEditor("freeplay_1");
		Call("objects", "ObjectsGenerator", "generate_objects_in_editor", true);
		Call("dummy_train_generator", "DummyTrainGenerator", "generate_objects_in_editor", true);
		Assert.Equal(new Vector3(600, 0, 8), Find("objects/1x0/Fonar_1").transform.position);
		Assert.Equal(72, Find("objects/5x0/semaphore_lights").GetComponentInChildren<semaphore>(true).point);
		Assert.Equal(140, Find("objects/1x-1/semaphore_lights").GetComponentInChildren<semaphore>(true).point);
		Assert.Null(Engine.Find("objects/0x0/tree_1"));
		Assert.Equal(new[] { 0f, 3000f }, Markers("dummy_train_generator"));
		Call("objects", "ObjectsGenerator", "delete_objects_in_editor", true);
		Call("dummy_train_generator", "DummyTrainGenerator", "delete_objects_in_editor", true);
		Assert.Equal(0, Find("objects").transform.childCount + Find("dummy_train_generator").transform.childCount);
		AssertNoToolErrors();
	}

	[Fact]
	public void SecondGeneratorPlacesTheSameMarkersInTheMissionEachTime()
	{
		OpenInEditor("mission_1");
		// The second pass shows that delete leaves nothing that changes the next generate.
		for (int i = 0; i < 2; i++)
		{
			Call("dummy_train_generator", "DummyTrainGenerator_v2", "generate_objects_in_editor", true);
			// The markers are in child order, not sorted.
			Assert.Equal(new[] { 0f, 1700f, 3000f, 1300f }, Markers("dummy_train_generator"));
			Call("dummy_train_generator", "DummyTrainGenerator_v2", "delete_objects_in_editor", true);
			Assert.Equal(0, Find("dummy_train_generator").transform.childCount);
		}
		AssertNoToolErrors();
	}
}
