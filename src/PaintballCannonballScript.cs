using UnityEngine;

public class PaintballCannonballScript : MonoBehaviour
{
	public Color Color { get; private set; }
	
	public void ResetInstance()
	{
		// Choose a random color that looks vivid to people with color
		// blindness.
		Color tintColor = new Color();
		// Channels are picked at random and may repeat, so later writes can overwrite earlier
		// ones. The last write makes one channel always 1.
		tintColor[Random.Range(0, 3)] = Random.Range(0f, 1f);
		tintColor[Random.Range(0, 3)] = Random.Range(0.5f, 1f);
		tintColor[Random.Range(0, 3)] = 1f;
		tintColor.a = 1f;
		Color = tintColor;
		
		// Clone the material so that the Color it has is unique and to this
		// cannonball.
		renderer.material = (Material)Instantiate(renderer.material);
		renderer.material.SetColor("_Color", tintColor);
	}
}
