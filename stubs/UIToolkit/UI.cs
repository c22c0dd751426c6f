// Part of the plain stand-in for the UI toolkit library the game uses (written from the game's
// calls only): the UI singleton and the pixel density helper.
using System;
using UnityEngine;

/// <summary>
/// The UI root behaviour. Its Awake makes it the current instance; animations run as coroutines
/// on it and button sounds play through it.
/// </summary>
public class UI : MonoBehaviour
{
	public static UI instance;

	/// <summary>The first toolkit that woke (or was used) while no live one was recorded.</summary>
	public static UIToolkit firstToolkit { get; internal set; }

	/// <summary>HD (double density) when the screen's larger side is 1500 pixels or more.</summary>
	public bool isHD
	{
		get { return UIRelative.screenIsHD(); }
	}

	private AudioSource _audioSource;

	private void Awake()
	{
		instance = this;
	}

	public void playSound(AudioClip clip)
	{
		if (clip == null)
			return;
		if (_audioSource == null)
		{
			_audioSource = GetComponent<AudioSource>();
			if (_audioSource == null)
				_audioSource = gameObject.AddComponent<AudioSource>();
		}
		_audioSource.PlayOneShot(clip);
	}
}

public static class UIRelative
{
	/// <summary>2 on an HD screen, 1 otherwise; offsets given to pixelsFrom* are multiplied by it.</summary>
	public static int pixelDensityMultiplier()
	{
		return screenIsHD() ? 2 : 1;
	}

	internal static bool screenIsHD()
	{
		return Math.Max(Screen.width, Screen.height) >= 1500;
	}
}
