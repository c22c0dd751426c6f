/*
 * Provides waits that don't count time while PauseControl reports the game paused, plus Invoke
 * helpers that run on the given MonoBehaviour's coroutines.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

public static class Clk {

	public static IEnumerator WaitSeconds (float t) {
		// Each pass subtracts one frame's time, then keeps yielding while the game is paused, so
		// paused frames cost nothing. A wait of zero or less ends at once.
		while (t > 0) {
			t -= Time.deltaTime;
			do {
				yield return null;
			} while (PauseControl.instance.gamePaused );
		}
	}
	
	public static IEnumerator WaitFrame () {
		do {
			yield return null;
		} while (PauseControl.instance.gamePaused);
	}
	
	public static IEnumerator WaitFixedFrame () {
		do {
			yield return new WaitForFixedUpdate();
		} while (PauseControl.instance.gamePaused);
	}

	public static void Invoke (MonoBehaviour mb, Action func, float delay) {
		mb.StartCoroutine (invokeCoroutine (mb, func, delay));
	}
	
	private static IEnumerator invokeCoroutine (MonoBehaviour mb, Action func, float delay) {
		yield return mb.StartCoroutine (Clk.WaitSeconds(delay));
		func();
	}

	public static void InvokeRepeating (MonoBehaviour mb, Action func, float initialDelay, float repeatDelay) {
		mb.StartCoroutine (invokeRepeatingCoroutine (mb, func, initialDelay, repeatDelay));
	}
	
	private static IEnumerator invokeRepeatingCoroutine (MonoBehaviour mb, Action func, float initialDelay, float repeatDelay) {
		yield return mb.StartCoroutine (Clk.WaitSeconds(initialDelay));
		// The loop runs until the MonoBehaviour's coroutines are stopped or the object is
		// destroyed.
		while (true) {
			func();
			yield return mb.StartCoroutine (Clk.WaitSeconds(repeatDelay));
		}
	}
}
