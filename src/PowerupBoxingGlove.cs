/*
 * Each use lowers usesLeft and reports at zero, then spawns the glove at the BoxingGloveSpawn
 * marker. The glove is parented to the marker's parent and its own firing coroutine is started on
 * it. Null is returned because the caller gets no projectile.
 */
using UnityEngine;

public class PowerupBoxingGlove : PowerupBase {
	public GameObject glovePrefab;
	
	private Transform spawnCenter;

    public PowerupBoxingGlove()
    {
    }
	
	public void Start() {
		// doShoot depends on this lookup: the scene object named BoxingGloveSpawn must exist
		// before the first shot.
		spawnCenter = GameObject.Find("BoxingGloveSpawn").transform;
	}
	
	public override GameObject doShoot(Vector3 pos, Quaternion dir) {
		--usesLeft;
		if(usesLeft == 0) {
			GameControl.instance.PowerupRanOut();
		}

		var glove = Instantiate(glovePrefab, spawnCenter.position, spawnCenter.rotation) as GameObject;
		glove.transform.parent = spawnCenter.parent;
		
		var bgs = glove.GetComponent<BoxingGlove>();
		bgs.StartCoroutine(bgs.DoFiringSequence());
		
		// no bullet is spawned
		return null;
	}
}
