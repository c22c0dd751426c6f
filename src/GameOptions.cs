/*
 * Exposes persisted player settings as boolean properties backed by PlayerPrefs integers, written
 * as 1 or 0, through one shared instance that Get creates lazily.
 */
using UnityEngine;

public class GameOptions
{	
	private static GameOptions instance = null;
	
	public bool StartGame
	{
		// A missing key yields 1, so every option reads true until it is first set.
		get { return PlayerPrefs.GetInt("startGame", 1) > 0; }
		set { PlayerPrefs.SetInt("startGame", value ? 1 : 0); }
	}

	public bool MusicEnabled
	{
		get { return PlayerPrefs.GetInt("enableMusic", 1) > 0; }
		set { PlayerPrefs.SetInt("enableMusic", value ? 1 : 0); }
	}
	
	public bool SoundfxEnabled
	{
		get { return PlayerPrefs.GetInt("enableSfx", 1) > 0; }
		set { PlayerPrefs.SetInt("enableSfx", value ? 1 : 0); }
	}

	public bool SensibilityLow
	{
		get { return PlayerPrefs.GetInt("SensibilityLow", 1) > 0; }
		set { PlayerPrefs.SetInt("SensibilityLow", value ? 1 : 0); }
	}
	
	public bool SensibilityMedium
	{
		get { return PlayerPrefs.GetInt("SensibilityMedium", 1) > 0; }
		set { PlayerPrefs.SetInt("SensibilityMedium", value ? 1 : 0); }
	}
	
	public bool SensibilityHigh
	{
		get { return PlayerPrefs.GetInt("SensibilityHigh", 1) > 0; }
		set { PlayerPrefs.SetInt("SensibilityHigh", value ? 1 : 0); }
	}
	
	/// <summary>
	/// Each property reads PlayerPrefs directly, so the cached instance holds no state of its own.
	/// </summary>
	public static GameOptions Get()
	{
		if (instance == null)
			instance = new GameOptions();
		
		return instance;	
	}	
}
