/*
 * Fades an overlay in while the cannon reports any active control slowers and out when there are
 * none, at fadeRate per second, then deactivates the object once it is fully faded.
 */
using UnityEngine;

public class SleepyOverlay : MonoBehaviour {
	
	public float fadeRate = 0.5f;
	
	private float currentAlpha;
	
	private CannonScript cannon;
	private Material mat;
	
	void Start()
	{
		// The overlay starts inactive. Update only runs after some other code activates it.
		gameObject.SetActive(false);
		
		cannon = GameControl.instance.cannon;
		mat = renderer.material;
		mat.SetColor("_Tint", Color.clear);
	}
	
	void Update () {
		if(cannon.NumControlSlowers > 0) {
			currentAlpha += fadeRate * Time.deltaTime;
		} else {
			currentAlpha -= fadeRate * Time.deltaTime;
			if(currentAlpha <= 0)
				gameObject.SetActive(false);
		}
		
		currentAlpha = Mathf.Clamp01(currentAlpha);
		
		// The tint is white scaled by alpha, so the colour channels and the alpha fade together.
		mat.SetColor("_Tint", Color.white * currentAlpha);
	}
}
