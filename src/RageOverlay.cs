/*
 * Pulses an overlay: Show starts a coroutine that fades the material's _Tint from clear to white,
 * then repeats a white-black-white pulse with a scale bump until Hide sets fadeOut. It then clears
 * fadeOut, fades to clear and disables the renderer.
 */
using UnityEngine;
using System.Collections;

public class RageOverlay : MonoBehaviour
	{
	bool fadeOut;

	void Start()
		{
		renderer.enabled = false;
		}

	public void Show()
		{
		StartCoroutine(showOverlay());
		}

	public void Hide()
		{
		fadeOut = true;
		}

	/// <summary>
	/// t grows by deltaTime times speed, so a fade lasts about 1/speed seconds; speed 12 takes
	/// about 0.08 s.
	/// </summary>
	IEnumerator fadeColor (Material mat, Transform xform, float speed, Color src, Color dst, float src_scale, float dst_scale) 
		{
		float t = 0;
	
		while (t < 1)
			{
			mat.SetColor("_Tint", Color.Lerp (src, dst, t));
			xform.localScale = Vector3.one * Mathf.Lerp (src_scale, dst_scale, t);
			t += Time.deltaTime * speed;
			yield return null;
			}
		}

     IEnumerator showOverlay() 
		{
		Material mat = null;
		while (mat == null)
			{
			if (renderer == null)
				{
				yield return null;
				continue;
				}
			mat = renderer.material;
			}
		Transform xform = transform;
		renderer.enabled = true;
		yield return StartCoroutine(fadeColor (mat, xform, .5f, Color.clear, Color.white, 1, 1));
		while(!fadeOut)
			{
			yield return StartCoroutine(fadeColor (mat, xform, 12, Color.white, Color.black, 1, 1.15f));
			yield return StartCoroutine(fadeColor (mat, xform, 6, Color.black, Color.white, 1.15f, 1));
			yield return new WaitForSeconds(1.2f);
			}
		fadeOut = false;
		yield return StartCoroutine(fadeColor (mat, xform, .5f, Color.white, Color.clear, 1, 1));
		renderer.enabled = false;
		}
	}
