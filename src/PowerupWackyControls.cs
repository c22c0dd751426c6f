/*
 * Turns the cannon's WackyControls on when acquired and off on timeout, telling AchievementControl
 * at both points.
 */
using UnityEngine;

public class PowerupWackyControls : PowerupBase {
	public PowerupWackyControls() {
	}
	
	public override void onAcquire() {
		AchievementControl.instance.OnWhackyControlsStarted();
		GameControl.instance.cannon.WackyControls = true;
	}
	
	public override void onTimeout() {
		AchievementControl.instance.OnWhackyControlsEnded();
		GameControl.instance.cannon.WackyControls = false;
	}
}
