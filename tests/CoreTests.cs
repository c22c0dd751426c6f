/*
 * Check three core pieces on their own: the XOR sealing of byte data, a pause-aware coroutine
 * wait, and the parsers of the store and cannon catalogues, fed from the Resources text files and
 * from small catalogues written there during the test.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

public class CoreTests : GameTest {
	[Fact]
	public void XorEncrypterRoundTripsAndRefusesTamperedInput () {
		byte[] key = Encoding.UTF8.GetBytes ("secret");
		byte[] plain = Encoding.UTF8.GetBytes ("coins=1500;level=3");
		byte[] sealedBytes = XorEncrypter.XorEncrypt (plain, key);

		// Sealing adds two bytes to the data.
		Assert.Equal (plain.Length + 2, sealedBytes.Length);
		Assert.NotEqual (plain, sealedBytes[..plain.Length]);
		Assert.Equal (plain, XorEncrypter.XorDecrypt (sealedBytes, key));

		// Flipping one bit of the sealed data makes decryption refuse it with null instead of
		// returning altered bytes.
		sealedBytes[3] ^= 0x40;
		Assert.Null (XorEncrypter.XorDecrypt (sealedBytes, key));
		Assert.Null (XorEncrypter.XorEncrypt (plain, new byte[256]));
	}

	class Waiter : MonoBehaviour {
		public bool done;

		public IEnumerator Wait () {
			yield return StartCoroutine (Clk.WaitSeconds (1));
			done = true;
		}
	}

	[Fact]
	public void ClkWaitStopsWhilePaused () {
		var pause = new GameObject ("pause").AddComponent<PauseControl> ();
		var waiter = new GameObject ("waiter").AddComponent<Waiter> ();
		waiter.StartCoroutine (waiter.Wait ());

		// 0.5 s runs, 2 s pass while paused without counting, then 0.6 s more brings the counted
		// time to 1.1 s, past the one-second wait.
		Engine.Run (0.5f);
		pause.PauseGame ();
		Engine.Run (2);
		Assert.False (waiter.done);

		pause.UnpauseGame ();
		Engine.Run (0.6f);
		Assert.True (waiter.done);
	}

	static TextAsset Catalogue (string name, string text) {
		// Written beside the test binary under Resources, where the Resources.Load stub looks for
		// .txt files; the file stays after the test.
		File.WriteAllText (Path.Combine (System.AppContext.BaseDirectory, "Resources", name + ".txt"), text);
		return (TextAsset)Resources.Load (name, typeof (TextAsset));
	}

	[Fact]
	public void BuyableItemsInfoReadsTheCatalogueInChainOrder () {
		var cannons = new BuyableItemsInfo ((TextAsset)Resources.Load ("cannon_store_info", typeof (TextAsset)));
		ItemInfo chrome = cannons.items["chrome"], hotrod = cannons.items["hotrod"];

		Assert.Equal (BuyStatus.UNLOCKED, chrome.status);
		Assert.True (StoreInfo.ItemAcquired (chrome));
		Assert.Equal (BuyStatus.LOCKED, hotrod.status);
		Assert.Same (hotrod, chrome.nextItem);
		Assert.Same (chrome, hotrod.prevItem);
		Assert.Equal ("CANNON_", hotrod.typePrefix);
		Assert.Equal (hotrod.rawPrice * 3, hotrod.price);
		StoreInfo.AcquireItem (hotrod);
		Assert.Equal (hotrod.rawPrice, hotrod.price);
	}

	[Fact]
	public void BuyableItemsInfoDropsAMalformedEntry () {
		var errors = new List<string> ();
		Engine.Logged += (type, message) => { if (type == LogType.Error) errors.Add (message); };
		// The oops line has one field where the good lines have five; it gives the only error, and
		// c ends up with no previous item.
		var info = new BuyableItemsInfo (Catalogue ("powerup_test", "a a.png 10 0 3\noops\nc c.png 30 0 3\n---\n"));

		Assert.Single (errors);
		Assert.Equal (new[] { "c" }, info.items.Keys);
		Assert.Null (info.items["c"].prevItem);
		Assert.Equal ("POWERUP_", info.items["c"].typePrefix);
	}

	[Fact]
	public void CannonInfoDbHasEveryStoreCannonAndDropsAMalformedEntry () {
		var db = new CannonInfoDb ((TextAsset)Resources.Load ("cannon_info", typeof (TextAsset)));
		var store = new BuyableItemsInfo ((TextAsset)Resources.Load ("cannon_store_info", typeof (TextAsset)));
		// Every cannon the store sells needs a matching entry in the cannon database.
		foreach (string id in store.items.Keys) Assert.True (db.items.ContainsKey (id), id);
		Assert.Equal ("chrome", db.defaultCannons["default"]);
		Assert.Equal ("pirate_set/pirate_cannonball_upgraded", db.items["pirate"].upgradedCannonballMesh);
		Assert.Equal ("default_set/Materials/ballMain", db.items["chrome"].cannonballMaterial);

		// A catalogue too short to form one cannon entry: items stays empty, while the default
		// mapping for x is still filled in.
		var bad = new CannonInfoDb (Catalogue ("cannon_test", "x\nm\nb\ndefault_x show_crosshair\n1/2/3\n...\n"));
		Assert.Empty (bad.items);
		Assert.Equal ("x", bad.defaultCannons["x"]);
	}
}
