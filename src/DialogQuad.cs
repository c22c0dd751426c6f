/*
 * Builds one textured quad centred on the screen at start, sized as originalImageSize times the
 * pixel density multiplier, in pixels with y negative downward.
 */
using UnityEngine;

public class DialogQuad : MonoBehaviour {

	public Material material;
	public Vector2 originalImageSize;
	
	void Start () {
		// Rendering
		int resMulti = UIRelative.pixelDensityMultiplier();
		float pixW = originalImageSize.x * resMulti;
		float pixH = originalImageSize.y * resMulti;
		MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
		MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
		meshRenderer.renderer.sharedMaterial = material;
		Mesh mesh = meshFilter.mesh;
		float screenWidth = Screen.width;
		float screenHeight = Screen.height;
		float left = (screenWidth-pixW)/2;
		// Negated because y runs below zero going down: a 1024x768 screen and a 400x300 image at
		// multiplier 1 give left 312 and top -234, so the quad spans x 312..712 and y -234..-534.
		float top = (screenHeight-pixH)/-2;
		Vector3[] vertices = new Vector3[4] {
			new Vector3(left, top, 0),
			new Vector3(left+pixW, top, 0),
			new Vector3(left, top-pixH, 0),
			new Vector3(left+pixW, top-pixH, 0),
		}; 
		Vector2[] uv = new Vector2[4] {
			new Vector2(0, 1),
			new Vector2(1, 1),
			new Vector2(0, 0),
			new Vector2(1, 0),
		};
		int[] triangles = new int[6] { 
		 0, 1, 2,
		 3, 2, 1,
		};
		mesh.Clear();
		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.triangles = triangles;
		mesh.RecalculateBounds();
	}
	
}
