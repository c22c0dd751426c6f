using UnityEngine;

// This class implements the Factory Pattern. It controls all that must be configured within an Offer object, facilitating its creation.
public class Offer {

	// The type of offer - Cannon, Upgrade, Powerup, Last Resort or Coin.
	public enum ProductCategory 
	{
		CANNON,
		UPGRADE,
		POWERUP,
		LAST_RESORT,
		COIN
	};

	// The currency the offer will charge for - Coins or Money.
	public enum CurrencyType 
	{ 
		COINS,
		MONEY
	};

	// The type of acquirement - Consumable or Ad hoc.
	public enum AcquirementType 
	{
		CONSUMABLE,
		ADHOC
	};

	#region Instance Variables

	private ProductCategory 	_category;
	private CurrencyType 		_currency;
	private AcquirementType 	_acquirement;
	private float 				_basePrice;
	private float 				_discount;
	private ItemInfo 			_item;

	#endregion

	/// Publics properties:
	public ProductCategory Category { get { return _category; } }
	public CurrencyType Currency { get { return _currency; } }
	public AcquirementType Acquirement { get { return _acquirement; } }
	public float BasePrice { get { return _basePrice; } }
	public float Discount { get { return _discount; } }
	/// <summary>
	/// Discount is a fraction of the base price: base 200 with discount 0.25 costs 150. Discounts
	/// above 1 clamp to 0 rather than going negative.
	/// </summary>
	public float Price { get { return Mathf.Clamp(_basePrice - _discount * _basePrice, 0, float.PositiveInfinity); } }
	public ItemInfo Item { get { return _item; }}

	public Offer() 
	{
		_category = ProductCategory.CANNON;
		_currency = CurrencyType.COINS;
		_acquirement = AcquirementType.CONSUMABLE;
		_basePrice = 0;
		_discount = 0;
	}

	/// <summary>
	/// Setters return this so an offer can be built in one chain, e.g.
	/// Create().SetCategory(...).SetBasePrice(...).
	/// </summary>
	public static Offer Create() {
		return new Offer();
	}

	// These delegate the control of all properties of the Offer to this class, allowing better code privacy and control.
	public Offer SetCategory(ProductCategory category) {
		_category = category;
		return this;
	}

	public Offer SetCurrency(CurrencyType currency) {
		_currency = currency;
		return this;
	}

	public Offer SetAcquirement(AcquirementType acquirement) {
		_acquirement = acquirement;
		return this;
	}

	public Offer SetBasePrice(float basePrice) {
		_basePrice = basePrice;
		return this;
	}

	public Offer SetDiscount(float discount) {
		_discount = discount;
		return this;
	}

	public Offer SetItem(ItemInfo item) {
		_item = item;
		return this;
	}

	/// Creates a new instance of the OfferScreen prefab in the Scene and populate it with this Offer's data.
	/// Returns a reference to the OfferScreen object.
	public OfferScreen Display() 
	{
		// Needs a resource with this exact name and a scene object named "UI"; if either is absent
		// this throws.
		GameObject modal = MonoBehaviour.Instantiate(Resources.Load("UIToolkit (Offer)")) as GameObject;

		GameObject ui = GameObject.Find("UI");

		// Parenting under the UI root places the modal in the existing interface hierarchy.
		modal.transform.parent = ui.transform;

		OfferScreen screen = modal.GetComponent<OfferScreen>();
		screen.Display(this);
		return screen;
	}
}
