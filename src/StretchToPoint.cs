/*
 * Every frame, in edit mode too, sets local z scale to the distance to the target and y to
 * stretchCoefficient divided by it, so a distance of 4 gives 0.25.
 */
using UnityEngine;

[ExecuteInEditMode]
public class StretchToPoint : MonoBehaviour
{
	
	public Transform target;
	public float stretchCoefficient = 1.0f;
	
	void Update() {
		float dst = (target.position - transform.position).magnitude;
		transform.localScale = new Vector3(1, stretchCoefficient / dst, dst);
	}
}
