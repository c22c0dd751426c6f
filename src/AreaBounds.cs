/*
 * When a cannonball flagged as missed leaves this trigger volume, records the miss for
 * achievements and applies the score penalty.
 */
using UnityEngine;

public class AreaBounds : MonoBehaviour
{
    public void OnTriggerExit(Collider other)
    {
        CannonballScript cannonball = other.GetComponent<CannonballScript>();
        if (cannonball != null && cannonball.missed)
        {
            AchievementControl.instance.OnCannonballMissed();
            ScoreControl.instance.MissPenalty();
        }
    }
}
