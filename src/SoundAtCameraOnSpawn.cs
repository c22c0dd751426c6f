/*
 * Plays the clip once at the main camera's position if a main camera exists, then removes this
 * component.
 */
using UnityEngine;

public class SoundAtCameraOnSpawn : MonoBehaviour
{
	
	public AudioClip clip;
	
	void Start()
	{
		if (Camera.main != null)
		{
			AudioSource.PlayClipAtPoint(clip, Camera.main.transform.position);
		}
		Destroy(this);
	}
	
}
