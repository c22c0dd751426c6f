/*
 * Tests the store and offers by loading the menu scene with a chosen coin balance and tapping its
 * buttons. Taps are simulated mouse clicks at each button's touch frame, and the results are
 * checked in PlayerPrefs and StoreInfo. Private fields and methods of the store screens are
 * reached by reflection through F or GetMethod. Open must run before the tab, entry and button
 * helpers, since they read from the store it sets. Offer tests build an offer with chained
 * setters, show it with Display and tap its price button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Parse;
using UnityEngine;
using Xunit;

// The store as the menu scene builds it, driven by taps on its buttons; offers through Offer.Display.
public class StoreTests : GameTest {
	/// <summary>
	/// Set by Open; tests that only call Menu leave it unset.
	/// </summary>
	IngameStoreScreen store;

	/// <summary>
	/// Looks up a public or private instance field by name. A wrong name makes GetField return
	/// null, and GetValue then throws.
	/// </summary>
	static object F (object obj, string name) {
		return obj.GetType ().GetField (name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue (obj);
	}

	/// Taps a button, at its centre or as far down as given (a card's own buttons cover most of it).
	static void Tap (object button, float down = 0.5f) {
		Rect r = ((UITouchableSprite)button).touchFrame;
		// touchFrame counts y from the top of the screen while the mouse counts from the bottom,
		// hence the flip. Example: y 100, height 50, screen 600, down 0.5 gives mouse y 600 − 100
		// − 25 = 475.
		Engine.SetMousePosition (new Vector3 (r.x + r.width / 2, Screen.height - r.y - r.height * down));
		Engine.SetMouseButton (0, true);
		// The button is held for one frame, then released. Half a second follows for the screen to
		// react.
		Engine.Frame ();
		Engine.SetMouseButton (0, false);
		Engine.Run (0.5f);
	}

	/// The visible button showing the image, among a screen's toolkits.
	static UITouchableSprite Find (Component screen, string image) {
		// Gathers the touchables of every toolkit under the screen. Last picks the latest visible
		// one showing the image, and throws if none matches.
		return screen.GetComponentsInChildren<UIToolkit> ().SelectMany (t => (List<UITouchableSprite>)F (t, "_touchables"))
			.Last (b => b.visible && (string)F (b.uvFrame, "filename") == image);
	}

	static StoreInfo Info { get { return StoreInfo.Get (); } }
	/// <summary>
	/// Reads the balance straight from PlayerPrefs, where the tests also set it.
	/// </summary>
	static int Coins { get { return PlayerPrefs.GetInt ("coinBalance"); } }
	static string Text (object screen, string field) { return ((UIText)F (screen, field)).text; }

	static void Menu (int coins) {
		PlayerPrefs.SetInt ("coinBalance", coins);
		// The scenes are registered before loading, and three seconds let the menu settle.
		Scenes.Register ();
		Application.LoadLevel ("MainMenu");
		Engine.Run (3);
	}

	void Open (int coins) {
		Menu (coins);
		Tap (Find (UnityEngine.Object.FindObjectOfType<MainMenuScript> (), "but_store.png"));
		// Dismisses any offer shown when the store opens, so later taps reach the store.
		CloseOffers ();
		store = IngameStoreScreen.instance;
	}

	object Cannon (int i) { return ((IList)F (store, "cannonEntries"))[i]; }
	object Powerup (int i) { return ((IList)F (store, "powerupEntries"))[i]; } // 0 slot, 1 last resort, 2 anvil, 3 chicken

	void CannonsTab () { Tap (F (store, "cannonsTabJiggle")); }

	[Fact]
	public void TappingAnOwnedCannonEquipsIt () {
		PlayerPrefs.SetInt ("unlockCannon_hotrod", 1);
		PlayerPrefs.SetInt ("itemAcquiredhotrod", 1);
		PlayerPrefs.SetInt ("cannonUsageCounter", 5);
		Open (40);
		CannonsTab ();
		// Tapping at 0.01 of the card's height from its top edge hits the card's background rather
		// than its own buttons.
		Tap (F (Cannon (1), "background"), 0.01f);
		Assert.Equal ("hotrod", PlayerPrefs.GetString ("equippedCannon"));
		Assert.Equal (BuyStatus.EQUIPPED, Info.cannonInfo.items["hotrod"].status);
		Assert.Equal (BuyStatus.UNLOCKED, Info.cannonInfo.items["chrome"].status);
		// Equipping resets the usage counter from 5 to 0 and costs nothing, so the balance stays
		// at 40.
		Assert.Equal (0, PlayerPrefs.GetInt ("cannonUsageCounter"));
		Assert.Equal (40, Coins);
	}

	[Fact]
	public void BuyingACannonPaysTripleItsPriceUnlocksAndEquipsIt () {
		Open (1000);
		CannonsTab ();
		Tap (F (Cannon (1), "buyButton"));
		// The hot rod costs 900, three times its price, so 1000 leaves 100.
		Assert.Equal (100, Coins);
		Assert.Equal (1, PlayerPrefs.GetInt ("unlockCannon_hotrod"));
		Assert.Equal (1, PlayerPrefs.GetInt ("itemAcquiredhotrod"));
		Assert.Equal ("hotrod", PlayerPrefs.GetString ("equippedCannon"));
		Assert.Equal (BuyStatus.EQUIPPED, Info.cannonInfo.items["hotrod"].status);
	}

	[Fact]
	public void UpgradesDoubleInPriceUpToLevelThree () {
		Open (800);
		CannonsTab ();
		Tap (F (Cannon (0), "upgradeButton"));
		// The first tap opens the upgrade panel. The next three each buy a level.
		for (int i = 0; i < 3; i++) Tap (F (Cannon (0), "buyUpgradeButton"));
		Assert.Equal (100, Coins); // 100 + 200 + 400
		Assert.Equal (3, PlayerPrefs.GetInt ("cannonUpgradeLevel_chrome"));
		Assert.Null (F (Cannon (0), "buyUpgradeButton")); // at the top level there is nothing left to buy
	}

	[Fact]
	public void UpgradeCannonScreenBuysTheNextLevelAndRefusesPastTheTop () {
		PlayerPrefs.SetInt ("unlockCannon_hotrod", 1);
		PlayerPrefs.SetInt ("cannonUpgradeLevel_chrome", 3);
		Open (1000);
		UpgradeCannonScreen screen = store.UpgradeCannonScreen;
		// Show is a coroutine run on the store. While it runs, the store's own toolkit is
		// disabled.
		store.StartCoroutine (screen.Show (Info.cannonInfo.items["hotrod"]));
		Engine.Frame ();
		Assert.False (store.toolkit.enabled);
		// Level 1 of the hot rod costs 150, so 1000 leaves 850, and the store's toolkit is enabled
		// again afterwards.
		Assert.Equal ("150", Text (screen, "_priceText"));
		Tap (Find (screen, "but_price_powerup.png"));
		Assert.Equal (850, Coins);
		Assert.Equal (1, PlayerPrefs.GetInt ("cannonUpgradeLevel_hotrod"));
		Assert.True (store.toolkit.enabled);

		// Chrome is already at level 3, so the buy is refused and neither coins nor level change.
		store.StartCoroutine (screen.Show (Info.cannonInfo.items["chrome"]));
		Engine.Frame ();
		Tap (Find (screen, "but_price_powerup.png"));
		Assert.Equal (850, Coins);
		Assert.Equal (3, PlayerPrefs.GetInt ("cannonUpgradeLevel_chrome"));
	}

	[Fact]
	public void BuyingAPowerupPutsItInTheFirstFreeSlot () {
		PlayerPrefs.SetString ("powerupQueue0", "punch");
		Open (100);
		// Slot 0 already holds punch, so the anvil bought for 50 goes to slot 1.
		Tap (F (Powerup (2), "buyButton"));
		Assert.Equal (50, Coins);
		Assert.Equal ("anvil", PlayerPrefs.GetString ("powerupQueue1"));
	}

	[Fact]
	public void SlotsCostDoubleEachUpToTheMaximumThenAreRefused () {
		Open (3600);
		for (int i = 0; i < 2; i++) Tap (F (Powerup (0), "buyButton"));
		Assert.Equal (2100, Coins); // 500 + 1000
		Assert.Equal (GameControl.MAX_POWERUP_SLOTS, PlayerPrefs.GetInt ("powerupSlots"));
		var button = (JiggleButton)F (Powerup (0), "buyButton");
		// At the maximum the slot button is hidden. Its handler is then called directly to check
		// it still refuses.
		Assert.False (button.visible);

		((Action<JiggleButton>)F (button, "onActivate")) (button); // the hidden row's handler: refused
		Assert.Equal (2100, Coins);
		Assert.Equal (GameControl.MAX_POWERUP_SLOTS, PlayerPrefs.GetInt ("powerupSlots"));
	}

	[Fact]
	public void APowerupIsRefusedWhenNoSlotIsFree () {
		// Three slots are filled before the store opens. The refused buy leaves the balance
		// unchanged and a fourth slot empty, which PlayerPrefs reports as an empty string.
		for (int i = 0; i < 3; i++) PlayerPrefs.SetString ("powerupQueue" + i, "punch");
		Open (100);
		Tap (F (Powerup (2), "buyButton"));
		Assert.Equal (100, Coins);
		Assert.True (store.messageScreen.toolkit.gameObject.activeSelf);
		Assert.Equal (Localization.Get ("INGAME_STORE_NO_MORE_SLOTS"), Text (store.messageScreen, "_descriptionText"));
		Assert.Equal ("", PlayerPrefs.GetString ("powerupQueue3"));
	}

	[Fact]
	public void AnEarlyUnlockedPowerupRowIsRebuiltWhenAllSlotsAreOwned () {
		PlayerPrefs.SetInt ("powerupSlots", GameControl.MAX_POWERUP_SLOTS);
		Open (300);
		// With all slots owned, the slot row's entry is null.
		Assert.Null (Powerup (0));
		Tap (F (Powerup (3), "buyButton"));
		Assert.Equal (75, Coins); // 3 × 75 before it is acquired
		Assert.Equal ("chicken", PlayerPrefs.GetString ("powerupQueue0"));
		Assert.Equal (1, PlayerPrefs.GetInt ("itemAcquiredchicken"));

		Tap (Find (store, "back.png"));
		Tap (Find (UnityEngine.Object.FindObjectOfType<MainMenuScript> (), "but_store.png"));
		CloseOffers ();
		// After the store is reopened, the chicken's row shows 75 because it is now acquired,
		// against 225 paid before.
		Assert.Equal ("75", Text (Powerup (3), "priceTag"));
		Engine.Run (0.2f); // the equipped card flashes again on each show, not held at its start every frame
		Assert.InRange (((UISprite)F (Cannon (0), "background")).color.a, 0.5f, 1f);
	}

	[Fact]
	public void ALastResortIsBoughtWithAUserLoggedIn () {
		PlayerPrefs.SetInt ("BootCamp", 801); // this device's player: the record is made from PlayerPrefs
		Open (200);
		// Pulls the two quoted arguments from the latest initAPI external call and answers through
		// them as the page, logging in user 801. The sleeps give background requests time to
		// finish while Engine.Run steps frames.
		Match m = Regex.Match (Engine.externalCalls.Last (c => c.Contains ("initAPI")), @"initAPI\('(\w+)', '(\w+)'\)");
		Engine.SendMessageFromPage (m.Groups[1].Value, m.Groups[2].Value, "801|player|token");
		Thread.Sleep (300);
		Engine.Run (1.2f);

		Tap (F (Powerup (1), "buyButton"));
		Assert.Equal (50, Coins);
		Assert.Equal (1, PlayerPrefs.GetInt ("lastResortPowerupBalance"));
		Thread.Sleep (300);
		Engine.Run (2.2f);
		// Result blocks until the query for user 801 (a uint) returns. The record must hold the
		// balance of 50 left after the 150 purchase.
		ParseObject record = ParseObject.GetQuery ("BootCamp").WhereEqualTo ("userId", 801u).FirstAsync ().Result;
		Assert.Equal (50, record.Get<int> ("coins"));
		Assert.Equal (1, record.Get<int> ("lastResort"));
	}

	[Fact]
	public void WantingCoinsOpensTheNotEnoughCoinsDialog () {
		Open (100);
		CannonsTab ();
		Tap (F (Cannon (1), "buyButton"));
		NotEnoughCoinsScreen dialog = store.NotEnoughCoinsScreen;
		Assert.True (dialog.toolkit.gameObject.activeSelf);
		// Buying the 900 hot rod with 100 coins leaves 800 wanting.
		Assert.Contains ("800", Text (dialog, "_coinMessage"));
		Tap (Find (dialog, "but_price.png"));
		Assert.False (dialog.toolkit.gameObject.activeSelf);
		Assert.False (dialog.DimboToolkit.gameObject.activeSelf); // its title, amount and OK texts go too
		Assert.Equal (100, Coins);
		Assert.Equal (BuyStatus.LOCKED, Info.cannonInfo.items["hotrod"].status);
	}

	[Fact]
	public void HidingTheMessageOverlayTakesAwayItsTextDotsAndCloseButton () {
		Menu (0);
		// Passing true includes inactive children. Single asserts there is exactly one such dialog
		// under UI.
		NotEnoughCoinsScreen dialog = GameObject.Find ("UI").GetComponentsInChildren<NotEnoughCoinsScreen> (true).Single ();
		dialog.gameObject.SetActive (true); // the overlay's toolkits are children of the dialog's
		dialog.ShowMessageScreen ("Connecting");
		Engine.Run (1);
		dialog.HideMessageScreen ();
		// The dots are read just after hiding. Two seconds later they must be unchanged, showing
		// their animation stopped.
		string dots = Text (dialog, "_dots");
		Engine.Run (2);
		Assert.False (((UIText)F (dialog, "_message")).visible);
		Assert.Equal (dots, Text (dialog, "_dots"));
		Assert.DoesNotContain ((List<UITouchableSprite>)F (dialog.MessageToolkit, "_touchables"), b => (string)F (b.uvFrame, "filename") == "but_close.png");
	}

	[Fact]
	public void TheTenthUseOfAPowerupUnlocksTheNextIntoAFreeSlot () {
		PlayerPrefs.SetString ("powerupQueue0", "chicken");
		PlayerPrefs.SetInt ("powerUpUsechicken", 9);
		GameControl game = LevelTests.LoadLevel ();
		// Use number ten of the chicken unlocks punch. Punch fills the free slot 1 both in
		// PlayerPrefs and in the running level's queue.
		PowerUpControl.instance.NotifyPowerupUsage (game.powerupQueue[0]);
		Assert.Equal (10, PlayerPrefs.GetInt ("powerUpUsechicken"));
		Assert.Equal (1, PlayerPrefs.GetInt ("itemAcquiredpunch"));
		Assert.Equal ("punch", PlayerPrefs.GetString ("powerupQueue1"));
		Assert.Equal ("punch", game.powerupQueue[1].id);
	}

	/// <summary>
	/// Waits one frame after Display before checking the title and tapping the price. The returned
	/// screen compares as false once it has closed.
	/// </summary>
	static OfferScreen Buy (Offer offer, string title) {
		OfferScreen screen = offer.Display ();
		Engine.Frame ();
		Assert.Equal (title, Text (screen, "_titleText"));
		Tap (Find (screen, "but_price.png"));
		return screen;
	}

	[Fact]
	public void EachOfferCategoryIsShownAndBoughtWithItsBuyButton () {
		Menu (2000);
		var cannon = Offer.Create ().SetCategory (Offer.ProductCategory.CANNON).SetItem (Info.cannonInfo.items["hotrod"]);
		// A completed purchase closes the screen. Coins drop by the 900 base price, 2000 to 1100.
		Assert.False (Buy (cannon.SetBasePrice (900), "Hot Rod Cannon"));
		Assert.Equal (1100, Coins);
		Assert.Equal (1, PlayerPrefs.GetInt ("unlockCannon_hotrod"));

		// The chrome upgrade costs 100 here, 1100 to 1000.
		Buy (Offer.Create ().SetCategory (Offer.ProductCategory.UPGRADE).SetItem (Info.cannonInfo.items["chrome"]), "Upgrade offer");
		Assert.Equal (1000, Coins);
		Assert.Equal (1, PlayerPrefs.GetInt ("cannonUpgradeLevel_chrome"));

		// The coin offer adds 500, its base 1000 at discount 0.5.
		Buy (Offer.Create ().SetCategory (Offer.ProductCategory.COIN).SetBasePrice (1000).SetDiscount (0.5f), "Coin offer");
		Assert.Equal (1500, Coins);

		// The last resort costs 150 and raises its balance to 1.
		Buy (Offer.Create ().SetCategory (Offer.ProductCategory.LAST_RESORT).SetBasePrice (150), "Last Resort offer");
		Assert.Equal (1350, Coins);
		Assert.Equal (1, PlayerPrefs.GetInt ("lastResortPowerupBalance"));

		Buy (Offer.Create ().SetCategory (Offer.ProductCategory.POWERUP).SetItem (Info.powerupInfo.items["anvil"]).SetBasePrice (50), "Anvil Shower");
		Assert.Equal (1300, Coins);
		Assert.Equal ("anvil", PlayerPrefs.GetString ("powerupQueue0"));
	}

	[Fact]
	public void TheStoresCannonOfferPicksACannonNotBoughtUnderTheCeilingUntilAllAreBought () {
		// Under the ceiling (1200 at mission level 1) only the hot rod (900) is.
		Open (5000);
		// DoOffer is private. It is called up to 100 times, stopping once an offer screen is
		// active.
		MethodInfo doOffer = typeof (IngameStoreScreen).GetMethod ("DoOffer", BindingFlags.NonPublic | BindingFlags.Instance);
		for (int i = 0; i < 100 && !OfferScreen.AnyOfferActive; i++) doOffer.Invoke (store, null);
		OfferScreen screen = UnityEngine.Object.FindObjectOfType<OfferScreen> ();
		ItemInfo hotrod = Info.cannonInfo.items["hotrod"];
		Assert.Same (hotrod, screen.Offer.Item);
		Engine.Frame ();
		Tap (Find (screen, "but_price.png"));
		Assert.Equal (BuyStatus.UNLOCKED, hotrod.status);
		Assert.Equal (5000 - 900, Coins);

		Engine.Run (1);
		// With the hot rod bought, no cannon is left under the ceiling, so 100 more calls show no
		// offer.
		for (int i = 0; i < 100; i++) doOffer.Invoke (store, null);
		Assert.False (OfferScreen.AnyOfferActive);
	}

	[Fact]
	public void APowerupOfferBoughtInALevelShowsInTheHudsSlots () {
		GameControl game = LevelTests.LoadLevel ();
		PlayerPrefs.SetInt ("coinBalance", 100);
		Buy (Offer.Create ().SetCategory (Offer.ProductCategory.POWERUP).SetItem (Info.powerupInfo.items["anvil"]).SetBasePrice (50), "Anvil Shower");
		Assert.Equal ("anvil", game.powerupQueue[0].id);
		// The HUD's slot sprites are private. The first must be shown with the anvil's slot icon.
		UISprite slot = ((UISprite[])F (game.hud, "powerupSlots"))[0];
		Assert.False (slot.hidden);
		Assert.Equal ("slot_icons/anvil.png", F (slot.uvFrame, "filename"));
	}

	[Fact]
	public void AnOfferBeyondTheBalanceOpensTheNotEnoughCoinsDialog () {
		Menu (100);
		OfferScreen offer = Buy (Offer.Create ().SetCategory (Offer.ProductCategory.LAST_RESORT).SetBasePrice (300), "Last Resort offer");
		// A refused purchase leaves the offer screen open. The dialog asks for 200 more, 300 −
		// 100, and no coins or last resort change.
		Assert.True (offer);
		NotEnoughCoinsScreen dialog = UnityEngine.Object.FindObjectOfType<NotEnoughCoinsScreen> ();
		Assert.Contains ("200", Text (dialog, "_coinMessage"));
		Assert.Equal (100, Coins);
		Assert.Equal (0, PlayerPrefs.GetInt ("lastResortPowerupBalance"));
	}
}
