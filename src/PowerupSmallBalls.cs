/*
 * Turns the cannon's SmallBalls mode on when acquired and off on timeout, telling
 * AchievementControl at both points.
 */
using UnityEngine;

public class PowerupSmallBalls : PowerupBase {
	public PowerupSmallBalls() {
	}
	
	public override void onAcquire() {
		AchievementControl.instance.OnSmallBallsStarted();
		GameControl.instance.cannon.SmallBalls = true;
	}
	
	public override void onTimeout() {
		AchievementControl.instance.OnSmallBallsEnded();
		GameControl.instance.cannon.SmallBalls = false;
	}
}
