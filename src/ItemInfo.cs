/// <summary>
/// Holds one store item, linked to its neighbours in list order. Text properties build localization
/// keys from a prefix, typePrefix and id, and the short name and locked description fall back to
/// the name and description. Price is rawPrice once the item is acquired and triple otherwise, so
/// 100 becomes 300.
/// </summary>
public class ItemInfo {
	public string id;
	public string icon;
	public int rawPrice;
	public BuyStatus status;
	public int upgradePrice;
	public int upgradeLevel;
	public string typePrefix;
	public int levelRequirement;
	public string realMoney;
	public string packageId;
	public ItemInfo nextItem, prevItem;

	public string name {
		get { return Localization.Get ("ITEM_NAME_" + typePrefix + id); }
	}

	public string shortName {
		get { return Localization.Get ("ITEM_SHORTNAME_" + typePrefix + id, name); }
	}

	public string description {
		get { return Localization.Get ("ITEM_DESCRIPTION_" + typePrefix + id); }
	}

	public string technicalDescription {
		get { return Localization.Get ("ITEM_TECHNICAL_DESCRIPTION_" + id); }
	}

	public string lockedDescription {
		get { return Localization.Get ("ITEM_LOCKED_DESCRIPTION_" + typePrefix + id, description); }
	}

	public string specialShotName {
		get { return Localization.Get ("ITEM_SPECIAL_" + typePrefix + id); }
	}

	public int price {
		get { return rawPrice * (StoreInfo.ItemAcquired (this) ? 1 : 3); }
	}
}
