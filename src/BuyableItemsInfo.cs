/*
 * Parses a store item list from a text asset, two lines per item: a whitespace-separated record of
 * id, icon, price, optional upgrade price and optional level requirement, then a "---" separator.
 * Items are keyed by id and linked to their neighbours in file order.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class BuyableItemsInfo {
	[System.NonSerialized]
	public readonly Dictionary <string, ItemInfo> items = new Dictionary <string, ItemInfo>();

    public BuyableItemsInfo(TextAsset text) {
        var reader = new StringReader (text.text);
		string type = string.Empty;

        // The asset name picks the localization prefix, so "cannon_x" gives "CANNON_", while an
        // unmatched name leaves only "_".
        if (text.name.StartsWith ("cannon_"))
            type = "CANNON";
        if (text.name.StartsWith ("level_"))
            type = "LEVEL";
        if (text.name.StartsWith ("powerup_"))
            type = "POWERUP";
        type += "_";

		ItemInfo prevInfo = null;

		while (true) {
			ItemInfo info = new ItemInfo ();
			string str = reader.ReadLine ();
			if (str == null) {
				break;
			}
			var ts = str.Split (null);
			info.id = ts [0];
			info.icon = ts [1];
			info.rawPrice = int.Parse (ts [2]);
			info.upgradePrice = ts.Length > 3 ? int.Parse (ts [3]) : 0;
			info.upgradeLevel = 0;
			info.typePrefix = type;
			info.levelRequirement = ts.Length > 4 ? int.Parse (ts [4]) : 0;

			// A missing fourth or fifth field counts as zero, so a line with only three or four
			// fields is unlocked and acquired at once.
			if (info.rawPrice == 0 || info.levelRequirement == 0) {
				info.status = BuyStatus.UNLOCKED;
				StoreInfo.AcquireItem (info);
			}
			else {
				info.status = BuyStatus.LOCKED;
			}
			
			str = reader.ReadLine ();
			if (str != "---") {
				Debug.LogError ("Malformed item entry: " + info.name);
				continue;
			}

			if (prevInfo != null) { prevInfo.nextItem = info;}
			info.prevItem = prevInfo;
			prevInfo = info;

			items.Add (info.id, info);
		}
    }
}
