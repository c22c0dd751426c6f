/*
 * Every changeInterval seconds, randomly shifts and mirrors the renderer's texture in half steps
 * and sets a random grey tint no dimmer than minOpacity.
 */
using UnityEngine;
using System.Collections;

public class LightningTexture : MonoBehaviour {
	
	public float changeInterval;
	private Material material;
	public float minOpacity = 0.25f;
	
	IEnumerator Start() {
		material = renderer.material;
		while (true) {
			yield return new WaitForSeconds(changeInterval);
			float x = 0.5f * Random.Range (0, 2);
			float y = 0.5f * Random.Range (0, 2);
			// The integer Range returns 0 or 1, so each scale is -0.5 or 0.5: half the texture,
			// possibly mirrored.
			float xs = Random.Range(0, 2) - 0.5f;
			float ys = Random.Range(0, 2) - 0.5f;
			// Maps 0..1 onto minOpacity..1; with 0.25, a value of 0.5 gives 0.625.
			float a = Random.value * (1 - minOpacity) + minOpacity;
			material.mainTextureOffset = new Vector2(x,y);
			material.mainTextureScale = new Vector2(xs,ys);
			material.SetColor("_Tint", new Color(a, a, a, a));
		}
	}
}
