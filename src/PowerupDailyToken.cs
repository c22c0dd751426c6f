/*
 * Acquiring it adds one to the daily token count, and it keeps the base doShoot.
 */
using UnityEngine;

public class PowerupDailyToken : PowerupBase {
	public PowerupDailyToken() {
	}
	
	public override void onAcquire() {
		MissionsControl.Instance.DailyTokens++;
	}
}
