/*
 * Draws a screen-sized colour overlay reached through the static instance: Start builds and hides
 * the quad, SetColor shows or hides it by colour, and FlashColor fades a colour to clear.
 */
using UnityEngine;
using System.Collections;

public class FullscreenColor : MonoBehaviour {

	// Singleton
	public static FullscreenColor instance = null;

	public Material material;

	private MeshRenderer meshRenderer;

	void Awake () {
		instance = this;
	}
	
	void Start () {
		// Rendering
		MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
		meshRenderer = gameObject.AddComponent<MeshRenderer>();
		meshRenderer.renderer.sharedMaterial = material;
		Mesh mesh = meshFilter.mesh;
		
		float halfWidth = Screen.width/2.0f;
		float halfHeight = Screen.height/2.0f;
		transform.position = new Vector3(halfWidth, -halfHeight, transform.position.z);
		
		Vector3[] vertices = new Vector3[4] {
			new Vector3(-halfWidth, halfHeight, 0),
			new Vector3(halfWidth, halfHeight, 0),
			new Vector3(-halfWidth, -halfHeight, 0),
			new Vector3(halfWidth, -halfHeight, 0),
		}; 
		int[] triangles = new int[6] { 
		 0, 1, 2,
		 3, 2, 1,
		};
		mesh.Clear();
		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.RecalculateBounds();

		SetColor(Color.clear);
	}

	/// <summary>
	/// Needs Start to have run, as meshRenderer is set there; only exactly Color.clear hides the
	/// renderer.
	/// </summary>
	public void SetColor(Color col) {
		meshRenderer.material.color = col;
		if(col==Color.clear) {
			meshRenderer.enabled = false;
		} else {
			meshRenderer.enabled = true;
		}
	}
	
	public void FlashColor(Color col, float duration) {
		// Cancels a running flash so only the new fade drives the colour.
		StopAllCoroutines();
		StartCoroutine(FlashColorCoroutine(col, duration));
	}
	
	IEnumerator FlashColorCoroutine(Color col, float duration) {
		SetColor(col);
		float t=0;
		while(t<duration) {
			// With duration 0.5, at t 0.25 the colour is halfway to clear.
			SetColor(Color.Lerp(col, Color.clear, t/duration));
			t+=Time.deltaTime;
			yield return StartCoroutine(Clk.WaitFrame());
		}
		SetColor(Color.clear);
	}
}
