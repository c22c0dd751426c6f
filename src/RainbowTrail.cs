/*
 * Tints the trail white at quarter alpha, holds it for two seconds, fades alpha linearly to zero
 * over one second, then destroys the object.
 */
using UnityEngine;
using System.Collections;

public class RainbowTrail : MonoBehaviour
{
	private Material _material;
	
	void Start()
	{
		TrailRenderer trail = (TrailRenderer)GetComponent("TrailRenderer");
		trail.material.SetColor("_TintColor", new Color(1f, 1f, 1f, 0.25f));

		StartCoroutine(FadeOut());
	}
	
	IEnumerator FadeOut()
	{
		yield return new WaitForSeconds(2f);
		float startOfFadingTime = Time.time;
		
		while (Time.time - startOfFadingTime < 1f)
		{
			TrailRenderer trail = (TrailRenderer)GetComponent("TrailRenderer");
			// Alpha drops by 0.25 per second, so it is 0.125 halfway through and reaches zero as
			// the one-second window ends.
			float alpha = 0.25f - 0.25f * (Time.time - startOfFadingTime); 
			trail.material.SetColor("_TintColor", new Color(1f, 1f, 1f, alpha));
			yield return new WaitForEndOfFrame();
		}
		
		Destroy(gameObject);
	}
}
