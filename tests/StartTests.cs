/*
 * Starts the game in each start mode and checks the camera, fog, level status and saved progress
 * over simulated time. Game.Run steps the game through wait, drag, tap, key and send commands.
 * When two starts share a prefs path from Game.NewPrefs, the second start reads what the first one
 * saved. The webplayer tests capture console output to see the call made to the hosting page on
 * close.
 */
using System;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

/// <summary>
/// The four starts, the hosting page's calls, playing a level, progress and Escape, each driven
/// by the start's own commands.
/// </summary>
public class StartTests {
	[Fact]
	public void DefaultStartFliesDownToTheFirstLevel() {
		Game.Start(Shapist.StartStatus.Default);
		Game.Run("wait 5");
		// Five seconds in, the default start is still flying down: fog is on, the level is
		// inactive and the camera is more than 10 above its resting place.
		Assert.True(RenderSettings.fog);
		Assert.Equal(Level.Status.Inactive, Game.Current.status);
		Assert.True(Shapist.cameraController.transform.position.y > Game.Current.cameraCenterPosition.y + 10f);
		// Seven more seconds bring the camera to the level's center, thin the fog below 0.01 and
		// remove the logo.
		Game.Run("wait 7");
		Assert.Equal("level1", Game.Current.name);
		Assert.Equal(Level.Status.Active, Game.Current.status);
		Assert.Equal(Game.Current.cameraCenterPosition, Shapist.cameraController.transform.position);
		Assert.True(RenderSettings.fogDensity < 0.01f);
		Assert.Null(Object.FindObjectOfType(typeof(Logo)));
	}

	[Fact]
	public void FastStartResumesTheLastStartedLevel() {
		string prefs = Game.NewPrefs();
		Game.Start(Shapist.StartStatus.Fast, prefs);
		// This is written between two starts on the same prefs, so the second start reads it and
		// resumes level2 instead of level1.
		PlayerPrefs.SetString("currentLevel", "level2");
		Game.Start(Shapist.StartStatus.Fast, prefs);
		Game.Run("wait 1.1");
		Assert.Equal("level2", Game.Current.name);
		Assert.Equal(Level.Status.Active, Game.Current.status);
		Assert.Equal(Game.Current.cameraCenterPosition, Shapist.cameraController.transform.position);
	}

	[Fact]
	public void WebPageStartsAndClosesTheGame() {
		Game.Start(Shapist.StartStatus.Webplayer);
		// The webplayer start is still Starting at 0.4 seconds and Running by 0.6.
		Game.Run("wait 0.4");
		Assert.Equal(Shapist.Status.Starting, Shapist.status);
		Game.Run("wait 0.2");
		Assert.Equal(Shapist.Status.Running, Shapist.status);
		Game.Run("wait 5");
		Assert.Equal(Level.Status.Active, Game.Current.status);

		var output = new StringWriter();
		TextWriter console = Console.Out;
		// Console output is redirected to catch the external call to the page, and the finally
		// block puts the old writer back so later output is not lost.
		Console.SetOut(output);
		try {
			Vector3 camera = Shapist.cameraController.transform.position;
			// After two close calls sent back to back, the game is Closing with the level locked.
			// After 1.1 seconds it is Closed, the camera has moved over 20 along positive x, and
			// onGameClosed has been called.
			Game.Run("send Shapist CloseGameFromWebplayer left, 1\nsend Shapist CloseGameFromWebplayer back, 9");
			Assert.Equal(Shapist.Status.Closing, Shapist.status);
			Assert.Equal(Level.Status.Locked, Game.Current.status);
			Game.Run("wait 1.1");
			Assert.Equal(Shapist.Status.Closed, Shapist.status);
			Assert.True(Shapist.cameraController.transform.position.x > camera.x + 20f);
			Assert.Contains("ExternalCall: onGameClosed()", output.ToString());
		} finally {
			Console.SetOut(console);
		}
	}

	[Fact]
	public void CloseWithNoArgumentUsesTheDefaultParameters() {
		Game.Start(Shapist.StartStatus.Webplayer);
		Game.Run("wait 6");
		Vector3 camera = Shapist.cameraController.transform.position;
		// With no arguments the game is still Closing after one second and Closed by 1.7 seconds,
		// and the camera moves over 20 along positive z.
		Game.Run("send Shapist CloseGameFromWebplayer\nwait 1");
		Assert.Equal(Shapist.Status.Closing, Shapist.status);
		Game.Run("wait 0.7");
		Assert.Equal(Shapist.Status.Closed, Shapist.status);
		Assert.True(Shapist.cameraController.transform.position.z > camera.z + 20f);
	}

	[Fact]
	public void FreeingTheDoorAndTappingItLeadsToTheNextLevel() {
		Game.Start(Shapist.StartStatus.Fast);
		// Half a second after the drag the door is still locked, because unlocking takes longer;
		// one second later it is Unlocked.
		Game.Run("wait 1.5\ndrag level1/tile 3 0\nwait 0.5");
		Assert.Equal(Door.Status.Locked, Game.Current.door.status);
		Game.Run("wait 1");
		Assert.Equal(Door.Status.Unlocked, Game.Current.door.status);
		// Tapping the door moves play to level2, which starts Inactive and is Active five seconds
		// later. Progress then names it both the current and the latest unlocked level.
		Game.Run("tap level1/door\nwait 1");
		Assert.Equal("level2", Game.Current.name);
		Assert.Equal(Level.Status.Inactive, Game.Current.status);
		Game.Run("wait 5");
		Assert.Equal(Level.Status.Active, Game.Current.status);
		Assert.Equal(Game.Current.cameraCenterPosition, Shapist.cameraController.transform.position);
		Assert.Equal("level2", Shapist.progression.currentLevelName);
		Assert.Equal("level2", Shapist.progression.latestUnlockedLevelName);
	}

	[Fact]
	public void TileDraggedBackBeforeTheUnlockTimeKeepsTheDoorLocked() {
		Game.Start(Shapist.StartStatus.Fast);
		// The tile is dragged two cells out here, and then back before the door unlocks.
		Game.Run("wait 1.5\ndrag level1/tile 2 0\nwait 0.1");
		// The saturation fades of the drags recolour one material of the tile's own.
		Renderer body = Game.Current.tiles[0].meshTransform.renderer;
		// The material is taken after the first drag, so the check below proves the fades reuse it
		// rather than assigning a new one.
		Material material = body.sharedMaterial;
		Game.Run("wait 0.5\ndrag level1/tile -2 0\nwait 2");
		Assert.Same(material, body.sharedMaterial);
		// The tile sits back on the door's B triggers, so the door stays Locked.
		Assert.True(Game.Current.door.triggersB.Exists(t => t.colliders.Count > 0));
		Assert.Equal(Door.Status.Locked, Game.Current.door.status);
	}

	[Fact]
	public void ANewRunResumesTheLevelWithItsTilesWhereTheyWereLeft() {
		string prefs = Game.NewPrefs();
		Game.Start(Shapist.StartStatus.Fast, prefs);
		Game.Run("wait 1.5\ndrag level1/tile 1 0\nwait 5");
		Vector3 left = Game.Current.tiles[0].transform.localPosition;
		// The tile starts at (1, 0, 1), so this check proves the drag moved it.
		Assert.NotEqual(new Vector3(1f, 0f, 1f), left);

		// A second start on the same prefs puts the tile where the first run left it.
		Game.Start(Shapist.StartStatus.Fast, prefs);
		Game.Run("wait 1.5");
		Assert.Equal("level1", Game.Current.name);
		Assert.Equal(left, Game.Current.tiles[0].transform.localPosition);
	}

	[Fact]
	public void EscapeOpensTheMenuFromAnActiveLevelAndOtherwiseQuits() {
		Game.Start(Shapist.StartStatus.Fast);
		// Escape on an active level opens the menu without quitting. A second Escape, with the
		// menu no longer closed, requests a quit.
		Game.Run("wait 1.5\nkey Escape");
		Assert.NotEqual(Menu.Status.Closed, Shapist.menu.status);
		Assert.False(EngineLoop.quitRequested);
		Game.Run("key Escape");
		Assert.True(EngineLoop.quitRequested);
	}
}
