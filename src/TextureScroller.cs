using UnityEngine;

public class TextureScroller : MonoBehaviour {
	
	public Vector2 scrollSpeed;
	
	// Renderers that should use the same scrolled material; this lets us tie scrolling waves + other effects together
	public Renderer[] sharedRenderers;
	
	private Vector2 curScroll;
	private Material mat;

	void Start() {
		// One instanced material is shared so all renderers scroll together.
		mat = renderer.material;
		foreach (Renderer r in sharedRenderers) {
			r.sharedMaterial = mat;
		}
	}
	
	void Update () {
		// The offset accumulates in UV units per second.
		curScroll += scrollSpeed * Time.deltaTime;
		mat.SetTextureOffset("_MainTex", curScroll);

	}
}
