using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time, each from a fresh start.
[assembly: CollectionBehavior (DisableTestParallelization = true)]

public abstract class GameTest {
	protected GameTest () {
		Engine.Reset ();
	}
}
