/*
 * Drives the game through scripted commands (waits, drags, taps, keys) passed to Game.Run after
 * Game.Start, then checks the statuses of the menu, levels, door and camera and the saved
 * progression. All state is reached through the static Shapist members, so each test begins with
 * its own Game.Start. The treat test shares one prefs object from Game.NewPrefs across two starts,
 * so the purchase and the chosen current level carry over into the second start. Network
 * reachability and the store's paid answer are changed only around single commands and put back in
 * finally blocks, so a failing command does not leave them changed for later tests.
 */
using System;
using System.Collections.Generic;
using Soomla.Store;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

/// <summary>
/// The menu overview, choosing a level, reset, the door's unlock cue and the treat level, each
/// driven by the start's own commands; then the rules they rest on.
/// </summary>
public class MenuTests {
	/// <summary>
	/// Reads Shapist.levelManager on every use, so after a second Game.Start it returns the new
	/// manager's levels.
	/// </summary>
	static List<Level> Levels {
		get { return Shapist.levelManager.levels; }
	}

	/// <summary>
	/// The level is the current one, Active, with the camera at its point.
	/// </summary>
	static void AssertPlaying(Level level) {
		// Assert.Same compares references, so a different level with equal fields fails.
		Assert.Same(level, Game.Current);
		Assert.Equal(Level.Status.Active, level.status);
		Assert.Equal(level.cameraCenterPosition, Shapist.cameraController.transform.position);
	}

	[Fact]
	public void MenuButtonSavesAndOpensTheOverviewOfTheLevelsInView() {
		Game.Start(Shapist.StartStatus.Fast);
		Game.Run("wait 1.5\ndrag level1/tile 1 0\nwait 0.5");
		Level level = Game.Current;
		Menu menu = Shapist.menu;
		Assert.True(menu.menuButton.isSet && menu.resetButton.isSet);
		// While a level is played the physics step is 1/150 s; the overview sets it to 0.02 s, as
		// checked after the tap.
		Assert.Equal(1f / 150f, Time.fixedDeltaTime);
		// With no network, the opened menu also sets the no-signal button, as checked below.
		Application.internetReachability = NetworkReachability.NotReachable;
		try {
			Game.Run("tap menu_button\nwait 3");
		} finally {
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		}
		Assert.Equal(Menu.Status.Open, menu.status);
		// Opening the menu saves the level's progress, and the dragged tile's x shows up in it.
		Assert.Contains("\"x\": 2", Shapist.progression.currentLevelProgress);
		// The camera hangs heightAboveLevels straight above the played level's center.
		Assert.Equal(level.centerPosition + Vector3.up * menu.heightAboveLevels, Shapist.cameraController.transform.position);
		Assert.True(World.Instance.cameraPerspectiveOn);
		Assert.Equal(0.02f, Time.fixedDeltaTime);
		// The played level is built where the chapter holds it, the next one is shown locked.
		Assert.Equal(Level.Status.Inactive, level.status);
		Assert.Equal(Level.Status.Locked, Levels[1].status);
		Assert.False(Shapist.levelManager.chapters[0].avatar.isDim);
		Assert.True(Shapist.levelManager.chapters[1].avatar.isDim);
		Assert.False(menu.menuButton.isSet || menu.resetButton.isSet);
		Assert.True(menu.buyTextButton.isSet && menu.restoreTextButton.isSet && menu.noSignalButton.isSet);
		Assert.NotEqual(new Vector3(999f, 999f, 999f), menu.buyTextButton.transform.position);
		// Tapped again with the menu open, so with no level current, it opens the overview again.
		Game.Run("tap menu_button\nwait 3");
		Assert.Equal(Menu.Status.Open, menu.status);
	}

	[Fact]
	public void TappingAPlayedLevelInTheOverviewFliesDownAndPlaysIt() {
		Game.Start(Shapist.StartStatus.Fast);
		// Dragging the tile 3 steps unlocks the door, and tapping the door leaves a single debris
		// cloud.
		Game.Run("wait 1.5\ndrag level1/tile 3 0\nwait 1.5\ntap level1/door\nwait 1");
		Assert.Single(Object.FindObjectsOfType<DebrisCloud>());
		// Escape opens the overview, and the cloud is gone by then.
		Game.Run("wait 5\nkey Escape\nwait 1");
		Assert.Empty(Object.FindObjectsOfType<DebrisCloud>());
		Game.Run("tap level1\nwait 1");
		Assert.Equal(Menu.Status.Closed, Shapist.menu.status);
		Assert.Equal("level1", Game.Current.name);
		// Just after the tap the level is still Locked while the camera flies down; 0.2 s later it
		// is playing.
		Assert.Equal(Level.Status.Locked, Game.Current.status);
		Game.Run("wait 0.2");
		AssertPlaying(Levels[0]);
		Assert.Equal(Vector3.zero, Game.Current.centerPosition);
		// Level 2 is unlocked in progression but is not built while level 1 is played.
		Assert.Equal(Level.Status.Unconstructed, Levels[1].status);
		Assert.Equal("level2", Shapist.progression.latestUnlockedLevelName);
	}

	[Fact]
	public void ResetTurnsTheCameraAroundAndPutsTheLevelBackToItsStart() {
		Game.Start(Shapist.StartStatus.Fast);
		Game.Run("wait 1.5\ndrag level1/tile 3 0\nwait 1.5");
		Assert.Equal(Door.Status.Unlocked, Game.Current.door.status);
		// At 0.4 s into the reset the level is Locked and the camera is turned. By 1.1 s the tile,
		// the door and the camera are all back at their start.
		Game.Run("tap reset_button\nwait 0.4");
		Assert.Equal(Level.Status.Locked, Game.Current.status);
		Assert.False(Shapist.cameraController.transform.rotation == Quaternion.identity);
		Game.Run("wait 0.7");
		Assert.Equal(new Vector3(1f, 0f, 1f), Game.Current.tiles[0].transform.localPosition);
		Assert.Equal(Door.Status.Locked, Game.Current.door.status);
		AssertPlaying(Levels[0]);
		Assert.True(Shapist.cameraController.transform.rotation == Quaternion.identity);
	}

	[Fact]
	public void UnlockedDoorShowsTheCursorOnceUntilItIsReset() {
		Game.Start(Shapist.StartStatus.Fast);
		Game.Run("wait 1.5\ndrag level1/tile 3 0\nwait 1.2");
		Door door = Game.Current.door;
		Assert.Equal(Door.Status.Unlocked, door.status);
		Icon cursor = Host.Find("door/icon_cursor").GetComponent<Icon>();
		// Unity's == on Vector3 allows a tiny tolerance, so small float drift in the cursor's
		// position still passes.
		Assert.True(door.centerPosition + Vector3.up * 1.1f == cursor.transform.position);
		Game.Run("wait 1.5");
		Assert.Empty(Object.FindObjectsOfType<Icon>());
		// Undoing the drag and redoing it unlocks the door again, but no cursor appears the second
		// time.
		Game.Run("drag level1/tile -3 0\nwait 0.5\ndrag level1/tile 3 0\nwait 1.2");
		Assert.Equal(Door.Status.Unlocked, door.status);
		Assert.Empty(Object.FindObjectsOfType<Icon>());
	}

	/// <summary>
	/// The treat level is past the trial: the full game is bought first, through the menu's buy
	/// button and a market told to answer paid.
	/// </summary>
	[Fact]
	public void TreatLevelAfterTheLastLevelLeadsDownToTheFirst() {
		string prefs = Game.NewPrefs();
		Game.Start(Shapist.StartStatus.Fast, prefs);
		SoomlaStore.AnswerPaidForTests(true);
		try {
			Game.Run("wait 1.5\ntap menu_button\nwait 2.5\ntap buy_text_button\nwait 1");
		} finally {
			SoomlaStore.AnswerPaidForTests(false);
		}
		Assert.True(Shapist.progression.fullGameIsBought);
		// The second-last level is made current, so its door leads on to the treat level.
		Shapist.progression.currentLevelName = Levels[Levels.Count - 2].name;

		Game.Start(Shapist.StartStatus.Fast, prefs);
		Game.Run("wait 1.5");
		// The door is forced open instead of solving the level.
		Game.Current.door.Locked = false;
		Game.Run("tap " + Game.Current.name + "/door\nwait 6");
		var treat = Assert.IsType<TreatLevel>(Levels[Levels.Count - 1]);
		AssertPlaying(treat);
		Assert.True(treat.treat.transform.rotation == Quaternion.Euler(treat.treat.GetComponent<TreatCake>().finalRotation));
		Assert.True(Shapist.menu.menuButton.isSet);
		Assert.False(Shapist.menu.resetButton.isSet);
		Game.Run("wait 3");
		Assert.Equal(Level.Status.Inactive, Levels[0].status);
		// After 3 s the first level is built 250 units below the treat level's camera point.
		Assert.Equal(treat.cameraCenterPosition + Vector3.down * 250f, Levels[0].centerPosition);

		Game.Run("tap treat\nwait 5.5");
		AssertPlaying(Levels[0]);
	}

	[Fact]
	public void ArrivalMakesTheCurrentLevelActiveOnlyWhileTheCameraIsBusy() {
		Game.Start(Shapist.StartStatus.Fast);
		Game.Run("wait 1.5");
		Level level = Game.Current;
		CameraController camera = Shapist.cameraController;
		// The level is forced Inactive, so the waits below show whether arrival turns it Active. A
		// Free camera does not, and a Busy camera one unit off the point does not either.
		level.status = Level.Status.Inactive;
		camera.status = CameraController.Status.Free;
		Game.Run("wait 0.1");
		Assert.Equal(Level.Status.Inactive, level.status);
		camera.status = CameraController.Status.Busy;
		camera.transform.position += Vector3.up;
		Game.Run("wait 0.1");
		Assert.Equal(Level.Status.Inactive, level.status);
		camera.transform.position = level.cameraCenterPosition;
		Game.Run("wait 0.1");
		Assert.Equal(Level.Status.Active, level.status);
	}

	/// <summary>
	/// The camera is moved over each level in turn, as the menu's flights do.
	/// </summary>
	[Fact]
	public void LevelInViewIsBuiltWhenPlayedAndFreeOrBoughtAndShownLockedOtherwise() {
		Game.Start(Shapist.StartStatus.Fast);
		Game.Run("wait 1.5\nkey Escape\nwait 1");
		LevelManager manager = Shapist.levelManager;
		Level paid = manager.firstNotFreeLevel;
		// Out of view first, so each level is taken down and then built or locked anew.
		Func<Level, Level.Status> StatusInView = level => {
			Shapist.cameraController.transform.position = Vector3.right * 1000f;
			Game.Run("wait 0.1");
			Shapist.cameraController.transform.position = level.centerPosition + Vector3.up * 45f;
			Game.Run("wait 0.1");
			return level.status;
		};
		Assert.Equal(Level.Status.Inactive, StatusInView(Levels[0]));
		// The last trial level has not been played yet, so it is only shown locked.
		Assert.Equal(Level.Status.Locked, StatusInView(manager.lastLevelForTrial));
		// Locked levels take no taps.
		Game.Run("tap " + manager.lastLevelForTrial.name);
		Assert.Equal(Menu.Status.Open, Shapist.menu.status);
		Assert.Equal(Level.Status.Locked, StatusInView(paid));
		Assert.True(paid.buyButton.gameObject.activeInHierarchy);
		// Viewing other levels took the first level down again.
		Assert.Equal(Level.Status.Unconstructed, Levels[0].status);

		// Played but past the trial: still locked until bought.
		Shapist.progression.currentLevelName = paid.name;
		Assert.Equal(Level.Status.Inactive, StatusInView(manager.lastLevelForTrial));
		Assert.Equal(Level.Status.Locked, StatusInView(paid));
		SoomlaStore.AnswerPaidForTests(true);
		try {
			StatusInView(Levels[0]);
			// The store answers paid only for this buy; the finally block turns that off again.
			Game.Run("tap buy_text_button\nwait 1");
		} finally {
			SoomlaStore.AnswerPaidForTests(false);
		}
		Assert.True(Shapist.progression.fullGameIsBought);
		Assert.Equal(Level.Status.Inactive, StatusInView(paid));
	}
}
