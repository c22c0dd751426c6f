using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time, each from a fresh start.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

public abstract class GameTest {
	protected GameTest () {
		Engine.Reset ();
		UIToolkit.ReleaseTouches ();
		// The store is a plain singleton that lives as long as the process: each test is a new start.
		typeof (StoreInfo).GetField ("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue (null, null);
	}
}
