using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The game panel responsible for showing an item as an offer.
/// It allows the player to see what they will get for the item price and purchase.
/// </summary>
[RequireComponent(typeof(UIToolkit))]
public partial class OfferScreen : MonoBehaviour 
{
    #region Inspector properties
    /// <summary>
    /// The contained reference for UIToolkit
    /// </summary>
    [HideInInspector]
    public UIToolkit Toolkit;

    /// <summary>
    /// The offer associated with the panel to be displayed
    /// </summary>
    [HideInInspector]
    public Offer Offer;
    /// <summary>
    /// The contained reference for UIToolkit that the 'ButtonFontToolkit' must use
    /// </summary>
    public UIToolkit DimboToolkit;
    /// <summary>
    /// The contained reference for UIToolkit that the 'CannonFontToolkit' must use
    /// </summary>
    public UIToolkit CannonToolkit;
    /// <summary>
    /// The contained reference for UIToolkit that the 'ButtonSpriteToolkit' must use
    /// </summary>
    public UIToolkit ButtonToolkit;
    /// <summary>
    /// The contained reference for UIToolkit that the 'ButtonFontToolkit' must use
    /// </summary>
    public UIToolkit ButtonFontToolkit;
    #endregion

    #region Private variables
    /// <summary>
    /// The text element containing the offer title
    /// </summary>
    private UIText _titleText;
    /// <summary>
    /// The text element containing the offer price
    /// </summary>
    private UIText _priceText;
    /// <summary>
    /// The UI button used to buy the offer
    /// </summary>
    private JiggleButton _buyButton;
    /// <summary>
    /// A contained reference to the '[Global] - Not Enough Coins Screen' game object
    /// </summary>
    private NotEnoughCoinsScreen _notEnoughCoinsScreen;
    #endregion

    #region Private properties
    /// <summary>
    /// Containts a call to the respective Database API to confirm the offer purchase
    /// </summary>
    private Action _onPurchasePossible;
    /// <summary>
    /// The amount of alive offer screens at the moment
    /// </summary>
    private static uint _instanceCounter = 0;
    #endregion

    #region Public events
    /// <summary>
    /// Event for when an offer is sucessfully bought
    /// </summary>
    public static event Action<Offer> OnOfferBought;
    #endregion

    #region Public properties
    /// <summary>
    /// Returns if any offer screen is alive at the moment
    /// </summary>
    public static bool AnyOfferActive { get { return _instanceCounter != 0; } }
    #endregion

    #region Startup
    /// <summary>
    /// Initialize the UIToolkit and increment the instance counter
    /// </summary>
    public void Awake()
    {
        // Every instance is counted in Awake and counted off in OnDestroy, which keeps
        // AnyOfferActive true while any offer screen exists.
        Toolkit = gameObject.GetComponent<UIToolkit>();
        ++_instanceCounter;
        
        // The subscription is static, so it is removed in OnDestroy; otherwise the static event
        // would keep destroyed screens referenced.
        OfferScreen.OnOfferBought += OfferBoughtEvent;
    }

    /// <summary>
    /// Initialize the boudled reference to the Not Enough Coins Screen
    /// </summary>
    public void Start()
    {
        // The first NotEnoughCoinsScreen under the same parent is used, including inactive ones;
        // the call throws if there is none.
        _notEnoughCoinsScreen = gameObject.transform.parent.GetComponentsInChildren<NotEnoughCoinsScreen>(true)[0];
    }
    #endregion
    
    #region Destroy
    /// <summary>
    /// Discount the instance counter
    /// </summary>
    public void OnDestroy()
    {
        OfferScreen.OnOfferBought -= OfferBoughtEvent;

        --_instanceCounter;
    }
    #endregion

    #region Public funcs
    /// <summary>
    /// Public callback for display the canvas resources
    /// </summary>
    /// <param name="offer">The desired offer to be assigned to the current offer panel</param>
    public void Display(Offer offer)
    {
        this.Offer = offer;
        StartCoroutine(DisplayCrt());
    }
    #endregion

    #region Private funcs
    /// <summary>
    /// Applies a UIAniamtion based on a easeIn pattern
    /// </summary>
    /// <param name="obj">The UIObject to be animated</param>
    /// <returns>Returns the applied UIAniamtion</returns>
    private UIAnimation EaseAnim(UIObject obj)
    {
        // Fades an object in from fully transparent to full colour over one second.
        float animationTime = 1f;
        Color fromColor = new Color(0, 0, 0, 0);
        Color toColor = new Color(1, 1, 1, 1);
        Func<float, float> easingFunc = Easing.Linear.easeIn;

        return obj.colorFromTo(animationTime, fromColor, toColor, easingFunc);
    }

    /// <summary>
    /// Apply all visual changes for the interface and call the display methods for its offer account
    /// </summary>
	private IEnumerator DisplayCrt ()
	{
        // Waiting one frame lets Awake and Start finish on every screen first, so
        // _notEnoughCoinsScreen is set before the buy button can be used.
        yield return new WaitForEndOfFrame();

        // Init all toolkits
        ButtonFontToolkit.loadTextureAndPrepareForUse();
        DimboToolkit.loadTextureAndPrepareForUse();
        Toolkit.loadTextureAndPrepareForUse();
        CannonToolkit.loadTextureAndPrepareForUse();
        ButtonToolkit.loadTextureAndPrepareForUse();
        
        // Only ButtonToolkit takes touches while the offer is open; the close and buy buttons both
        // release this block before destroying the screen.
        UIToolkit.BlockTouches(new[] { ButtonToolkit });

        // Init all fonts
        UIFont redFontButton = new UIFont(ButtonFontToolkit, "dimbo_red", "dimbo_red.png");
        UIFont orangeFont = new UIFont(DimboToolkit, "dimbo_orange", "dimbo_orange.png");
        UIFont whiteFont = new UIFont(DimboToolkit, "dimbo_white", "dimbo_white.png");

        // Create background layer
        UISprite overlayBg = Toolkit.addSprite("background.png", 0, 0);
        overlayBg.pixelsFromTopLeft(-8, -8);
        overlayBg.scale = new Vector2(Screen.width / 8f + 2, Screen.height / 8f + 2);

        // Bg dark purple
        UISprite bg = Toolkit.addSprite("getmorecoins_bg.png", 0, 0);
        bg.pixelsFromCenter(0, 0);
        bg.scale = new Vector2(0.6f, 0.75f);

        // Close window button
        JiggleButton closeButton = JiggleButton.create(ButtonToolkit, "but_close.png");
        closeButton.pixelsFromCenter(-88, 115);
        // Destroying the game object runs OnDestroy, which lowers the instance counter and
        // unsubscribes from OnOfferBought.
        closeButton.onActivate += (bt) => 
        {
            Destroy(gameObject);
            UIToolkit.ReleaseTouches();
        };

        // Display the offer title text 
        _titleText = orangeFont.addTextInstance("Magical Placeholder", 0, 0);
        _titleText.kerningScale = 0.7f;
        _titleText.textScale = 0.7f;
        _titleText.updateText();
        _titleText.pixelsFromCenter(-70, 0);

        // Create the buy button
        _buyButton = JiggleButton.create(ButtonToolkit, "but_price.png");
        _buyButton.pixelsFromCenter(78, 0);
        _buyButton.onActivate += (b) => 
        {
            // When touching the buy button
            // If the player has no enough to pay for the offer its triggered the not enough coins screen
            if( Offer.Price > StoreInfo.Get().coinBalance)
            {
                // The shortfall is passed on: for a price of 500 and a balance of 320, the dialog
                // says 180 coins are missing.
                StartCoroutine( _notEnoughCoinsScreen.Show((int) Offer.Price - StoreInfo.Get().coinBalance) );
            }
            // Else all events/callbacks for a succesfull buy are called
            else
            {
                // _onPurchasePossible is set by the category method; if it is still null, the
                // offer is reported as bought without a store call.
                if (_onPurchasePossible != null)
                {
                    _onPurchasePossible();
                }

                if (OnOfferBought != null)
                {
                    OnOfferBought(Offer);
                }

                Destroy(gameObject);
                UIToolkit.ReleaseTouches();
            }
        };

        // Display the buy price in the buy button
        _priceText = redFontButton.addTextInstance("99999", 0, 0);
        _priceText.kerningScale = 0.7f;
        _priceText.textScale = 0.5f;
        _priceText.updateText();
        _priceText.pixelsFromCenter(82, 0, UIyAnchor.Bottom, UIxAnchor.Right);

        // Apply easeIn animation for ease background, close button and buy button
        EaseAnim(bg);
        EaseAnim(closeButton);
        EaseAnim(_buyButton);

        // Call the respective offer display method of its category
        switch (Offer.Category)
        {
            case Offer.ProductCategory.CANNON:
                DisplayCannonOffer(redFontButton, orangeFont, whiteFont);
                break;
            case Offer.ProductCategory.COIN:
                DisplayCoinOffer(redFontButton, orangeFont, whiteFont);
                break;
            case Offer.ProductCategory.LAST_RESORT:
                DisplayLastResortOffer(redFontButton, orangeFont, whiteFont);
                break;
            case Offer.ProductCategory.POWERUP:
                DisplayPowerupOffer(redFontButton, orangeFont, whiteFont);
                break;
            case Offer.ProductCategory.UPGRADE:
                DisplayUpgradeOffer(redFontButton, orangeFont, whiteFont);
                break;
        }
    }

    #region Offer Display Funcs
    /// <summary>
    /// Applies all visual changes for a "cannon" offer/purchase.
    /// </summary>
    /// <param name="redFontButton">The font style for the buy button</param>
    /// <param name="orangeFont">The font style for the offer title</param>
    /// <param name="whiteFont">The font style for the offer description</param>
    private void DisplayCannonOffer(UIFont redFontButton, UIFont orangeFont, UIFont whiteFont)
    {
        // Offer title -> cannon name
        _titleText.text = Offer.Item.name;
        _titleText.updateText();
        EaseAnim(_titleText);

        // Buy button price label -> cannon price
        _priceText.text = Offer.Item.price.ToString();
        _priceText.updateText();
        EaseAnim(_priceText);

        // Create cannon image at center
        UISprite itemImage = CannonToolkit.addSprite(Offer.Item.icon, 0, 0);
        itemImage.pixelsFromCenter(0, 0);
        EaseAnim(itemImage);

        // Create the description text for a cannon
        UIText desc = whiteFont.addTextInstance(Localization.Get("OFFER_SCREEN_CANNON"), 0, 0);
        desc.updateText();
        desc.pixelsFromCenter(46, 0);
        EaseAnim(desc);

        // Configure the method to be called after touch the buy button
        _onPurchasePossible = () => 
        {
            StoreInfo.Get().BuyCannon(Offer.Item.id);
        };
    }

    /// <summary>
    /// Applies all visual changes for a "upgrade" offer/purchase.
    /// </summary>
    /// <param name="redFontButton">The font style for the buy button</param>
    /// <param name="orangeFont">The font style for the offer title</param>
    /// <param name="whiteFont">The font style for the offer description</param>
    private void DisplayUpgradeOffer(UIFont redFontButton, UIFont orangeFont, UIFont whiteFont)
    {
        // Offer title -> upgrade title
        _titleText.text = Localization.Get("OFFER_SCREEN_UPGRADE_TITLE");
        _titleText.updateText();
        EaseAnim(_titleText);

        // Buy button price label -> cannon upgrade price
        _priceText.text = StoreInfo.Get().GetCannonUpgradeCost(Offer.Item.id).ToString();
        _priceText.updateText();
        EaseAnim(_priceText);

        // Create the description text for a cannon upgrade
        UIText desc = whiteFont.addTextInstance(Localization.Get("OFFER_SCREEN_UPGRADE_DESC"), 0, 0);
        desc.updateText();
        desc.pixelsFromCenter(-45, 0);
        EaseAnim(desc);

        // Create the cannon image
        UISprite itemImage = CannonToolkit.addSprite(Offer.Item.icon, 0, 0);
        itemImage.pixelsFromCenter(13, 0);
        EaseAnim(itemImage);

        // Create the upgrade stars 
        UISprite glowImage = null;
        UISprite relatedStar = null;
        UIAnimation lastBackgroundStarAnim = null;

        // Three stars are drawn; star i is lit when the upgrade level is above i, so level 0
        // lights none and the first star glows as the next level.
        for (int i = 0; i < 3; i++)
        {
            // Create background star (always drawn)
            UISprite star = ButtonToolkit.addSprite(StoreInfo.Get().GetCannonUpgradeLevel(Offer.Item.id) > i ? "star_upgrade.png" : "star_off_upgrade.png", 0, 0);
            star.pixelsFromCenter(55, -14 + (i * 14));

            // Check if this star can glow (it is bought but not applied yet)
            if (i == StoreInfo.Get().GetCannonUpgradeLevel(Offer.Item.id))
            {
                // Create a glow hightlight star (drawn with animation above background star)
                glowImage = ButtonToolkit.addSprite("star_upgrade.png", 0, 0);
                glowImage.pixelsFromCenter(55, -14 + (i * 14));
                glowImage.color = new Color(0, 0, 0, 0);
                relatedStar = star;
            }

            // Keeps the last star's fade so the glow starts only after all three stars have
            // appeared.
            lastBackgroundStarAnim = EaseAnim(star);
        }

        // Apply the glow animation (starts after background star get activated and relasted stars animated)
        if (glowImage != null)
        {
            StartCoroutine(GlowSprite(glowImage, relatedStar, lastBackgroundStarAnim));
        }

        // Configure the method to be called after touch the buy button
        _onPurchasePossible = () =>
        {
            StoreInfo.Get().BuyCannonUpgrade(Offer.Item.id);
        };
    }

    /// <summary>
    /// Applies all visual changes for a "coin" offer/purchase: the base price in coins for the
    /// offer price.
    /// </summary>
    /// <param name="redFontButton">The font style for the buy button</param>
    /// <param name="orangeFont">The font style for the offer title</param>
    /// <param name="whiteFont">The font style for the offer description</param>
    private void DisplayCoinOffer(UIFont redFontButton, UIFont orangeFont, UIFont whiteFont)
    {
        // Offer title -> coin offer title
        _titleText.text = Localization.Get("OFFER_SCREEN_COIN_TITLE");
        _titleText.updateText();
        EaseAnim(_titleText);

        // Buy button price label -> offer price
        _priceText.text = ((int) Offer.Price).ToString();
        _priceText.updateText();
        EaseAnim(_priceText);

        // Create the coins image at center
        UISprite itemImage = ButtonToolkit.addSprite("get_more_coins.png", 0, 0);
        itemImage.pixelsFromCenter(0, 0);
        EaseAnim(itemImage);

        // Create the description text for coins
        UIText desc = whiteFont.addTextInstance(Localization.Get("OFFER_SCREEN_COIN"), 0, 0);
        desc.updateText();
        desc.pixelsFromCenter(46, 0);
        EaseAnim(desc);

        // Configure the method to be called after touch the buy button
        _onPurchasePossible = () =>
        {
            StoreInfo.Get().coinBalance -= (int) Offer.Price;
            StoreInfo.Get().AddCoins((int) Offer.BasePrice);
        };
    }

    /// <summary>
    /// Applies all visual changes for a "last resort" offer/purchase.
    /// </summary>
    /// <param name="redFontButton">The font style for the buy button</param>
    /// <param name="orangeFont">The font style for the offer title</param>
    /// <param name="whiteFont">The font style for the offer description</param>
    private void DisplayLastResortOffer(UIFont redFontButton, UIFont orangeFont, UIFont whiteFont)
    {
        // Offer title -> last resort title
        _titleText.text = Localization.Get("OFFER_SCREEN_LAST_RESORT_TITLE");
        _titleText.updateText();
        EaseAnim(_titleText);

        // Buy button price label -> offer price
        _priceText.text = ((int) Offer.Price).ToString();
        _priceText.updateText();
        EaseAnim(_priceText);

        // Create the last resort image at center
        UISprite itemImage = ButtonToolkit.addSprite("lastresort.png", 0, 0);
        itemImage.pixelsFromCenter(0, 0);
        EaseAnim(itemImage);

        // Create the description text for a last resort
        UIText desc = whiteFont.addTextInstance(Localization.Get("OFFER_SCREEN_LAST_RESORT"), 0, 0);
        desc.updateText();
        desc.pixelsFromCenter(46, 0);
        EaseAnim(desc);

        // Configure the method to be called after touch the buy button
        _onPurchasePossible = () =>
        {
            StoreInfo.Get().coinBalance -= (int) Offer.Price;
            StoreInfo.Get().AddLastResort(1);
        };
    }

    /// <summary>
    /// Applies all visual changes for a "power-up" offer/purchase; the power-up goes to the first
    /// free queue slot.
    /// </summary>
    /// <param name="redFontButton">The font style for the buy button</param>
    /// <param name="orangeFont">The font style for the offer title</param>
    /// <param name="whiteFont">The font style for the offer description</param>
    private void DisplayPowerupOffer(UIFont redFontButton, UIFont orangeFont, UIFont whiteFont)
    {
        // Offer title -> power-up name
        _titleText.text = Offer.Item.name;
        _titleText.updateText();
        EaseAnim(_titleText);

        // Buy button price label -> offer price
        _priceText.text = ((int) Offer.Price).ToString();
        _priceText.updateText();
        EaseAnim(_priceText);

        // Create power-up image at center
        UISprite itemImage = ButtonToolkit.addSprite("powerup_icons/" + Offer.Item.icon, 0, 0);
        itemImage.pixelsFromCenter(0, 0);
        EaseAnim(itemImage);

        // Create the description text for a power-up
        UIText desc = whiteFont.addTextInstance(Localization.Get("OFFER_SCREEN_POWERUP"), 0, 0);
        desc.updateText();
        desc.pixelsFromCenter(46, 0);
        EaseAnim(desc);

        // Configure the method to be called after touch the buy button
        _onPurchasePossible = () =>
        {
            for (int iqueue = 0; iqueue < StoreInfo.Get().availablePowerupSlots; iqueue++)
            {
                if (StoreInfo.Get().GetPowerupQueue(iqueue) == null)
                {
                    StoreInfo.Get().coinBalance -= (int) Offer.Price;
                    StoreInfo.Get().SetPowerupQueue(iqueue, Offer.Item.id);

                    // update GC if it's alive
                    if (GameControl.instance != null)
                    {
                        var newPowerup = (GameObject)Instantiate(GameControl.instance.GetPowerupById(Offer.Item.id));
                        GameControl.instance.powerupQueue[iqueue] = newPowerup.GetComponent<PowerupBase>();
                        GameControl.instance.hud.UpdatePowerups(GameControl.instance.powerupQueue);
                    }
                    return;
                }
            }
        };
    }

    /// <summary>
    /// Configure animation for the glow sprite effect on upgrade
    /// </summary>
    /// <param name="sprite">The sprite that will animate the glow effect</param>
    /// <param name="relatedSprite">The sprite that will be animated with a glow effectat the same time</param>
    /// <param name="animToWait">The animation that will trigger this one when competed</param>
    private IEnumerator GlowSprite(UISprite sprite, UISprite relatedSprite, UIAnimation animToWait)
    {
        // Wait for background star be activated and for relasted stars glows to end
        yield return animToWait.chain();

        // Animate the sprite alpha with easeIn
        yield return relatedSprite.colorTo(1f, new Color(0.6f, 0.6f, 0.6f, 0.6f), Easing.Sinusoidal.easeIn).chain();

        // Loops until the screen is destroyed, which stops its coroutines.
        while (true)
        {
            //Animate the fade of the sprite alpha with easeIn and easeOut for always a loop look
            UIAnimation anim = sprite.colorFromTo(0.4f, new Color(0, 0, 0, 0), new Color(0.9f, 0.9f, 0.9f, 0.9f), Easing.Sinusoidal.easeInOut);
            // With autoreverse, each pass fades in over 0.4 seconds and back out again, so the
            // glow pulses.
            anim.autoreverse = true;
            yield return anim.chain();
        }
    }
    #endregion

    #region Offer events
    /// <summary>
    /// Callback for when an offer is sucessfully bought
    /// </summary>
    /// <param name="offer">The bought offer</param>
    private void OfferBoughtEvent(Offer offer)
    {

    }
    #endregion
    #endregion

    /// <summary>
    /// Builds a hashtable describing an offer
    /// </summary>
    /// <param name="offer">The offer to be described</param>
    private static Hashtable BuildOfferHashtable(Offer offer)
    {
        var result = new Hashtable();

        if (offer.Category == Offer.ProductCategory.CANNON)
        {
            // An id such as "big_cannon" becomes "Big Cannon".
            result["Item"] = System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(offer.Item.id.Replace('_', ' '));
        }
        else if (offer.Category == Offer.ProductCategory.UPGRADE)
        {
            // The suffix is added before title casing, with no space before "UpgradeLevel".
            result["Item"] = System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(offer.Item.id.Replace('_', ' ') + "UpgradeLevel" + offer.Item.upgradeLevel);
        }

        // Other categories get only a Price entry.
        result["Price"] = offer.Price;

        return result;
    }
}
