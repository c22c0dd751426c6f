/*
 * Switches GameControl's one-hit frenzy flag on and shows its overlay when the powerup is
 * acquired, then switches it off and hides the overlay on timeout.
 */
using UnityEngine;

public class PowerupOneHitFrenzy : PowerupBase {
	
	public override void onAcquire ()
	{
		GameControl.instance.OneHitFrenzy = true;
		GameObject overlay = GameControl.instance.OneHitOverlay;
		overlay.GetComponent<RageOverlay>().Show();
	}
	
	public override void onTimeout ()
	{
		GameControl.instance.OneHitFrenzy = false;
		GameObject overlay = GameControl.instance.OneHitOverlay;
		overlay.GetComponent<RageOverlay>().Hide();
	}
}
