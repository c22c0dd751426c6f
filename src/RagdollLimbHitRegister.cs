/*
 * Passes collisions on a ragdoll limb to the nearest ancestor EnemyBase, along with this limb's
 * body part. Awake searches the chain starting from the parent and logs an error when no ancestor
 * has one.
 */
using UnityEngine;

public class RagdollLimbHitRegister : MonoBehaviour {
	public BodyPartEnum bodyPart;
	
	private EnemyBase enemy;
	
	public void Awake()
	{
		EnemyBase foundEnemy = null;
		Transform endTransform = transform;
		while (foundEnemy == null && endTransform != null)
		{
			endTransform = endTransform.parent;
			if (endTransform != null)
				foundEnemy = endTransform.GetComponent<EnemyBase>();
		}
		if (endTransform == null)
		{
			Debug.LogError("No 'Enemy' parent found for ragdoll.");
		}
		enemy = foundEnemy;
	}
	
	public void OnCollisionEnter (Collision col)
	{
		enemy.bodyPartHit(col, bodyPart, transform);
	}
}
