/*
 * Keeps two fixed-size sets of inactive objects, made ahead of time: a normal set and an upgraded
 * set. It hands them out by activating them. Each handout stamps its slot with a rising generation
 * number, so when every instance is active, the one handed out longest ago is reused. Initialize
 * must run before Reset or GetInstanceFromPool, since both use the arrays it allocates.
 */
using UnityEngine;

public class ObjectPool
{
	//variables
	[System.NonSerialized]
	public GameObject[] pool;
	public GameObject[] upgradedPool;
	private int[] poolAge;
	private int[] upgradedPoolAge;
	private int generation = 0;
	/// <summary>
	/// With no upgraded prefab, the upgraded set is filled with further copies of the normal
	/// prefab, so both sets hold size entries.
	/// </summary>
	public void Initialize (int size, GameObject prefab, GameObject upgradedPrefab = null)
    {
		pool = new GameObject[size];
        upgradedPool = new GameObject[size];
        poolAge = new int[size];
        upgradedPoolAge = new int[size];
        if (upgradedPrefab != null)
        {
            upgradedPool = new GameObject[size];
        }
		for(int i = 0; i < size; i++)
        {
            pool[i] = Object.Instantiate(prefab) as GameObject;
            pool[i].SetActive(false);
            poolAge[i] = 0;
            if (upgradedPrefab == null)
            {
                upgradedPrefab = prefab;
            }
            upgradedPool[i] = Object.Instantiate(upgradedPrefab) as GameObject;
            upgradedPool[i].SetActive(false);
        }
	}

    /// <summary>
    /// Replaces every instance in place with a fresh inactive copy and zeroes the ages, keeping the
    /// sizes chosen by Initialize.
    /// </summary>
    public void Reset (GameObject prefab, GameObject upgradedPrefab = null)
    {
        for (int i = 0; i < pool.Length; i++)
        {
            Object.Destroy(pool[i]);
            pool[i] = Object.Instantiate(prefab) as GameObject;
            pool[i].SetActive(false);
            poolAge[i] = 0;
            if (upgradedPrefab == null)
            {
                upgradedPrefab = prefab;
            }
            Object.Destroy(upgradedPool[i]);
            upgradedPool[i] = Object.Instantiate(upgradedPrefab) as GameObject;
            upgradedPool[i].SetActive(false);
            upgradedPoolAge[i] = 0;
        }
    }

	/// <summary>
	/// An inactive slot is taken at once and activated. Otherwise index ends at the lowest age: for
	/// example, ages 5, 2, 7 give slot 1, which is still active and is handed out again. The scan
	/// starts from slot 0's age, so the pool must hold at least one instance.
	/// </summary>
	public GameObject GetInstanceFromPool(bool upgraded = false)
    {
		// Each pool keeps its own ages, so the oldest handout is looked up in the pool asked for.
		int[] poolAge = upgraded ? upgradedPoolAge : this.poolAge;
		int oldest = poolAge[0];
		int index = 0;
		for(int i = 0; i < pool.Length; i++)
        {	
			if(poolAge[i] < oldest)
            {
				oldest = poolAge[i];
				index = i;
			}

            if (!upgraded && !pool[i].activeInHierarchy)
            {
                index = i;
                pool[i].SetActive(true);
                break;
            }
            else
            if (upgraded && !upgradedPool[i].activeInHierarchy)
            {
                index = i;
                upgradedPool[i].SetActive(true);
                break;
            }
		}
		
		poolAge[index] = ++generation;
        if (upgraded)
        {
            // ResetInstance is sent to every handout, whether fresh or reused, so a receiving
            // script can clear its state; objects without that method are ignored.
            upgradedPool[index].SendMessage("ResetInstance", null, SendMessageOptions.DontRequireReceiver);
            return upgradedPool[index];
        }

        pool[index].SendMessage("ResetInstance", null, SendMessageOptions.DontRequireReceiver);
        return pool[index];
	}
}
