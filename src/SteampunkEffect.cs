/*
 * On Start, attaches a particle prefab loaded from Resources to this object, then pushes the
 * rigidbody upward with a constant force of 140 for the first 1.5 seconds.
 */
using UnityEngine;

public class SteampunkEffect : MonoBehaviour
{
	float _timeOfStart;
	
	void Start()
	{
		GameObject particles = (GameObject)Instantiate(Resources.Load("steampunk_set/SteampunkEffectParticles", typeof(GameObject)));
		particles.transform.parent = transform;
		particles.transform.position = transform.position;
		
		_timeOfStart = Time.time;
		
	}
	
	void FixedUpdate()
	{
		if (Time.time - _timeOfStart < 1.5f)
		{
			rigidbody.AddForce(Vector3.up * 140.0f, ForceMode.Force);
		}
	}
}
