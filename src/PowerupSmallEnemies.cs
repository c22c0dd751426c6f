/*
 * While active, sets GameControl.smallEnemies and scales every living tagged enemy to 0.65. On
 * timeout it restores scale 1, with a smoke puff at each enemy it changes.
 */
using UnityEngine;

public class PowerupSmallEnemies : PowerupBase {
	public GameObject smokePrefab;
	
	public PowerupSmallEnemies() {
	}
	
	public override void onAcquire() {
		AchievementControl.instance.OnSmallEnemiesStarted();
		GameControl.instance.smallEnemies = true;
		
		changeExistingEnemies(true);
	}
	
	public override void onTimeout() {
		AchievementControl.instance.OnSmallEnemiesEnded();
		GameControl.instance.smallEnemies = false;
		
		changeExistingEnemies(false);
	}
	
	private void changeExistingEnemies(bool small) {
		// The scale is set outright rather than multiplied, so repeated calls don't compound: 0.65
		// stays 0.65.
		var scaleTo = (small ? 0.65f : 1f);
		var enemies = GameObject.FindGameObjectsWithTag("alive_enemy");
		foreach (var enemy in enemies) {
			enemy.transform.localScale = Vector3.one * scaleTo;
			Instantiate(smokePrefab, enemy.transform.position, Quaternion.identity);
		}
	}
}
