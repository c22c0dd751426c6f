/*
 * Plays a clip once at a world position, like AudioSource.PlayClipAtPoint but with linear rolloff
 * and a given volume, on a temporary object that is destroyed after the clip's length.
 */
using UnityEngine;

public static class LinearPlayClipAtPoint
{
	public static void Play(AudioClip clip, Vector3 position, float volume = 1f)
	{
        GameObject audioObject = new GameObject("One shot audio");
        audioObject.transform.position = position;
        AudioSource audioSource = audioObject.AddComponent<AudioSource>();
        audioSource.clip = clip;
		audioSource.volume = volume;
		audioSource.rolloffMode = AudioRolloffMode.Linear;
        audioSource.Play();
        Object.Destroy(audioObject, clip.length);
	}
}
