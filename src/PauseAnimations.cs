/*
 * Freezes every animation state on pause by saving its speed and setting it to zero, then restores
 * the saved speeds in the same iteration order on unpause.
 */
using UnityEngine;

public class PauseAnimations : MonoBehaviour
{
	float[] animationSpeeds;
	
	void OnPauseGame() {
		Animation anim = animation;
		
		// This first pass only counts states to size the array.
		int n = 0;
		foreach (AnimationState animState in anim) {
			n++;
		}
		animationSpeeds = new float[n];

		n = 0;
		foreach (AnimationState animState in anim) {
			if ( animState == null )
				continue;
			animationSpeeds[n++] = animState.speed;
			animState.speed = 0;
		}
	}
	
	void OnUnpauseGame() {
		Animation anim = animation;

		int n = 0;
		foreach (AnimationState animState in anim) {
			if ( animState == null )
			{
				// Big animations can have null states...
				continue;
			}		
			animState.speed = animationSpeeds[n++];
		}
		// Clearing the array means each unpause must follow a pause.
		animationSpeeds = null;
	}
}
