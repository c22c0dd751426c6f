/*
 * Each frame, sends the material a myTime vector: two ramps that wrap at 1 at rates scaleA and
 * scaleB, and a sine scaled by sinScale.
 */
using UnityEngine;

public class WavesUpdateShaderTimes : MonoBehaviour {
	
	private Material mat;

	public float scaleA = 0.1f;
	public float scaleB = 0.13f;
	
	public float sinPrescale = 0.5f;
	public float sinScale = 0.4f;
	
	void Awake () {
		// The shared material is used, so every renderer that shares it sees the same values.
		mat = renderer.sharedMaterial;
	}
	
	void Update () {
		var time = Time.time;

		mat.SetVector("myTime", new Vector3((time * scaleA) % 1, (time * scaleB) % 1, Mathf.Sin(time * sinPrescale) * sinScale));
	}
}
