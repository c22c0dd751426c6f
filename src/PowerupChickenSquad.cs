/*
 * Each use lowers usesLeft and reports at zero, sets the Squad flag on the bullet's ChickenScript
 * and returns it; the flag is set again on every shot.
 */
using UnityEngine;

public class PowerupChickenSquad : PowerupBase {
	public GameObject bullet;

    public PowerupChickenSquad()
    {
    }
	
	 public override GameObject doShoot (Vector3 pos, Quaternion dir)
	{
		--usesLeft;
		if(usesLeft == 0) {
			GameControl.instance.PowerupRanOut();
		}
		
		bullet.GetComponent<ChickenScript>().Squad = true;
		
		return bullet;
	}
}
