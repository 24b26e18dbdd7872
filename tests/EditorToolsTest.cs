using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// The editor tools, run as Unity's editor runs them (Application.isPlaying false); their files go to the test's own folder.
public class EditorToolsTest : GameTest
{
	readonly string dir = Application.persistentDataPath;

	public EditorToolsTest()
	{
		Directory.CreateDirectory(dir);
		Application.isPlaying = false;
	}

	static PathAnalizer Path_(int n)
	{
		PathAnalizer path = new GameObject("path").AddComponent<PathAnalizer>();
		path.points = Enumerable.Range(0, n).Select(i => new Vector3(i * 10, 0, 0)).ToArray();
		path.electricity = Enumerable.Repeat(1f, n).ToArray();
		return path;
	}

	[Fact]
	public void MakeAllWritesTheLevelFilesFromTheHandMadeTrack()
	{
		string terrain = Path.Combine(Application.dataPath, "Resources", "terrain");
		new GameObject("path").AddComponent<PathAnalizer>();
		new GameObject("objects").AddComponent<ObjectsGenerator>().Level_name = Path.GetRelativePath(terrain, dir) + "/level_1";
		new GameObject("tools").AddComponent<PathAnalizeSave>().MakeAll();
		foreach (string f in new[] { "level_1_path.txt", "level_1_stations.txt" })
			Assert.Equal(File.ReadAllText(Path.Combine(terrain, f)), File.ReadAllText(Path.Combine(dir, f)));
		Assert.False(File.Exists(Path.Combine(dir, "level_1_brakers.txt")));
	}

	[Fact]
	public void GenerateFlagsPlaceTheObjectsAndDeleteFlagsRemoveThem()
	{
		File.WriteAllLines(Path.Combine(dir, "lvl_coords.txt"), new[] { "2", "Fonar_1:-600:0:8:0:0:1:0:1:0:1:1:1", "tree!tree_1:-200:0:30:0:0:1:0:1:0:1:1:1" });
		File.WriteAllLines(Path.Combine(dir, "lvl_coords_semaphores.txt"), new[] { "1", "semaphore_stolb:-700:0:3:-1:0:0:0:1:0:1:1:1" });
		PathAnalizer path = Path_(100);
		GameObject objects = new GameObject("objects");
		objects.AddComponent<DisableFarObjects>();
		ObjectsGenerator og = objects.AddComponent<ObjectsGenerator>();
		og.Level_name = Path.GetRelativePath(Application.streamingAssetsPath, dir) + "/lvl";
		DummyTrainGenerator g1 = new GameObject("gen1").AddComponent<DummyTrainGenerator>();
		g1.quantitys = new[] { 1, 2 };
		g1.points_in_main_line = 90;
		DummyTrainGenerator_v2 g2 = new GameObject("gen2").AddComponent<DummyTrainGenerator_v2>();
		GameObject train = new GameObject("dummy");
		train.AddComponent<DummyTrain>().is_electric = true;
		g2.trains = new[] { new DummyTrainGenerator_v2.TrainToGen { obj = train, quantity = 2 } };
		g2.points_in_main_line = 80;
		og.generate_objects_in_editor = g1.generate_objects_in_editor = g2.generate_objects_in_editor = true;
		Engine.Frames(1);

		Assert.False(og.generate_objects_in_editor);
		Assert.Equal(new Vector3(600, 0, 8), Engine.Find("objects/1x0/Fonar_1").transform.position);
		Assert.NotNull(Engine.Find("objects/1x0/semaphore_stolb"));
		Assert.Null(Engine.Find("tree_1"));
		Assert.Equal(new[] { 0f, 300f, 600f }, g1.transform.Cast<Transform>().Select(t => t.position.x));
		Assert.Equal(new[] { 0f, 400f }, g2.transform.Cast<Transform>().Select(t => t.position.x));

		og.delete_objects_in_editor = g1.delete_objects_in_editor = g2.delete_objects_in_editor = true;
		Engine.Frames(1);
		Assert.Equal(0, objects.transform.childCount + g1.transform.childCount + g2.transform.childCount);
		Assert.True(path && og && g1 && g2 && train);
		Assert.DoesNotContain(Engine.errors, e => e.Contains(".Update"));
	}

	[Fact]
	public void SecondGeneratorPlacesTheSameMarkersEachTime()
	{
		Path_(80);
		GameObject train = new GameObject("dummy");
		train.AddComponent<DummyTrain>().is_electric = true;
		DummyTrainGenerator_v2 g2 = new GameObject("gen2").AddComponent<DummyTrainGenerator_v2>();
		g2.trains = new[] { new DummyTrainGenerator_v2.TrainToGen { obj = train, quantity = 2 } };
		g2.points_in_main_line = 80;
		for (int i = 0; i < 2; i++)
		{
			g2.generate_objects_in_editor = true;
			Engine.Frames(1);
			Assert.Equal(2, g2.transform.childCount);
			g2.delete_objects_in_editor = true;
			Engine.Frames(1);
		}
	}
}
