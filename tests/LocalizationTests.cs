/*
 * Tests that each new loading screen stores the next tip index in PlayerPrefs and wraps back to 0,
 * and that store items take their texts from the localization table. ShowLoadingScreen builds a
 * fresh screen with two toolkits and runs one frame before the test reads the stored index.
 */
using UnityEngine;
using Xunit;

public class LocalizationTests : GameTest {
	static void ShowLoadingScreen () {
		Engine.Build (() => {
			var screen = new GameObject ("Loading Screen").AddComponent<LoadingScreen> ();
			screen.toolkit = Toolkit ("toolkit");
			screen.DimboToolkit = Toolkit ("dimbo");
		});
		Engine.Frame ();
	}

	static UIToolkit Toolkit (string name) {
		var go = new GameObject (name);
		go.AddComponent<MeshRenderer> ();
		return go.AddComponent<UIToolkit> ();
	}

	[Fact]
	public void LoadingScreenShowsTheNextTipAndWrapsAfterTheLast () {
		ShowLoadingScreen ();
		Assert.Equal (0, PlayerPrefs.GetInt ("lastTipPresented"));
		ShowLoadingScreen ();
		Assert.Equal (1, PlayerPrefs.GetInt ("lastTipPresented"));

		// With the index at 4 and TIP_5 present, the next screen stores 0 rather than 5, so the
		// count wraps.
		PlayerPrefs.SetInt ("lastTipPresented", 4);
		Assert.True (Localization.HasEntry ("TIP_5"));
		ShowLoadingScreen ();
		Assert.Equal (0, PlayerPrefs.GetInt ("lastTipPresented"));
	}

	[Fact]
	public void ItemTextsComeFromTheStringsFileWithTheirFallbacks () {
		ItemInfo pirate = StoreInfo.Get ().cannonInfo.items["pirate"];
		Assert.Equal (Localization.Get ("ITEM_NAME_CANNON_PIRATE"), pirate.name);
		// Checks that the name is not a raw key built from the item id as written.
		Assert.NotEqual ("ITEM_NAME_CANNON_pirate", pirate.name);
		// The pirate cannon's locked description falls back to its normal one, while the pirates
		// level has its own.
		Assert.Equal (pirate.description, pirate.lockedDescription);

		ItemInfo pirates = StoreInfo.Get ().levelInfo.items["pirates"];
		Assert.NotEqual (pirates.description, pirates.lockedDescription);
		// A key with no entry comes back unchanged.
		Assert.Equal ("ITEM_NAME_NOTHING", Localization.Get ("ITEM_NAME_NOTHING"));
	}
}
