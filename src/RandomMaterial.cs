/*
 * On Start, puts a randomly chosen texture from the list on this renderer's material, then removes
 * this component.
 */
using UnityEngine;

public class RandomMaterial : MonoBehaviour
{
	
	public Texture[] textureList;
	
	void Start()
	{
		renderer.material.mainTexture = textureList[Random.Range(0, textureList.Length)];
		Destroy(this);
	}
	
}
