using UnityEngine;

public static class LinearPlayClipAtPoint
{
	public static void Play(AudioClip clip, Vector3 position, float volume = 1f)
	{
        GameObject _GameObject = new GameObject("One shot audio");
        _GameObject.transform.position = position;
        AudioSource _AudioSource = _GameObject.AddComponent<AudioSource>();
        _AudioSource.clip = clip;
		_AudioSource.volume = volume;
		// Linear rolloff is what sets this apart from AudioSource.PlayClipAtPoint.
		_AudioSource.rolloffMode = AudioRolloffMode.Linear;
        _AudioSource.Play();
        // The object lives exactly the clip's length; clip must not be null.
        Object.Destroy(_GameObject, clip.length);
	}
}
