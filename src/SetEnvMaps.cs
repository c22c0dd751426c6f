/*
 * Keeps only the cubemaps named for the equipped level, up to four in list order. Each material's
 * _Reflect texture is then set to the cubemap indexed by its rounded _Roughness, so a roughness of
 * 1.4 picks the second match.
 */
using UnityEngine;

public class SetEnvMaps : MonoBehaviour {
	public Material[] materialList;
	public Cubemap[] cubemaps;
	void Awake() {
		int i = 0;
		Cubemap[] toRemove = new Cubemap[4];
		foreach(Cubemap c in cubemaps) 
		{
			if(c.name.StartsWith(StoreInfo.Get().equippedLevel + "_"))
			{
				toRemove[i++] = c;
			}
		}
		cubemaps = toRemove;
		
		foreach(Material material in materialList)
		{
			int index = Mathf.RoundToInt(material.GetFloat("_Roughness"));
			material.SetTexture("_Reflect", cubemaps[index]);
		}
    }
}
