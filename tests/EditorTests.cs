/*
 * Drives the level editor through Game.Start and scripted Game.Run commands, then checks the
 * editor's level objects and the XML files under Resources/Levels/Data and Resources/Prefabs. Most
 * tests get the editor from StartEditor, and SaveAs loads a named level into it, applies an
 * optional change, saves it as "saved" and reads that file back through LevelSerializer. A test
 * that writes a file restores or deletes it in a finally block, so the shared data files are left
 * as they were even when an assertion fails.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// The level editor start with its Load, Save and CreateNew, the prefab serializer, then the
/// rules of a save. A save is made under a name of the test's own, or the file is put back.
/// </summary>
public class EditorTests {
	/// <summary>
	/// Application.dataPath is the Assets folder beside the binaries in this build, so "level1"
	/// gives Assets/Resources/Levels/Data/level1.xml there.
	/// </summary>
	static string DataFile(string name) {
		return Application.dataPath + "/Resources/Levels/Data/" + name + ".xml";
	}

	static LevelEditor StartEditor() {
		Game.Start(Shapist.StartStatus.Editor);
		Game.Run("wait 1");
		// The cast throws InvalidCastException if Game.Current is not a LevelEditor after the one
		// second of script time.
		return (LevelEditor)Game.Current;
	}

	/// <summary>
	/// The editor level loaded from the named level's data and saved as "saved"; its data.
	/// </summary>
	static LevelData SaveAs(LevelEditor editor, string level, System.Action<LevelEditor> change = null) {
		editor.name = level;
		editor.Load();
		if (change != null) {
			change(editor);
		}
		// Switching the name before Save leaves the source level's file untouched and sends the
		// result to "saved", which is what the last line reads back.
		editor.name = "saved";
		editor.Save();
		return LevelSerializer.LoadData("saved");
	}

	[Fact]
	public void EditorStartMakesItsLevelActiveBuiltFromItsData() {
		var editor = StartEditor();
		Assert.Equal("level1", editor.name);
		Assert.Equal(Level.Status.Active, editor.status);
		Game.Near(new Vector3(1f, 0f, 1f), Host.Find("level1/tile").transform.localPosition);
	}

	[Fact]
	public void LoadRebuildsTheLevelFromItsDataFile() {
		var editor = StartEditor();
		// The drag moves the tile, and Load must throw that change away: afterwards there is again
		// a single tile, back at (1, 0, 1), and a door.
		Game.Run("drag level1/tile 2 0\nwait 0.5\nsend level1 Load");
		Assert.Single(editor.tiles);
		Game.Near(new Vector3(1f, 0f, 1f), editor.tiles[0].transform.localPosition);
		Assert.NotNull(editor.door);
	}

	[Fact]
	public void SaveRewritesTheDataFileThatAFreshStartBuilds() {
		// Save in this test overwrites level1's own data, so its text is kept here and written
		// back in finally.
		string original = File.ReadAllText(DataFile("level1"));
		try {
			StartEditor();
			Game.Run("drag level1/tile 2 0\nwait 0.5\nsend level1 Save");
			// The tile is in layers[1]; the drag of 2 along x moves it from (1, 0, 1) to (3, 0,
			// 1), and the saved world position must show that.
			TileData tile = LevelSerializer.LoadData("level1").layers[1].tiles[0];
			Game.Near(new Vector3(3f, 0f, 1f), tile.transform.position);
			Assert.Equal("tile", tile.poolName);
			Assert.Equal("0.9,0.6,0.2,1", tile.color);

			// A fresh Fast start rebuilds level1 from the rewritten file, so the tile must already
			// sit at (3, 0, 1) with no drag.
			Game.Start(Shapist.StartStatus.Fast);
			Game.Run("wait 1.5");
			Game.Near(new Vector3(3f, 0f, 1f), Host.Find("level1/tile").transform.localPosition);
		} finally {
			File.WriteAllText(DataFile("level1"), original);
		}
	}

	[Fact]
	public void CreateNewSetsUpAnEmptyLevelWithADoor() {
		var editor = StartEditor();
		// CreateNew takes the new name as its argument, and the level it sets up exists only in
		// memory, so fresh.xml must not exist until a save.
		Game.Run("send level1 CreateNew fresh");
		Assert.Equal("fresh", editor.name);
		Assert.NotNull(editor.door);
		Assert.Empty(editor.tiles);
		// The empty level gets as many layers as the "default" data file has.
		Assert.Equal(LevelSerializer.LoadData("default").layers.Count, editor.layers.Count);
		Assert.False(File.Exists(DataFile("fresh")));
	}

	[Fact]
	public void PrefabDataSavedUnderAnIdLoadsBackByIt() {
		LevelData data = LevelSerializer.LoadData("level5");
		// The id chooses the prefab file, Resources/Prefabs/90.xml, which LoadData(90) reads and
		// finally deletes.
		data.id = 90;
		PrefabSerializer.SaveData(data);
		try {
			LevelData loaded = PrefabSerializer.LoadData(90);
			Assert.Equal("level5", loaded.name);
			Assert.Equal(data.door.transform.positionString, loaded.door.transform.positionString);
			Assert.Equal(data.layers.Count, loaded.layers.Count);
			// Find returns null when there is no magnet_plus tile, and the next line would then
			// throw NullReferenceException rather than fail an assertion.
			TileData tile = loaded.layers[1].tiles.Find(t => t.poolName == "magnet_plus");
			Assert.Equal("magnetic_introduction", tile.options[0].name);
		} finally {
			File.Delete(Application.dataPath + "/Resources/Prefabs/90.xml");
		}
	}

	[Fact]
	public void SavedSpringTriangleAndMagnetKeepTheirOptions() {
		var editor = StartEditor();
		try {
			// Each SaveAs overwrites "saved", so each result is checked before the next level is
			// saved.
			TileData spring = SaveAs(editor, "level3").layers[1].tiles.Find(t => t.poolName == "spring");
			Assert.Equal("spring_compression", spring.options[0].name);
			// The change turns on startWithIntroduction for the first tile that has a triangle; if
			// level4 had none, Find would give null and this line would throw.
			TileData triangle = SaveAs(editor, "level4", e => e.tiles.Find(t => t.triangle != null).triangle.startWithIntroduction = true).layers[1].tiles.Find(t => t.poolName == "triangle");
			Assert.Equal("triangle_introduction", triangle.options[0].name);
			var magnets = SaveAs(editor, "level5").layers[1].tiles.FindAll(t => t.poolName == "magnet_plus");
			Assert.Equal("magnetic_introduction", magnets[0].options[0].name);
			// Of all the magnet_plus tiles, exactly one may carry options.
			Assert.Single(magnets.FindAll(t => t.options != null && t.options.Count > 0));
		} finally {
			File.Delete(DataFile("saved"));
		}
	}

	[Fact]
	public void SavedGatewayBlockKeepsItsSuckingDirectionAndALayerOfThemAloneIsBuilt() {
		var editor = StartEditor();
		try {
			SaveAs(editor, "level6", e => e.GetComponentInChildren<GatewayBlock>().suckingDirection = World.Direction.Back);
			// SaveAs left the editor's name as "saved", so this Load rebuilds the editor from the
			// file just written, not from level6.
			editor.Load();
			Assert.Equal(World.Direction.Back, editor.GetComponentInChildren<GatewayBlock>().suckingDirection);

			// Layer 0 keeps only its gateway blocks before this second save.
			SaveAs(editor, "level6", e => e.layers[0].blocks.RemoveAll(b => !(b is GatewayBlock)));
			// The new object's name, "saved", matches the file just written; two layers are
			// expected, so the layer holding only gateway blocks must still be built.
			var level = new GameObject("saved").AddComponent<Level>();
			level.CreateEmptyStructure();
			Assert.Equal(2, level.layers.Count);
		} finally {
			File.Delete(DataFile("saved"));
		}
	}

	[Fact]
	public void EditorLevelWithNoLayersSavesNothing() {
		var editor = StartEditor();
		// After Clear the level has no layers, and Save must then write no file at all.
		editor.Clear();
		editor.name = "saved";
		editor.Save();
		Assert.False(File.Exists(DataFile("saved")));
	}
}
