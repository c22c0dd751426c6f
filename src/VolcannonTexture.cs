/*
 * Gives Shifter its own material copy, then scrolls two texture layers diagonally with time each
 * frame and oscillates the blend between them.
 */
using UnityEngine;

public class VolcannonTexture : MonoBehaviour {
	public GameObject Shifter;
	private Material _shiftingMaterial;

	// Use this for initialization
	void Start () {

		_shiftingMaterial = (Material)Instantiate(Shifter.renderer.material);
		Shifter.renderer.material = _shiftingMaterial;
	}
	
	// Update is called once per frame
	void Update () {
		Vector2 offset = new Vector2(Time.time / 27, -Time.time / 13);
		_shiftingMaterial.SetTextureOffset("_MainTex", offset);
		_shiftingMaterial.SetTextureOffset("_Texture2", offset);
		// Maps sine's -1..1 range to 0..1; sin(t/2) repeats every 4π, about 12.6 seconds.
		float BlendTex = (1f + Mathf.Sin(Time.time/2f)) / 2f;
        _shiftingMaterial.SetFloat("_Blend", BlendTex);
	}
}
