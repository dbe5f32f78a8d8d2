/*
 * Drives the game through the free trial to the paywall and checks buying and restoring. The
 * helpers chain: FinishTheTrial plays each free level by dragging its tile and tapping its door,
 * ToThePaywall waits for the menu to open, and AnswerPaid makes the store answer paid only while
 * its commands run. FirstPaid and SecondPaid are read from the level manager each time, so they
 * follow whichever game the last start built. The color helpers read renderer materials to tell
 * the free display from the not-free one.
 */
using System.Linq;
using Soomla.Store;
using UnityEngine;
using Xunit;

/// <summary>
/// The paywall after the trial's last level, buying and restoring from the level's buy button and
/// the menu's text buttons (the store answers not paid; only a test's own call makes it answer
/// paid), and the rules they rest on.
/// </summary>
public class PurchaseTests {
	static Level FirstPaid {
		get { return Shapist.levelManager.firstNotFreeLevel; }
	}

	/// <summary>
	/// This is the level after the first paid one; adding one to IndexOf assumes the list has a
	/// level beyond it.
	/// </summary>
	static Level SecondPaid {
		get { return Shapist.levelManager.levels[Shapist.levelManager.levels.IndexOf(FirstPaid) + 1]; }
	}

	/// <summary>
	/// This is the path for tap commands, because the buy button is a child of the first paid
	/// level.
	/// </summary>
	static string BuyButton {
		get { return FirstPaid.name + "/buy_button"; }
	}

	/// <summary>
	/// Plays every free level as a player does (its tile dragged off the door, the door tapped), the
	/// trial's last one included.
	/// </summary>
	static void FinishTheTrial() {
		Game.Start(Shapist.StartStatus.Fast);
		Game.Run("wait 1.5");
		// Game.Current is read again on each pass because tapping the door and waiting moves play
		// to the next level. The loop ends only on the trial's last level.
		for (Level level = Game.Current; ; level = Game.Current) {
			// The drag frees the door, the wait lets it unlock, and the tap leaves the level.
			Game.Run("drag " + level.name + "/tile 3 0\nwait 1.5\ntap " + level.name + "/" + level.door.name);
			if (level == Shapist.levelManager.lastLevelForTrial) {
				return;
			}
			// Gives the next level time to arrive and become active before its tile is dragged.
			Game.Run("wait 6");
		}
	}

	/// <summary>
	/// The trial finished and its unlocking animation over: the menu is open over the first paid level.
	/// </summary>
	static void ToThePaywall() {
		FinishTheTrial();
		// Twenty-two seconds matches the 1 plus 21 that the first test shows the menu needs to go
		// from Openning to Open.
		Game.Run("wait 22");
		Assert.Equal(Menu.Status.Open, Shapist.menu.status);
	}

	static void AnswerPaid(string commands) {
		// The store's answer is global, so the finally block sets it back to not paid even if a
		// command throws, and later tests keep the default.
		SoomlaStore.AnswerPaidForTests(true);
		try {
			Game.Run(commands);
		} finally {
			SoomlaStore.AnswerPaidForTests(false);
		}
	}

	static Color BlockColor(Level level) {
		// First throws if the level has no child named locked_level; the color comes from the
		// first renderer under it.
		return level.GetComponentsInChildren<Transform>().First(t => t.name == "locked_level").GetComponentInChildren<Renderer>().material.color;
	}

	static Color AvatarColor(Chapter chapter) {
		return chapter.avatar.GetComponentInChildren<Renderer>().material.color;
	}

	[Fact]
	public void FinishingTheTrialUnlocksTheMenuOverALockedPaidLevel() {
		FinishTheTrial();
		Game.Run("wait 1");
		// After the last door, the camera climbs far above the levels, the clouds show and the
		// menu starts opening.
		Assert.True(Shapist.cameraController.transform.position.y > 200f);
		Assert.Contains(DebrisManager.Instance.clouds, c => c.gameObject.activeInHierarchy);
		Assert.Equal(Menu.Status.Openning, Shapist.menu.status);
		Game.Run("wait 21");
		Assert.Equal(Menu.Status.Open, Shapist.menu.status);
		Assert.Equal(Level.Status.Locked, FirstPaid.status);
		Assert.True(FirstPaid.buyButton.gameObject.activeInHierarchy);
		var levels = Shapist.levelManager.levels;
		// Every level from the first paid one onward is locked, not only that level.
		Assert.All(levels.Skip(levels.IndexOf(FirstPaid)), l => Assert.Equal(Level.Status.Locked, l.status));
		Assert.Equal(Shapist.levelManager.levelMaterialNotFree.color, BlockColor(SecondPaid));
		Assert.True(FirstPaid.chapter.avatar.isDim);
		Assert.False(Shapist.progression.fullGameIsBought);

		// The next start, fast as well, resumes on the trial's last level, not the paid one.
		Assert.Equal(FirstPaid.name, Shapist.progression.currentLevelName);
		Game.Start(Shapist.StartStatus.Fast, System.Environment.GetEnvironmentVariable("PLAYERPREFS_PATH"));
		Game.Run("wait 1.5");
		Assert.Same(Shapist.levelManager.lastLevelForTrial, Game.Current);
	}

	[Fact]
	public void TheLevelsBuyButtonWaitsForTheStoreAndComesBackNotPaid() {
		ToThePaywall();
		// Within 0.3 seconds the store is still being asked, so the menu shows as opening and the
		// signal wave icon is visible.
		Game.Run("tap " + BuyButton + "\nwait 0.3");
		Assert.Equal(Menu.Status.Openning, Shapist.menu.status);
		Assert.Contains(Object.FindObjectsOfType<MoveIcon>(), i => i.name == "icon_signalwave" && i.gameObject.activeInHierarchy);
		// By 0.6 seconds the not-paid answer has come back and everything is as it was before the
		// tap.
		Game.Run("wait 0.3");
		Assert.Equal(Menu.Status.Open, Shapist.menu.status);
		Assert.Equal(Level.Status.Locked, FirstPaid.status);
		Assert.False(Shapist.progression.fullGameIsBought);
		// A second tap asks again, so a not-paid answer leaves the button usable.
		Game.Run("tap " + BuyButton);
		Assert.Equal(Menu.Status.Openning, Shapist.menu.status);
	}

	[Fact]
	public void TheMenusBuyAndRestoreButtonsEachWaitForTheirOwnAnswer() {
		Game.Start(Shapist.StartStatus.Fast);
		// Escape on the active level opens the menu, which holds both text buttons.
		Game.Run("wait 1.5\nkey Escape\nwait 1");
		MenuTextButton buy = Host.Find("buy_text_button", true).GetComponent<BuyTextButton>();
		MenuTextButton restore = Host.Find("restore_text_button", true).GetComponent<RestoreTextButton>();
		// Each button takes a turn asking while the other is tapped straight after it. That second
		// tap is ignored until the first answer comes back.
		foreach (var (asking, other) in new[] { (buy, restore), (restore, buy) }) {
			Game.Run("tap " + asking.name + "\ntap " + other.name);
			Assert.Equal(Menu.Status.Openning, Shapist.menu.status);
			Assert.True(asking.isActive);
			Assert.False(other.isActive);
			// The not-paid answer arrives within 0.6 seconds, after which the asking button is
			// inactive again for the next round.
			Game.Run("wait 0.6");
			Assert.Equal(Menu.Status.Open, Shapist.menu.status);
			Assert.False(asking.isActive);
		}
		Assert.False(Shapist.progression.fullGameIsBought);
	}

	[Fact]
	public void APaidAnswerUnlocksThePaidLevels() {
		ToThePaywall();
		// The tap is made while the store answers paid, and the three seconds cover the unlocking.
		AnswerPaid("tap " + BuyButton + "\nwait 3");
		Assert.True(Shapist.progression.fullGameIsBought);
		Assert.False(FirstPaid.buyButton.gameObject.activeInHierarchy);
		// The first paid level turns from Locked to Inactive and becomes selectable, and blocks
		// and chapter avatars switch to the free material's color.
		Assert.Equal(Level.Status.Inactive, FirstPaid.status);
		Assert.True(FirstPaid.selectArea.enabled);
		Assert.Equal(Shapist.levelManager.levelMaterialFree.color, BlockColor(SecondPaid));
		Assert.Equal(Shapist.levelManager.levelMaterialFree.color, AvatarColor(FirstPaid.chapter));
		Assert.Equal(Menu.Status.Open, Shapist.menu.status);
	}

	[Fact]
	public void TapsWhileAPurchaseRunsOfflineOrOnceBoughtAreIgnored() {
		ToThePaywall();
		GameObject textButton = Host.Find("buy_text_button", true);
		// The text button asks first, so the tap on the level's buy button is ignored and
		// activeButton stays the text button.
		Game.Run("tap buy_text_button\ntap " + BuyButton);
		Assert.Equal(textButton, Shapist.purchase.activeButton);
		Game.Run("wait 0.6");

		// Offline, the next three taps start no request: the buy button shows its no-connection
		// sign and no button becomes active. The finally block restores reachability so the rest
		// of the test and later tests run online.
		Application.internetReachability = NetworkReachability.NotReachable;
		try {
			Game.Run("wait 2.1\ntap " + BuyButton + "\ntap buy_text_button\ntap restore_text_button");
			Assert.True(FirstPaid.buyButton.noConnection.activeSelf);
			Assert.Equal(Menu.Status.Open, Shapist.menu.status);
			Assert.Null(Shapist.purchase.activeButton);
		} finally {
			Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		}

		// The first tap buys the game; the tap made after the purchase is ignored, leaving the
		// menu open with no active button.
		AnswerPaid("wait 2.1\ntap " + BuyButton + "\nwait 1.5\ntap " + BuyButton);
		Assert.True(Shapist.progression.fullGameIsBought);
		Assert.Equal(Menu.Status.Open, Shapist.menu.status);
		Assert.Null(Shapist.purchase.activeButton);
	}

	[Fact]
	public void APreBoughtGameIsBoughtAtTheNextStartAndShowsItsChaptersInTheFreeColor() {
		// A fresh prefs store makes the first start show an unbought game, with the paid chapter
		// in the not-free color.
		string prefs = Game.NewPrefs();
		Game.Start(Shapist.StartStatus.Fast, prefs);
		Game.Run("wait 1.5\nkey Escape\nwait 1");
		Assert.Equal(Shapist.levelManager.levelMaterialNotFree.color, AvatarColor(FirstPaid.chapter));
		// What a paid answer writes before its unlocking runs.
		Shapist.progression.fullGameIsPreBought = true;

		// The same prefs carry the flag into the next start, which reports the game bought before
		// any wait. The avatar stays dim but takes the free color.
		Game.Start(Shapist.StartStatus.Fast, prefs);
		Assert.True(Shapist.progression.fullGameIsBought);
		Game.Run("wait 1.5\nkey Escape\nwait 1");
		Assert.True(FirstPaid.chapter.avatar.isDim);
		Assert.Equal(Shapist.levelManager.levelMaterialFree.color, AvatarColor(FirstPaid.chapter));
	}

	[Fact]
	public void LockedPaidLevelsAreShownInTheFreeColorOnceBought() {
		ToThePaywall();
		// Restores with a paid answer, then enters the first paid level and returns to the menu.
		AnswerPaid("tap restore_text_button\nwait 3\ntap " + FirstPaid.name + "\nwait 2\nkey Escape\nwait 1");
		// Bought but not yet reached, the second paid level stays Locked while its block shows the
		// free color.
		Assert.Equal(Level.Status.Locked, SecondPaid.status);
		Assert.Equal(Shapist.levelManager.levelMaterialFree.color, BlockColor(SecondPaid));
	}
}
