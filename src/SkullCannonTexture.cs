/*
 * Gives every shifter one shared copy of the first shifter's material, then each frame scrolls
 * that copy's _Illum texture and pulses its color.
 */
using UnityEngine;

public class SkullCannonTexture : MonoBehaviour
{
	public GameObject[] Shifters;
	
	private Material _shiftingMaterial;
	
	void Start()
	{
		_shiftingMaterial = (Material)Instantiate(Shifters[0].renderer.material);
		foreach (GameObject shifter in Shifters)
		{
			shifter.renderer.material = _shiftingMaterial;
		}
	}
	
	void Update()
	{
		Vector2 texPosShift = new Vector2(Time.time/13.0f, -Time.time/27.0f);
		_shiftingMaterial.SetTextureOffset("_Illum", texPosShift);
		
		// The sine keeps shift between 1/3 and 1, so the color never falls below a third of full
		// brightness.
		float shift = (Mathf.Sin(Time.time / 1.5f) + 2) / 3;
		_shiftingMaterial.SetColor("_Color", Color.white * shift);
	}
}
