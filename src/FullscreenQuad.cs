/*
 * Covers the screen with one textured quad on wake-up, choosing a material by screen aspect when
 * materials exist, or cropping texture coordinates to keep imagePixelRatio.
 */
using UnityEngine;
 
public class FullscreenQuad : MonoBehaviour {
	
	public Material material;
	public Material[] materials;
	public float imagePixelRatio;
	
	void Awake () {

		// Rendering
		float halfWidth = Screen.width/2f;
		float halfHeight = Screen.height/2f;
		transform.position = new Vector3(halfWidth, -halfHeight, transform.position.z);
		float ratio = halfWidth/halfHeight;
		// Aspect rounded to hundredths times 100: 4:3 gives 133, 3:2 gives 150, 16:9 gives 178;
		// any other ratio keeps index 0.
		int ratioInt = (int)Mathf.Round(ratio*Mathf.Pow(10,2));
		if(materials.Length>0) {
			// Per-ratio materials are drawn stretched, without cropping.
			imagePixelRatio = 0;
			int i=0;
			switch(ratioInt) {
			case 133: i=0; break;
			case 150: i=1; break;
			case 178: i=2; break;
			}
			material = materials[i];
		}
		MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
		MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
		meshRenderer.renderer.sharedMaterial = material;
		Mesh mesh = meshFilter.mesh;
		
		Vector3[] vertices = new Vector3[4] {
			new Vector3(-halfWidth, halfHeight, 0),
			new Vector3(halfWidth, halfHeight, 0),
			new Vector3(-halfWidth, -halfHeight, 0),
			new Vector3(halfWidth, -halfHeight, 0),
		}; 
		Vector2[] uv = new Vector2[4];
		if(imagePixelRatio==0) {
			uv = new Vector2[4] {
				new Vector2(0, 1),
				new Vector2(1, 1),
				new Vector2(0, 0),
				new Vector2(1, 0),
			};
		} else {
			if(imagePixelRatio<ratio) {
				// Image narrower than the screen: full width, vertical middle kept; ratio 1.78
				// with imagePixelRatio 1.5 gives delta about 0.42, so v spans 0.08..0.92.
				float delta = (imagePixelRatio/ratio)/2.0f;
				uv = new Vector2[4] {
					new Vector2(0, 0.5f+delta),
					new Vector2(1, 0.5f+delta),
					new Vector2(0, 0.5f-delta),
					new Vector2(1, 0.5f-delta),
				};
			} else {
				// Image wider: full height, horizontal middle kept; imagePixelRatio 2 on ratio 1.5
				// gives u 0.125..0.875.
				float delta = (ratio/imagePixelRatio)/2.0f;
				uv = new Vector2[4] {
					new Vector2(0.5f-delta, 1),
					new Vector2(0.5f+delta, 1),
					new Vector2(0.5f-delta, 0),
					new Vector2(0.5f+delta, 0),
				};
			}

		}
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
