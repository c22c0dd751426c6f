/*
 * Drops a timed row of seven anvils across the AirstrikeCenter object, pushing two of them
 * backwards. After despawnDelay it swaps each anvil for a smoke effect and removes the anvils and
 * then the spawner.
 */
using UnityEngine;
using System.Collections;

public class AnvilSpawner : MonoBehaviour 
{
    public GameObject anvilPrefab;
    public GameObject smokePrefab;
    public float spawnRadius;
    public float spawnInterval;
    public float despawnDelay;
    public float downwardsForce;
    public AudioClip fallingSound;
	
	// Use this for initialization
	IEnumerator Start () 
    {
		Transform spawnCenter =  GameObject.Find ("AirstrikeCenter").transform;
        
        // The inspector value of anvilPrefab is replaced here, so the prefab actually spawned
        // comes from LevelHacks.
        anvilPrefab = LevelHacks.instance.anvilObject;
		
		var spawn_pos = spawnCenter.transform.position;
        // The row starts spawnRadius to the left of the centre. With a centre x of 0 and a radius
        // of 4, the anvils land at -4, -2, -2, 0, 2, 2 and 4, covering centre ± radius.
        var base_spawn_pos = spawn_pos.x - spawnRadius;

        spawn_pos.x = base_spawn_pos;
		
        var anvils = new GameObject[7];
		
        for (int ii = 0; ii < anvils.Length; ii++)
        {
            // There is no wait before the first anvil, so the whole volley takes six intervals.
            if ( ii != 0 )
                yield return StartCoroutine(Clk.WaitSeconds( spawnInterval ) );
            
            anvils[ii] = Instantiate(anvilPrefab, spawn_pos, Quaternion.identity ) as GameObject;
            anvils[ii].rigidbody.AddForce(Vector3.down * downwardsForce, ForceMode.VelocityChange);
            anvils[ii].audio.PlayOneShot(fallingSound, 0.3f);
            // Anvils 1 and 4 are pushed towards -z at 3 units per second. Because x does not
            // advance after them, the next anvil falls at the same x further forward.
            if (ii == 1 || ii == 4)
            {
                anvils[ii].rigidbody.AddForce(Vector3.forward * -3, ForceMode.VelocityChange);
            }
            else
            {
                spawn_pos.x += spawnRadius * 0.5f;
            }

        }

        yield return StartCoroutine(Clk.WaitSeconds( despawnDelay ) );

        // This runs only after the last anvil has spawned and despawnDelay has passed.
        for (int ii = 0; ii < anvils.Length; ii++)
        {
            Instantiate(smokePrefab, anvils[ii].transform.position, Quaternion.identity );
            Destroy( anvils[ii] );
        }
        
        Destroy( gameObject );
	}
}
