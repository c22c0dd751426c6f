/*
 * At start, picks the powerup this crate carries: the chicken during a tutorial, otherwise a
 * random one from GameControl. It stores the choice on PowerupScript and dresses the crate to
 * match. Mesh and collider come from customMesh or DefaultMesh, the alternative sparkles are used
 * when there is a custom mesh, and the texture comes from the daily-token set or coinTexture.
 */
using UnityEngine;

[RequireComponent(typeof(PowerupScript))]
public class RandomizePowerup : MonoBehaviour {
	
	void Start() {
		var ps = GetComponent<PowerupScript>();
		
		GameObject pInfo;
		// SPECIAL CASE FOR CHICKEN TUTORIAL MODE
		if(TutorialControl.instance.IsInTutorial()) {
			pInfo = GameControl.instance.GetPowerupById("chicken");
		}
		else {
			pInfo = GameControl.instance.GetRandomPowerup();
		}
		ps.powerupInfo = pInfo;
		
		var sourceInfo = pInfo.GetComponent<PowerupBase>();
		var meshfilter = GetComponent<MeshFilter>();
		// The same mesh feeds both the collider and the renderer, so the hit shape matches what is
		// drawn.
		var sourceMesh = sourceInfo.customMesh == null ? ps.DefaultMesh : sourceInfo.customMesh;
		
		var meshCollider = GetComponent<MeshCollider>();
		meshCollider.sharedMesh = sourceMesh;
		meshfilter.mesh = sourceMesh;
		
		var sa = GetComponent<PowerupSparkleHelper>();
		sa.InitiateParticles(sourceInfo.customMesh != null);
		
		try {
			if(sourceInfo.DailyTokenTextures.Length > 0 ) {
				// The token texture is picked by the current daily token count.
				renderer.material.mainTexture = sourceInfo.DailyTokenTextures[MissionsControl.Instance.DailyTokens];
			} else {
				renderer.material.mainTexture = sourceInfo.coinTexture;
			}
		}
		catch(UnityException e){
			print(e);
		}
	}
}
