/*
 * Parses cannon definitions from a text asset, five lines each plus a "---" separator: the id, the
 * cannon mesh with an optional material, the cannonball mesh with an optional material,
 * space-separated flags, and three slash-separated chances. Entries that end in the separator are
 * stored by id, and a default_ flag maps its suffix to the cannon in defaultCannons.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class CannonInfoDb {
	public readonly Dictionary <string, CannonInfo> items = new Dictionary <string, CannonInfo>();
	public readonly Dictionary <string, string> defaultCannons = new Dictionary <string, string>();

    public CannonInfoDb(TextAsset text) {
        var reader = new StringReader (text.text);
        
		while (true) {
			string id = reader.ReadLine ();
			if (id == null) {
				break;
			}
			var info = new CannonInfo ();
			info.id = id;
			
			string str = reader.ReadLine ();
			var meshMat = str.Split (' ');
			info.cannonMesh = meshMat[0];
			// A material is taken only when exactly two tokens are present, and a single token
			// leaves it null.
			if (meshMat.Length == 2) {info.cannonMaterial = meshMat[1];}
			
			str = reader.ReadLine ();
			meshMat = str.Split (' ');
			info.cannonballMesh = meshMat[0];
			if (meshMat.Length == 2) {info.cannonballMaterial = meshMat[1];}

		    str = reader.ReadLine();
            string[] flags = str.Split(' ');
			info.showHudCrosshair = false;
			foreach (var flag in flags) {
				if (flag == "show_crosshair") {
					info.showHudCrosshair = true;
				}
				
				// A flag "default_X" maps "X" to this id, and a second default for the same key
				// makes Add throw.
				if (flag.StartsWith ("default_")) {
					defaultCannons.Add (flag.Substring ("default_".Length), info.id);
				}
				
				if (flag.StartsWith ("upgradedOnHitParticle:")) {
					info.upgradedOnHitParticle = flag.Substring ("upgradedOnHitParticle:".Length);
				}
				if (flag.StartsWith ("upgradedCannonballMesh:")) {
					info.upgradedCannonballMesh = flag.Substring ("upgradedCannonballMesh:".Length);
				}
				if (flag.StartsWith ("upgradedCannonballMaterial:")) {
					info.upgradedCannonballMaterial = flag.Substring ("upgradedCannonballMaterial:".Length);
				}
				if (flag.StartsWith ("upgradedTrail:")) {
					info.upgradedTrail = flag.Substring ("upgradedTrail:".Length);
				}
            }

		    str = reader.ReadLine ();
		    var chances = str.Split ('/');
		    // Only the first three parts are read, so "10/20/30" fills levels 0 to 2, and fewer
		    // parts throw.
		    for (int i = 0; i < 3; ++i) {
		        info.specialChanceByLevel [i] = int.Parse (chances [i]);
		    }

		    str = reader.ReadLine ();
            if (str != "---") {
				Debug.LogError ("Malformed cannon db entry: " + info.id);
				continue;
            }
            
            items.Add (info.id, info);
		}
    }
}
