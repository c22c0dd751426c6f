/*
 * On acquisition, only credits a coin through ScoreControl.
 */
using UnityEngine;

public class PowerupMoney : PowerupBase {
		
	public override void onAcquire() {
		ScoreControl.instance.CoinCollected();
	}
	
}
