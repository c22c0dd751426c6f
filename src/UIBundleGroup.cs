/*
 * Shows one tagged bundle of UI and background objects at a time. Start shows the first bundle and
 * hides the rest, and SwitchTo hides the enabled bundle and shows the one with the given tag.
 * SetBundleVisibility does the work: it toggles FullscreenQuad and MeshBackgroundImageView
 * components along with their renderers, and activates or deactivates UIToolkit objects, inactive
 * children included.
 */
using System;
using UnityEngine;

[Serializable]
public class UIBundle
{
	public string Tag;
	public GameObject[] Objects;
	/// <summary>
	/// Switched off whenever this bundle is shown; hiding the bundle does not switch them back on.
	/// </summary>
	public GameObject[] ObjectsToDisable;
}
public class UIBundleGroup : MonoBehaviour
{
	public UIBundle[] Bundles;
	private int
		_indexEnabled;

	public string EnabledTag
	{
		get { return Bundles[_indexEnabled].Tag; }
	}
	
	private void Start()
	{
		// Starts at 1 and shows bundle 0 last, so bundle 0 ends visible even if it shares objects
		// with another bundle.
		for (int i = 1; i < Bundles.Length; i++)
		{
			SetBundleVisibility(i, false);
		}
		SetBundleVisibility(0, true);
	}

	public void SwitchTo(string tag)
	{
		if (Bundles[_indexEnabled].Tag == tag)
		{
			return;
		}

		SetBundleVisibility(_indexEnabled, false);
		
		// Takes the first bundle with a matching tag; an unknown tag gives -1, so the next line
		// throws an IndexOutOfRangeException after the old bundle has already been hidden.
		_indexEnabled = Array.FindIndex(Bundles, b => b.Tag == tag);
		
		SetBundleVisibility(_indexEnabled, true);
	}

	private void SetBundleVisibility(int index, bool visible)
	{
		foreach (GameObject go in Bundles[index].Objects)
		{
			FullscreenQuad[] quads = go.GetComponentsInChildren<FullscreenQuad>(true);
			foreach (FullscreenQuad quad in quads)
			{
				quad.enabled = visible;
				quad.renderer.enabled = visible;
			}
			
			MeshBackgroundImageView[] meshBackgrounds = go.GetComponentsInChildren<MeshBackgroundImageView>(true);
			foreach (MeshBackgroundImageView meshBackground in meshBackgrounds)
			{
				meshBackground.enabled = visible;
				meshBackground.renderer.enabled = visible;
			}
			
			UIToolkit[] toolkits = go.GetComponentsInChildren<UIToolkit>(true);
			foreach (UIToolkit toolkit in toolkits)
			{
				toolkit.gameObject.SetActive(visible);
			}
		}

		if (visible)
		{
			foreach (GameObject go in Bundles[index].ObjectsToDisable)
			{
				FullscreenQuad[] quads = go.GetComponentsInChildren<FullscreenQuad>(true);
				foreach (FullscreenQuad quad in quads)
				{
					quad.enabled = false;
					quad.renderer.enabled = false;
				}
				
				MeshBackgroundImageView[] meshBackgrounds = go.GetComponentsInChildren<MeshBackgroundImageView>(true);
				foreach (MeshBackgroundImageView meshBackground in meshBackgrounds)
				{
					meshBackground.enabled = false;
					meshBackground.renderer.enabled = false;
				}
				
				UIToolkit[] toolkits = go.GetComponentsInChildren<UIToolkit>(true);
				foreach (UIToolkit toolkit in toolkits)
				{
					toolkit.gameObject.SetActive(false);
				}
			}
		}
	}
}
