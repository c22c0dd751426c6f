/*
 * Whenever this object's trigger enters or leaves a water-tagged collider, plays the splash sound,
 * emits a large or small splash through the shared splash systems and emits a wave at the surface.
 */
using UnityEngine;

public class Splasher : MonoBehaviour
{
	
	public bool largeSplash;
	public bool rotate_splash;
	public AudioClip splashingSound;
	
	/// <summary>
	/// Not serialized, so only code can set it.
	/// </summary>
	[System.NonSerialized]
	public System.Boolean SplashOnlyOnce = false;
	

	void SpawnSplash(Vector3 water_pos)
	{
		Vector3 pos = transform.position;
		
		// Splashes more than 2 units below the water object's position are skipped.
		if(pos.y < water_pos.y-2)
			return;
		
		if(pos.y > water_pos.y)
		{
			//just bound splash to water
			pos.y= water_pos.y;
		}
		
		if (splashingSound == null) {
			Debug.LogWarning(gameObject.name + " has no splash sound!");
		} else {
			AudioSource.PlayClipAtPoint (splashingSound, pos);
		}



		// With rotate_splash, the splash follows this object's rotation; otherwise it uses the
		// identity rotation.
		Quaternion splash_rotation = (rotate_splash == true ? transform.rotation : Quaternion.identity);
		
		if (largeSplash) {
			LargeSplashSystem.instance.EmitSplash(pos, splash_rotation);
		} else {
			SmallSplashSystem.instance.EmitSplash(pos,  splash_rotation);
		}
		
		
		Vector3 wave_pos = pos;
		// The wave is lifted 0.01 above the surface.
		wave_pos.y = water_pos.y + 0.01f;
		WavesSystem.instance.EmitWave(wave_pos);
		
		// Removing this component stops any later trigger callbacks from splashing.
		if(SplashOnlyOnce == true)
			Destroy(this);
	}

	void OnTriggerEnter(Collider col)
	{
		if(col.CompareTag("water"))
		{
			SpawnSplash(col.transform.position);
		}
	}
	
	void OnTriggerExit(Collider col)
	{
		if(col.CompareTag("water"))
		{
			SpawnSplash(col.transform.position);
		}
	}
}
