/*
 * Holds the store catalogue and the player's saved state as one instance, created lazily. The
 * first Get call loads the cannon, level and powerup lists from text resources and rebuilds their
 * lock and equip statuses from PlayerPrefs flags. Balances, equipped choices and the powerup queue
 * are properties that read and write PlayerPrefs directly. Purchases check status and balance,
 * deduct coins and store unlock flags.
 */
using UnityEngine;
using System;
using System.Linq;

public class StoreInfo
{
    /// <summary>
    /// Product identifiers are the IAP root plus a package segment; the two below sit under the ad
    /// hoc game-center root instead.
    /// </summary>
    public static readonly string ThousandCoinsPackage = NamespaceInfo.Wrap( NamespaceInfo.IAPNamespace, "package1" );
    public static readonly string FiveThousandCoinsPackage = NamespaceInfo.Wrap( NamespaceInfo.IAPNamespace, "package2" );
    public static readonly string FifteenThousandCoinsPackage = NamespaceInfo.Wrap( NamespaceInfo.IAPNamespace, "package3" );
    public static readonly string FiveLastResortPackage = NamespaceInfo.Wrap( NamespaceInfo.IAPNamespace, "package4" );
    public static readonly string FifteenLastResortPackage = NamespaceInfo.Wrap( NamespaceInfo.IAPNamespace, "package5" );

    public static readonly string UnlockCannonsPackage = NamespaceInfo.Wrap( NamespaceInfo.AdhocGameCenter, "cannonunlock" );
    public static readonly string GoldCannonPackage = NamespaceInfo.Wrap( NamespaceInfo.AdhocGameCenter, "goldcannon" );

    public BuyableItemsInfo levelInfo;
	public BuyableItemsInfo cannonInfo;
	public BuyableItemsInfo powerupInfo;
	
	public int availablePowerupSlots
    {
		get
        {
			return PlayerPrefs.GetInt("powerupSlots", 3);
		}
		set
        {
			PlayerPrefs.SetInt("powerupSlots", value);
		}
	}
	
	public string equippedCannon
    {
		get
        {
			return PlayerPrefs.GetString ("equippedCannon", "chrome");
		}
		set
        {
			PlayerPrefs.SetString ("equippedCannon", value);
		}
	}
	
	/// <summary>
	/// Unlike the other setters, this one saves PlayerPrefs to disk at once.
	/// </summary>
	public string equippedLevel
    {
		get
        {
			return PlayerPrefs.GetString ("equippedLevel", "default");
		}
		set
        {
			PlayerPrefs.SetString ("equippedLevel", value);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Just under int.MaxValue (2,147,483,647), so AddCoins keeps coinBalance inside int range.
	/// </summary>
	private const int MAXIMUM_BALANCE = 2000000000;

	public int coinBalance
    {
		get
		{
			return PlayerPrefs.GetInt("coinBalance", 0);
		}
		set
		{
			PlayerPrefs.SetInt("coinBalance", value);
		}
	}
	
	public int doubleCoinsPowerupBalance
    {
		get
        {
			return PlayerPrefs.GetInt ("doubleCoinsPowerupBalance", 0);
		}
		set
        {
			PlayerPrefs.SetInt ("doubleCoinsPowerupBalance", value);
		}
	}
	
	public int lastResortPowerupBalance
    {
		get 
		{
			return PlayerPrefs.GetInt ("lastResortPowerupBalance", 0);
		}
		set
		{
			PlayerPrefs.SetInt ("lastResortPowerupBalance", value);
		}
	}

	public int extraLivesBalance
	{
		get
		{
			return PlayerPrefs.GetInt ("extraLivesBalance", 0);
		}
		set
		{
			PlayerPrefs.SetInt ("extraLivesBalance", value);
		}
	}
	
	/// <summary>
	/// The equipped level or cannon is marked equipped and its unlock flag is stored. Others stay
	/// locked until their flag is set, except cannons priced at 0 or less, which start unlocked.
	/// </summary>
	private StoreInfo ()
    {
		cannonInfo = new BuyableItemsInfo ( (TextAsset)Resources.Load ("cannon_store_info", typeof(TextAsset)) );
		levelInfo = new BuyableItemsInfo ( (TextAsset)Resources.Load ("level_info", typeof(TextAsset)) );
		powerupInfo = new BuyableItemsInfo ( (TextAsset)Resources.Load ("powerup_info", typeof(TextAsset)) );
		
		foreach (string key in levelInfo.items.Keys)
        {
			ItemInfo item = levelInfo.items[key];
			if (equippedLevel == item.id)
            {
				item.status = BuyStatus.EQUIPPED;
				PlayerPrefs.SetInt("unlockLevel_" + item.id, 1);
			}
			else if (PlayerPrefs.GetInt("unlockLevel_" + item.id, 0) == 0)
				item.status = BuyStatus.LOCKED;
			else
				item.status = BuyStatus.UNLOCKED;
		}

		foreach (string key in cannonInfo.items.Keys)
        {
			ItemInfo item = cannonInfo.items[key];
			if (equippedCannon == item.id)
            {
				item.status = BuyStatus.EQUIPPED;
				PlayerPrefs.SetInt("unlockCannon_" + item.id, 1);
			} else if (PlayerPrefs.GetInt("unlockCannon_" + item.id, 0) == 0 && item.price > 0)
				item.status = BuyStatus.LOCKED;
			else
				item.status = BuyStatus.UNLOCKED;

			item.upgradeLevel = PlayerPrefs.GetInt("cannonUpgradeLevel_" + item.id, 0);
		}
	}
	
	private static StoreInfo instance;
	
	public static StoreInfo Get()
    {
		if (instance == null)
			instance = new StoreInfo();
		return instance;
	}

    public void EquipCannon(string new_cannon)
    {
		// The old cannon is released first, while equippedCannon still names it. Equipping the
		// cannon already equipped leaves it equipped, because the second line wins.
		cannonInfo.items[equippedCannon].status = BuyStatus.UNLOCKED;
		cannonInfo.items[new_cannon].status = BuyStatus.EQUIPPED;
		equippedCannon = new_cannon;
	}
	
	public void AddCoins(int amount, bool affectMissions = true)
    {
		// Caps the gain at the room left: with a balance of 1,999,999,990, adding 50 adds 10, and
		// missions are told 10.
		amount = Mathf.Min (amount, MAXIMUM_BALANCE - coinBalance);

		coinBalance += amount;	

		if (affectMissions) 
		{			
			MissionsControl.Instance.OnCoinsAcquired (amount);
		}
	}

	public void AddLastResort(int amount, bool affectMissions = true)
	{
		lastResortPowerupBalance += amount;	
	}
	
	public bool BuyCannon(string cannon)
    {
		if (cannonInfo.items[cannon].status == BuyStatus.LOCKED)
        {
			int price = cannonInfo.items[cannon].price;
			if (price > coinBalance)
            {
				Debug.Log ("Buy Cannon: Not enough coins");
			}
			else
            {
				coinBalance -= price;
				cannonInfo.items[cannon].status = BuyStatus.UNLOCKED;
				PlayerPrefs.SetInt("unlockCannon_" + cannonInfo.items[cannon].id, 1);

				AcquireItem(cannonInfo.items[cannon]);
			}
		}
		// Returns true when the cannon was already unlocked or equipped, or when the purchase went
		// through. A failed purchase leaves coins and status unchanged.
		return cannonInfo.items[cannon].status != BuyStatus.LOCKED;
	}

	public int GetCannonUpgradeLevel(string cannon)
	{
		return cannonInfo.items[cannon].upgradeLevel;
	}

	public bool BuyCannonUpgrade(string cannon)
	{
		if (cannonInfo.items[cannon].status == BuyStatus.LOCKED)
		{
			Debug.Log("Tried to buy an upgrade for cannon " + cannon + " but the cannon is still locked; ignoring");
			return false;
		}

		int cost = GetCannonUpgradeCost(cannon);

		if (cost == 0)
		{
			Debug.Log("Tried to upgrade cannon " + cannon + " but it is either at max level or has no upgrades; ignoring");
			return false;
		}

		if (cost > coinBalance)
		{
			Debug.Log("Tried to upgrade cannon " + cannon + " but there are not enough coins; ignoring");
			return false;
		}


		coinBalance -= cost;
		
		String key = "cannonUpgradeLevel_" + cannon;
		var item = cannonInfo.items[cannon];
		// Raises the cached level and stores the new value under the same key the constructor
		// reads.
		PlayerPrefs.SetInt( key, ++item.upgradeLevel);

		return true;
	}

	public int GetCannonUpgradeCost(string cannon)
	{
		if (cannonInfo.items[cannon].upgradePrice == 0 || cannonInfo.items[cannon].upgradeLevel >= 3)
			return 0;
		// The cost doubles per level: an upgrade price of 500 costs 500, then 1000, then 2000.
		// From level 3 on it is 0, which BuyCannonUpgrade treats as no upgrade available.
		return (int)(cannonInfo.items[cannon].upgradePrice * Mathf.Pow(2, cannonInfo.items[cannon].upgradeLevel));
	}
	
	public bool BuyLevel(string level)
    {
		if (levelInfo.items[level].status == BuyStatus.LOCKED)
        {
			if (levelInfo.items[level].price > coinBalance)
            {
				Debug.Log ("Buy Level: Not enough coins: "+level);
			}
			else
            {
				coinBalance -= levelInfo.items[level].price;
				levelInfo.items[level].status = BuyStatus.UNLOCKED;
				PlayerPrefs.SetInt("unlockLevel_" + levelInfo.items[level].id, 1);

				// Missions hear only of an actual unlock, not of a level already owned.
				MissionsControl.Instance.OnThemeUnlocked();
			}
		}
		return levelInfo.items[level].status != BuyStatus.LOCKED;
	}

	public bool AllLevelsUnlocked()
    {
		return levelInfo.items.All(level => level.Value.status != BuyStatus.LOCKED);
	}

	public string GetPowerupQueue(int position)
    {
		string result = PlayerPrefs.GetString ("powerupQueue" + position);
		// PlayerPrefs.GetString returns an empty string for a missing key, so an unset or cleared
		// slot reads as null, meaning free.
		if (result == string.Empty)
			return null;
		return result;
	}

	public void SetPowerupQueue(int position, string id)
    {
		PlayerPrefs.SetString ("powerupQueue" + position, id);
	}

	/// <summary>
	/// Fills the lowest free slot below availablePowerupSlots and returns its index, or -1 when
	/// every slot is taken.
	/// </summary>
	public int EnqueuePowerUp(string id)
    {
		for (int i = 0; i < StoreInfo.Get().availablePowerupSlots; i++)
        {
			var q = StoreInfo.Get().GetPowerupQueue(i);
			if (q == null)
            {
				StoreInfo.Get().SetPowerupQueue(i, id);
				return i;
			}
		}
		return -1;
	}

	public void AcquireCannonItem(string id)
    {
		AcquireItem(cannonInfo.items[id]);
	}

	public void AcquirePowerupItem(string id)
	{
		AcquireItem(powerupInfo.items[id]);
	}

	public static bool ItemAcquired(ItemInfo item)
    {
		// When no flag has been stored, this falls back to whether the item is currently UNLOCKED,
		// so an EQUIPPED item without a flag counts as not acquired.
		return PlayerPrefs.GetInt("itemAcquired" + item.id, (item.status == BuyStatus.UNLOCKED) ? 1 : 0) == 1;
	}

	public static void AcquireItem(ItemInfo item)
    {
		// Only sets the flag; the item's status is left unchanged.
		PlayerPrefs.SetInt("itemAcquired" + item.id, 1);
	}

	public int GetPowerupSlotPrice()
    {
		int slots = StoreInfo.Get().availablePowerupSlots;
		int basePrice = StoreInfo.Get().powerupInfo.items["powerup_slot"].price;

		// The multiplier is 2^(slots - 3): with 3 slots the next slot costs the base price, with 4
		// twice that, and with 5 four times.
		int power = (int)Mathf.Pow(2, (slots + 2) - 5);
		return basePrice * power;
	}
}
