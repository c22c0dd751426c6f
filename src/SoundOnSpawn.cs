/*
 * Plays the clip once at the object's spawn position, then removes this component.
 */
using UnityEngine;

public class SoundOnSpawn : MonoBehaviour
{
	
	public AudioClip clip;
	
	void Start()
	{
		AudioSource.PlayClipAtPoint(clip, transform.position);
		Destroy(this);
	}
	
}
