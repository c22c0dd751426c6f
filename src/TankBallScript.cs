/*
 * Counts ragdoll enemies hit by a tank-fired ball and awards an achievement at the second one;
 * hitting a cannonball awards another.
 */
using UnityEngine;

public class TankBallScript : MonoBehaviour
{
    public static byte ENEMY_COUNT_ACHIEVEMENT = 2;

    private byte _enemiesKilled;

	public void Awake()
	{
		_enemiesKilled = 0;
	}

    public void OnCollisionEnter(Collision col)
    {
        if (col.rigidbody != null)
        {
            if (col.rigidbody.gameObject.tag == "enemy_ragdoll")
            {
                // Equality means this fires once per ball, even if it keeps hitting ragdolls; each
                // ball has its own count, reset in Awake.
                if (++_enemiesKilled == ENEMY_COUNT_ACHIEVEMENT)
                {
                    AchievementControl.instance.DoAchievement(AchievementControl.Achievement.WithALittleHelpOfMyTanks);
                }
            }
            else if (col.rigidbody.GetComponent<CannonballScript>() != null)
            {
                // Each cannonball contact calls DoAchievement again; whether repeats matter is
                // left to AchievementControl.
                AchievementControl.instance.DoAchievement(AchievementControl.Achievement.FightFireWithFire);
            }

        }
    }
}
