/*
 * Each use lowers usesLeft and reports at zero, clears the Squad flag on the bullet's
 * ChickenScript and returns that bullet for the caller to fire.
 */
using UnityEngine;

public class PowerupChicken : PowerupBase {
	public GameObject bullet;

    public PowerupChicken()
    {
    }

	public override GameObject doShoot (Vector3 pos, Quaternion dir)
	{
		--usesLeft;
		if(usesLeft == 0) {
			GameControl.instance.PowerupRanOut();
		}
		
		bullet.GetComponent<ChickenScript>().Squad = false;
		
		return bullet;
	}
}
