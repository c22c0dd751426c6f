using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time, each from a fresh start.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

public abstract class GameTest : IDisposable {
	readonly List<string> exceptions = new List<string> ();

	protected GameTest () {
		Engine.Reset ();
		Engine.Logged += (type, message) => { if (type == LogType.Exception) exceptions.Add (message); };
		UIToolkit.ReleaseTouches ();
		// Statics live as long as the process: each test is a new start, on a freshly loaded page.
		Static (typeof (StoreInfo), "instance", null);
		Static (typeof (Kongregate), "isKongregate", false);
		Static (typeof (Kongregate), "userId", 0u);
		Static (typeof (GameLoader), "_loading", false);
		Static (typeof (OfferScreen), "_instanceCounter", 0u);
		Static (typeof (JiggleButton), "globalPressed", false);
	}

	// A script's exception is logged by the engine, which goes on: the test fails on it all the same.
	public void Dispose () {
		Assert.Empty (exceptions);
	}

	/// The store opens now and then with the offer of a cannon not bought yet: the player closes it.
	protected static void CloseOffers () {
		foreach (OfferScreen offer in UnityEngine.Object.FindObjectsOfType<OfferScreen> ()) {
			UnityEngine.Object.Destroy (offer.gameObject);
			UIToolkit.ReleaseTouches ();
		}
		Engine.Frame ();
	}

	static void Static (System.Type type, string field, object value) {
		type.GetField (field, BindingFlags.NonPublic | BindingFlags.Static).SetValue (null, value);
	}
}
