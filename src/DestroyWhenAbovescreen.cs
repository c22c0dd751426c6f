/*
 * Destroys the game object during the first frame in which its world y exceeds height.
 */
using UnityEngine;

public class DestroyWhenAbovescreen : MonoBehaviour
{
	
	public float height;
	
	private Transform tf;
	
	void Awake()
	{
		tf = transform;
	}
	
	void Update()
	{
		if (tf.position.y > height)
		{
			Destroy(gameObject);
		}
	}
	
}
