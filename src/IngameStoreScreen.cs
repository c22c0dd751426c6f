/*
 * Runs a two-tab store, one tab for cannons and one for power-ups, drawn with several UIToolkit
 * layers and used either between waves in the game or from the main menu, as chosen by the Ingame
 * flag. init builds every UI object once. It builds a horizontal, paged scroll of cannon cards
 * whose contents are torn down and rebuilt in place by updateCannonUpgradeInterface. It also
 * builds a vertical scroll of power-up rows through buildPowerupList and BuildPowerUpItem. ShowCrt
 * is the entry point: it refreshes cards and rows whose ownership changed, slides the store in,
 * shows an offer, waits until the play or back button clears runDialog, then slides out. Purchases
 * read and write StoreInfo (coins, ownership, slot count, power-up queue), and Update rewrites the
 * balance labels every frame. currentSelectedCannonEntry indexes cannonEntries and is shared by
 * glowCard, shake, switchToTab and the glow helpers, so it must hold a valid card index once the
 * screen is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Parse;
using UnityEngine;
using System.Linq;

public class IngameStoreScreen : MonoBehaviour
{
    /// <summary>
    /// Set in OnEnable and cleared in OnDisable, so other code sees a non-null instance only while
    /// this component is enabled and its object is active.
    /// </summary>
    public static IngameStoreScreen instance = null;
	
	private void OnEnable () 
	{
		instance = this;
	}
	
	private void OnDisable () 
	{
		instance = null;
	}

    /// <summary>
    /// Chooses which of the two hide-sets (cannonsTabHide or powerupsTabHide) switchToTab makes
    /// visible, and which scrollbar OnGUI draws.
    /// </summary>
    private enum Tab
    {
        CANNONS,
        POWERUPS
    }

    // Kept public to allow us to see them on the editor
    public UIToolkit toolkit;
    /// <summary>
    /// The toolkits are separate drawing layers. Each builder picks one per element, for example
    /// fonts from DimboToolkit and card art from CannonsToolkit. init activates DimboToolkit's game
    /// object as its final step.
    /// </summary>
    public UIToolkit DimboToolkit;
    public UIToolkit FadeToolkit;
    public UIToolkit ButtonsToolkit;
    public UIToolkit ButtonsDimboToolkit;
    public UIToolkit TabTextToolkit;
    public UIToolkit CannonsToolkit;
    public UIToolkit StarsToolkit;
    public UIToolkit LockerToolkit;
    public UIToolkit MessageToolkit;
    public UIToolkit DimboMessageToolkit;
    public UIToolkit BackgroundToolkit;
    public UIToolkit PowerUpOverlayToolkit;
    public UIToolkit PowerUpsButtonToolkit;
    public UIToolkit PowerUpsButtonDimboToolkit;
    /// <summary>
    /// Opened by openNotEnoughCoinsScreen with the shortfall in coins; the coin label is refreshed
    /// after its Show coroutine ends.
    /// </summary>
    public NotEnoughCoinsScreen NotEnoughCoinsScreen;
    public UpgradeCannonScreen UpgradeCannonScreen;
    /// <summary>
    /// Opened from the in-game missions button that init creates; the menu layout has no such
    /// button.
    /// </summary>
    public MissionsScreen MissionsScreen;
    public UIToolkit toolkitToDisable;
    /// <summary>
    /// Switches every layout decision between the compact in-game panel and the full-screen menu
    /// store. It also decides whether init unblocks the GUI at once and whether InitUpgradeSection
    /// may batch scroll updates before the slide-in.
    /// </summary>
    public bool Ingame = false;
    /// <summary>
    /// ShowCrt sets this after the slide-in and then waits for it to go false; the play or back
    /// button clears it, and that lets the store close.
    /// </summary>
    private bool runDialog = false;
    /// <summary>
    /// Set by slideIn just before the store itself slides into view, and cleared at the end of
    /// slideOut. While it is false in game mode, InitUpgradeSection skips its begin/end update
    /// calls on the cannon scroll.
    /// </summary>
    private bool ranAnimation = false;
    /// <summary>
    /// Mission level seen when the cards were last checked; ShowCrt re-examines cannon ownership
    /// only when the current level differs.
    /// </summary>
    private int _lastMissionLevel;

    /// <summary>
    /// Used by buyPowerup to tell the player that every available queue slot is already filled.
    /// </summary>
    public MessageScreen messageScreen;
    
    /// <summary>
    /// Compared by switchToTab to skip redundant switches, so it must be changed only through that
    /// method; init forces it to the opposite tab before its first switch.
    /// </summary>
    private Tab currentTab;

    /// <summary>
    /// True until init has finished once; Start and ShowCrt both check it, so whichever runs first
    /// does the build.
    /// </summary>
    private bool needsInit = true;

    /// <summary>
    /// These three fonts are created in init before buildCannonList runs, and the card builders
    /// (InitCannonSection and InitUpgradeSection) use them. Moving the card build earlier would
    /// leave them null.
    /// </summary>
    private UIFont font_text;
    private UIFont font_item_title;
    private UIFont font_button;
    
    // CANNONS TAB
    private UIButton cannonsTab;
    /// <summary>
    /// In menu mode buildCannonList reads this button's touch frame to place the cannon scroll, so
    /// the menu tabs must exist before the cards are built; in game mode it stays null.
    /// </summary>
    private JiggleButton cannonsTabJiggle;
    private UIButton powerupsTab;
    private JiggleButton powerupsTabJiggle;
    
    /// <summary>
    /// In the menu this shows the store title; in game ShowCrt rewrites it on every show with the
    /// next wave number.
    /// </summary>
    private UIText text_wave_title;
    private UIText text_coin_balance;
    private UIText text_last_resort_balance;

    // POWER-UPS TAB
    private JiggleButton purchasePowerupButton;
    private UIText purchasePowerupPriceText;
    /// <summary>
    /// Price label on the slot row. buyPowerup rewrites it after each slot purchase from the
    /// updated StoreInfo slot price.
    /// </summary>
    private UIText slotPriceText;
    /// <summary>
    /// Row object of the slot entry; it is set again on every rebuild that includes that row.
    /// </summary>
    private UIDummy slotPowerupDummy;
    /// <summary>
    /// Item that buyPowerup acts on. Row buy buttons and updatePowerupDescription set it; switching
    /// to the power-ups tab and touching a locked queue icon clear it.
    /// </summary>
    private ItemInfo _selectedItem;
    private UIScrollableVerticalLayout powerupScroll;
    /// <summary>
    /// One element per power-up item, in the order of powerupInfo.items.Values. It is reallocated
    /// by every buildPowerupList call, and the slot item's element is null once all slots are
    /// owned.
    /// </summary>
    private PowerupEntryInfo[] powerupEntries;
    private UISprite selectedPowerupIcon;
    private UIText selectedPowerupTitle;
    /// <summary>
    /// Five slot frames and five queue icons drawn at the same positions; the queue icons sit at
    /// depth 10 above the frames and show either the queued power-up or a lock.
    /// </summary>
    private JiggleButton[] powerupSlots;
    private JiggleButton[] powerupQueue;
    /// <summary>
    /// Row index recorded by a row's buy button just before it calls buyPowerup. buyPowerup uses it
    /// to update that row after a first purchase; it is -1 until a row button is used.
    /// </summary>
    private int currentSelectedPowerupEntry = -1;

    private UIScrollableHorizontalLayout cannonScroll;
    private UISprite cannonScrollFadeLeft;
    private UISprite cannonScrollFadeRight;
    private UISprite cannonSelectionGlow;

    /// <summary>
    /// Index of the equipped card in cannonEntries. It is set while cards are built, when
    /// InitCannonSection meets an EQUIPPED item, and again by equipNewCannon.
    /// </summary>
    private int currentSelectedCannonEntry = -1;
    /// <summary>
    /// Card index for which Update last started the glow tween. ShowCrt resets it to -1 so the next
    /// frame starts the tween again even if the selection did not change.
    /// </summary>
    private int glowingCannonEntry = -1;

    /// <summary>
    /// Objects shown only on the cannons tab; switchToTab sets each one visible or hidden as a
    /// group.
    /// </summary>
    private HashSet<UIObject> cannonsTabHide = new HashSet<UIObject>();
    private HashSet<UIObject> powerupsTabHide = new HashSet<UIObject>();

    // audio
    public AudioClip PlayButtonSound;
    public AudioClip ButtonSound;
    public AudioClip CloseSound;
    public AudioClip UpgradeSound;

    /// <summary>
    /// Starts true so OnGUI ignores scroll input until init (menu) or the end of slideIn (game)
    /// clears it; slideOut sets it again first thing.
    /// </summary>
    private bool blockGui = true;

    /// <summary>
    /// One tilt leg of the card shake lasts 0.05 s and reaches 7.5 degrees. shakeCoroutine plays an
    /// out-and-back tilt each way.
    /// </summary>
    private float shakeDuration = 0.05f;
    private float shakeDegrees = 7.5f;

    /// <summary>
    /// Extra horizontal pixels between the wave-complete text and the store during the in-game
    /// slide; both slideIn and the text placement in init add it.
    /// </summary>
    public int waveCompleteMessageSpacing = 500;

    /// <summary>
    /// Created once in buildCannonList from the cannon_info text asset; InitUpgradeSection reads
    /// the per-level special-shot chances from it by cannon id.
    /// </summary>
    private CannonInfoDb _cannonInfoDb;

    /// <summary>
    /// Cards in the order of cannonInfo.items.Values. A card's index here is also its background's
    /// userData and its page number in cannonScroll.
    /// </summary>
    private List<CannonEntryInfo> cannonEntries;

    /// <summary>
    /// UI objects for one power-up row, all parented to itemRow. Which ones exist depends on the
    /// row type and on whether the item was owned when built, so DestroyPowerupEntry checks each
    /// for null.
    /// </summary>
    private class PowerupEntryInfo
    {
        public ItemInfo item;

        public UIDummy itemRow;
        public UISprite background;
        public UISprite icon;
        public JiggleButton slotButton;
        public UIText priceTag;
        public UIText unlockNowText;
        public UIText descText;
        public UISprite overlay;
        public JiggleButton buyButton;
        public UIText powerUpTitle;
        /// <summary>
        /// Ownership at the time the row was built; ShowCrt rebuilds every row when any row's
        /// current ownership differs from this.
        /// </summary>
        public bool wasAcquired;
    }

    /// <summary>
    /// One cannon card. The background button lives as long as the screen; every other member is
    /// created by InitCannonSection or InitUpgradeSection and removed by the matching destroy
    /// method.
    /// </summary>
    private class CannonEntryInfo
    {
        public ItemInfo item;

        public UISprite background;
        public UISprite backgroundGlow;
        public UISprite icon;
        public UISprite glow;
        public UISprite lockIcon;
        public JiggleButton buyButton;
        public JiggleButton upgradeButton;

        public List<UISprite> stars;
        public List<UISprite> upgradeStars;
        public List<UISprite> upgradeStarsLines;
        public List<UIText> upgradeTextLines;

        public UIText title_text;
        public UIText description_text;
        public UIText price_text;
        public UIText level_text;
        public UIText early_text;
        public UIText upgrade_text;
        public UIText upgrade_price_text;

        public JiggleButton buyUpgradeButton;
        public UIText upgradeTitle;
        public JiggleButton closeUpgradeButton;

        /// <summary>
        /// Colour pulse started by glowCard on backgroundGlow; DestroyCannonSection stops it so no
        /// tween keeps running on a destroyed sprite.
        /// </summary>
        public UIAnimation glowAnim;

        /// <summary>
        /// Ownership when the card was last built; ShowCrt compares it with StoreInfo to rebuild
        /// only cards whose ownership changed.
        /// </summary>
        public bool wasAcquired;

        /// <summary>
        /// The four lists are created here, so the destroy methods can loop over them and clear
        /// them even on a card whose sections were never built.
        /// </summary>
        public CannonEntryInfo()
        {
            stars = new List<UISprite>();
            upgradeStars = new List<UISprite>();
            upgradeStarsLines = new List<UISprite>();
            upgradeTextLines = new List<UIText>();
        }
    }

    /// <summary>
    /// Creates the card scroll, one persistent background button per cannon, and each card's front
    /// face. Every card is built with scroll updates turned off because the whole pass sits between
    /// beginUpdates and endUpdates.
    /// </summary>
    private void buildCannonList()
    {
        // Cards are built only once; later refreshes rebuild each card's contents in place through
        // updateCannonUpgradeInterface.
        if (cannonEntries != null)
            return;

        int screenCenterX = Screen.width / 2;
        int screenCenterY = Screen.height / 2;
        // Multiplier applied to every layout constant below so the same numbers fit low- and
        // high-density screens.
        float pixelDensityX = UIRelative.pixelDensityMultiplier();

        // first, let's build the scrollable list
        cannonScroll = new UIScrollableHorizontalLayout(toolkit, 10);
        cannonScroll.verticalAlignMode = UIAbstractContainer.UIContainerVerticalAlignMode.CENTER;

        // In game the scroll gets a fixed size and is placed relative to the screen centre; in the
        // menu it is centred vertically in the space left below the tab buttons.
        if (Ingame)
        {
            // set up a defined bounding box for this container, and set up its center alignment
            cannonScroll.setSize(315 * pixelDensityX, 224 * pixelDensityX);
            cannonScroll.position = new Vector3(
                screenCenterX - 142 * pixelDensityX, 
                screenCenterY - 100 * pixelDensityX, 
                3);
        }
        else
        {
            cannonScroll.setSize(464 * pixelDensityX, 224 * pixelDensityX);
            // Example: tab bottom at 95 gives top 100; a 640-high screen at density 1 gives bottom
            // 630; center is 100 + 265 = 365, and the scroll's y becomes 365 minus half its
            // height.
            var top = (int)(cannonsTabJiggle.touchFrame.yMax + 5f);
            var bottom = Screen.height - pixelDensityX * 10;
            var center = top + (bottom - top) / 2;
            
            cannonScroll.position = new Vector2(screenCenterX - cannonScroll.width / 2, center - cannonScroll.height / 2);
        }
        
        // The database is built here, so InitUpgradeSection, which reads it, can only run after
        // this line. Card faces built in the loop below use only the front section.
        _cannonInfoDb = new CannonInfoDb((TextAsset) Resources.Load("cannon_info", typeof(TextAsset)));

        // create the left and right fading edges
        Rect cannonsBgRect = toolkit.frameForFilename("cannons_bg.png");
        // Side padding lets the first and last card sit centred in the viewport; it is half the
        // gap between scroll width and card width, and goes negative if the card is wider than the
        // scroll area.
        int sidePadding = (int)((cannonScroll.width - cannonsBgRect.width) / 2f);
        cannonScroll.edgeInsets = new UIEdgeInsets(
            0,
            sidePadding,
            0,
            sidePadding
        );

        // start initialization of card buttons
        cannonScroll.beginUpdates();
        // Store data is the source of every card; a cannon added there gets a card the next time
        // this list is built, and this list is built only once.
        BuyableItemsInfo allCannons = StoreInfo.Get().cannonInfo;

        // build ALL cards, iterate over allCards
        cannonEntries = new List<CannonEntryInfo>();

        var i = 0;
        foreach (ItemInfo item in allCannons.items.Values)
        {
            var background = UIButton.create(toolkit, "cannons_bg.png", "cannons_bg.png", 0);
            // userData holds the card index, which selectCannon, the buy and upgrade buttons and
            // shake all cast back to int to index cannonEntries.
            background.userData = i;
            background.onTouchUpInside += selectCannon;
            background.onTouchUpInside += shake;
            // Plays the button sound from this object's AudioSource on every card touch; the
            // handler chain is selectCannon, then shake, then the sound.
            background.onTouchUpInside += button =>
            {
                GetComponent<AudioSource>().PlayOneShot(ButtonSound);
            };
            // The background is centred on its position, and the scroll lays the cards out one
            // after another horizontally.
            background.centerize();
            cannonScroll.addChild(background);

            var entry = new CannonEntryInfo();
            entry.background = background;
            entry.item = item;
            // Records ownership now so ShowCrt can detect cards that were bought or unlocked
            // elsewhere since this build.
            entry.wasAcquired = StoreInfo.ItemAcquired(entry.item);
            cannonEntries.Add(entry);

            // The entry must already be in cannonEntries here because updateCannonUpgradeInterface
            // looks it up by index i.
            updateCannonUpgradeInterface(i, false, false);
            // Resets glow alpha to opaque on each new card; the equipped card's pulse is started
            // afterwards by init and by Update.
            setGlowVisibility(i, false);
            
            i += 1;
        }
        // build ALL cards

        // all good to go
        cannonScroll.endUpdates();
        cannonScroll.pagingEnabled = true;
        // Page width is the padded content width divided by the card count, so scrollToPage(index)
        // lands one card per page; with 4 cards and 1200 px of content beyond padding each page is
        // 300 px. An empty cannon list would divide by zero.
        cannonScroll.PageSize = (cannonScroll.ContentSize.x - sidePadding * 2) 
            / cannonEntries.Count;
    }

    /// <summary>
    /// Fills the power-up scroll with one row per item. The scroll is created on the first call
    /// only; later calls, after DestroyAllPowerupsEntries has cleared it, repopulate the same
    /// scroll.
    /// </summary>
    private void buildPowerupList()
    {
        int screenCenterX = Screen.width / 2;
        int screenCenterY = Screen.height / 2;
        float pixelDensityX = UIRelative.pixelDensityMultiplier();

        if (powerupScroll == null)
        {
            // elements
            powerupScroll = new UIScrollableVerticalLayout(
                toolkit,
                (int)pixelDensityX * (Ingame ? 28 : 21));
            
            if (Ingame)
            {
                // size
                powerupScroll.setSize(
                    328 * pixelDensityX,
                    151 * pixelDensityX);

                // position
                powerupScroll.position = new Vector2(
                    screenCenterX - 144 * pixelDensityX,
                    screenCenterY - 44 * pixelDensityX);
            }
            else
            {
                // size
                powerupScroll.setSize(
                    464 * pixelDensityX, 
                    Screen.height - pixelDensityX * 10 - (powerupSlots[0].touchFrame.yMax + 4f * pixelDensityX));

                // position
                powerupScroll.pixelsFromBottom(10);
            }
            powerupScroll.depth = 3;
            // The 28-pixel bottom inset leaves room below the last row.
            powerupScroll.edgeInsets = new UIEdgeInsets(0, 0, 28, 0);
        }

        // start initialization of item buttons
        powerupScroll.beginUpdates();

        var store = StoreInfo.Get();
        var powerupInfo = store.powerupInfo;
        UIDummy slotDummy = null;
        
        // Sized to the full item count, even though the slot row may be skipped, so index i always
        // matches an item's position in the enumeration.
        powerupEntries = new PowerupEntryInfo[powerupInfo.items.Count];

        var allPowerups = powerupInfo.items.Values;
        // Fonts are created anew on each build and shared by every row of this build.
        var titleFont = new UIFont(DimboToolkit, "dimbo_red", "dimbo_red.png");
        var descFont = new UIFont(DimboToolkit, "dimbo_white", "dimbo_white.png");
        var pricesFont = new UIFont(PowerUpsButtonDimboToolkit, "dimbo_red", "dimbo_red.png");
        var earlyUnlockFont = new UIFont(PowerUpsButtonDimboToolkit, "dimbo_white", "dimbo_white.png");

        var i = 0;
        foreach (ItemInfo item in allPowerups)
        {
            // A null result means the slot row was skipped; i still advances so the other rows
            // keep their indices.
            slotDummy = BuildPowerUpItem(item, titleFont, descFont, pricesFont, earlyUnlockFont, i);
            if (slotDummy != null)
            {
                powerupScroll.addChild(slotDummy);
            }

            i += 1;
        }
        
        // end initialization of item buttons
        powerupScroll.endUpdates();
    }

	/// <summary>
	/// Screen positions for the OnGUI scrollbars, captured in init: valorX/valorY from the shared
	/// purchase button, valorPUx/valorPUy from a temporary coins button, valorCx from the missions
	/// button, and valorCy from the play/back label.
	/// </summary>
	private float vScrollbarValue;
	private float hScrollbarValue;
	private float valorX;
	private float valorY;
	private float valorPUx;
	private float valorPUy;
	private float valorCx;
	private float valorCy;

	/// <summary>
	/// Scroll input is ignored while blockGui is set, which covers the slide-in and slide-out
	/// animations; any exception during the scrollbar pass is swallowed.
	/// </summary>
	private void OnGUI()
	{
		if(blockGui)
		{
			return;
		}

		try
        {
            
			if(currentTab == Tab.POWERUPS)
			{
				if(Ingame)
				{
					// Vertical scrollbar for the in-game power-up list, anchored near the coins
					// button position, with a thumb size of 10 and a range of 0 to 800.
					vScrollbarValue = GUI.VerticalScrollbar(new Rect(valorPUx - 50,
                    valorPUy + 70, 100, 280), (-powerupScroll.ScrollPosition ), 10.0f, 0.0f, 800f);
					// The scrollbar works in positive units while the layouts scroll toward
					// negative positions, so the value is negated both going in and coming out;
					// the wheel adds 200 per unit of axis, once a frame on the repaint, and keys add
					// 10.
					var scrollPosV = (int)vScrollbarValue * -1;
					var scrollDeltaV = Event.current.type == EventType.Repaint ? (int)(Input.GetAxis("Mouse ScrollWheel") * 200f) : 0;
					// Example: scroll position -300 gives a bar value of 300 and scrollPosV -300;
					// a wheel axis of 0.1 on the repaint pass adds 20, giving -280.
					scrollPosV += scrollDeltaV;
					var controleV = (int)(Input.GetAxis("Vertical") * 10);
					scrollPosV += controleV;
					
					powerupScroll.scrollTo(scrollPosV);
				} else
				{
					// Menu variant of the power-up scrollbar, anchored beside the shared purchase
					// button, with thumb size 20 and range 0 to 520.
					vScrollbarValue = GUI.VerticalScrollbar(new Rect(166 + valorX,
                    valorY - 4, 100, 450), (-powerupScroll.ScrollPosition ), 20.0f, 0.0f, 520f);
					
					var scrollPosV = (int)vScrollbarValue * -1;
					var scrollDeltaV = Event.current.type == EventType.Repaint ? (int)(Input.GetAxis("Mouse ScrollWheel") * 200f) : 0;
					scrollPosV += scrollDeltaV;
					var controleV = (int)(Input.GetAxis("Vertical") * 10);
					scrollPosV += controleV;
					
					powerupScroll.scrollTo(scrollPosV);					
				} 
			}
			else if(currentTab == Tab.CANNONS)
			{
				if(Ingame)
				{
					// In-game horizontal bar for the cards, placed from the missions button x and
					// the play label y, with range 0 to 8300.
					hScrollbarValue = GUI.HorizontalScrollbar(new Rect (valorCx + 70, valorCy,
                    300, 100), (-cannonScroll.ScrollPosition ), 150.0f, 0.0f, 8300f);

					var scrollPosH = (int)hScrollbarValue * -1;
					var scrollDeltaH = Event.current.type == EventType.Repaint ? (int)(Input.GetAxis("Mouse ScrollWheel") * 200f) : 0;
					scrollPosH += scrollDeltaH;
					var controleH = (int)(Input.GetAxis("Horizontal") * 10);
					// Horizontal keys are subtracted so right-arrow moves the content left and
					// shows cards further right.
					scrollPosH -= controleH;
					
					cannonScroll.scrollTo(scrollPosH);
				} else
				{
					// Menu variant placed a quarter of the screen width from the left and 48 px
					// above the bottom, with range 0 to 7800.
					hScrollbarValue = GUI.HorizontalScrollbar(new Rect (Screen.width/4,
                    Screen.height - 48, 600, 100), (-cannonScroll.ScrollPosition ), 150.0f, 0.0f, 7800f);
					var scrollPosH = (int)hScrollbarValue * -1;
					var scrollDeltaH = Event.current.type == EventType.Repaint ? (int)(Input.GetAxis("Mouse ScrollWheel") * 200f) : 0;
					scrollPosH += scrollDeltaH;
					var controleH = (int)(Input.GetAxis("Horizontal") * 10);
					scrollPosH -= controleH;
					cannonScroll.scrollTo(scrollPosH);
				}
			}
        }
        catch(Exception)
        {
        }
    }

    /// <summary>
    /// Builds one row inside a fixed-size dummy: background, slot frame with an icon, title,
    /// description, buy button and, depending on type, a price tag, early-unlock label and overlay.
    /// It stores each part in powerupEntries[i] and returns the row for the caller to add to the
    /// scroll.
    /// </summary>
    private UIDummy BuildPowerUpItem(ItemInfo item, UIFont titleFont, UIFont descFont, UIFont pricesFont, UIFont earlyUnlockFont,int i)
    {
        // Once every slot is bought the slot row is not built at all; its powerupEntries element
        // stays null, which is why later loops check for null entries.
        if (item.id == "powerup_slot" && StoreInfo.Get().availablePowerupSlots >= GameControl.MAX_POWERUP_SLOTS)
            return null;

        // Here the density multiplier is taken as an int, so every size in this method is a whole
        // multiple of the base numbers.
        int pixelDensityX = UIRelative.pixelDensityMultiplier();
        
        powerupEntries[i] = new PowerupEntryInfo();
        powerupEntries[i].item = item;
        powerupEntries[i].wasAcquired = StoreInfo.ItemAcquired(item);

        // Row width differs between the in-game panel (164) and the wider menu layout (295), both
        // scaled by pixel density.
        UIDummy itemRow = Ingame ? new UIDummy(pixelDensityX * 164, pixelDensityX * 28) 
            : new UIDummy(pixelDensityX * 295, pixelDensityX * 28);
        
        powerupEntries[i].itemRow = itemRow;

        // background card
        UISprite background = toolkit.addSprite("powerup_bg_store.png");
        // Every part is parented to itemRow, so the scroll moves the row as one unit and the
        // positioning calls below are relative to it.
        background.parent = itemRow;
        if (!Ingame)
            background.scale = new Vector2(1.4f, 1f);
        else
            background.scale = new Vector2(1f, 1.16f);
        powerupEntries[i].background = background;

        // slot button
        JiggleButton slotButton = JiggleButton.create(toolkit, "powerup_slot.png");
        slotButton.parent = itemRow;

        if (Ingame)
        {
            slotButton.pixelsFromLeft(-2, 30, UIyAnchor.TOP, UIxAnchor.CENTER);
        }
        else
        {
            slotButton.pixelsFromLeft(14, 33, UIyAnchor.CENTER, UIxAnchor.CENTER);
        }
        
        powerupEntries[i].slotButton = slotButton;

        // Items whose icon is the slot frame image get no inner icon; others show their own icon
        // if owned and a lock icon if not.
        if (item.icon != "powerup_slot.png")
        {
            string iconName = "";
            if (StoreInfo.ItemAcquired(item))
                iconName = item.icon;
            else
                iconName = "locked.png";

            UISprite icon_sprite = toolkit.addSprite("powerup_icons/" + iconName);
            icon_sprite.parent = slotButton;
            icon_sprite.scale = 0.9f * Vector2.one;
            icon_sprite.positionCenter();

            powerupEntries[i].icon = icon_sprite;
        }

        // power-up's title
        var powerUpTitle = titleFont.addTextInstance(item.name);
        powerUpTitle.parent = itemRow;
        powerUpTitle.kerningScale = 0.75f;

        if (Ingame)
        {
            powerUpTitle.pixelsFromLeft(12, 55);
        }
        else
        {
            powerUpTitle.pixelsFromLeft(7, 58);
        }

        powerUpTitle.updateText();
        powerupEntries[i].powerUpTitle = powerUpTitle;

        // power-up's description
        string desc = item.description;
        if(!StoreInfo.ItemAcquired(item))
        {
           desc = Localization.Get("INGAME_STORE_POWER_UP_REQUIREMENT");
           // Unacquired power-ups need a preceding item; a null prevItem would throw here.
           desc = desc.Replace("{name}", item.prevItem.name);
        }
        // Text between square brackets is drawn yellow, marking the requirement part of the
        // description.
        var powerUpDesc = descFont.addTextInstance(desc);
        powerUpDesc.ColorizeSection(Color.yellow, '[', ']');
        powerUpDesc.parent = itemRow;
        powerUpDesc.textScale = 0.75f;
        if(Ingame)
            powerUpDesc.lineSpacing = 0.85f;
        powerUpDesc.kerningScale = 0.9f;
        // Wrap widths are 220 in game and 352 in the menu, matching the wider menu row.
        powerUpDesc.lineWrapWidth = 220f * (Ingame ? 1f : 1.6f);
        powerUpDesc.wrapMode = UIText.LineWrapMode.RESTRICT_LINEBREAKS;

        if (Ingame)
        {
            powerUpDesc.pixelsFromLeft(28, 55);
        }
        else
        {
            powerUpDesc.pixelsFromLeft(22, 58);
        }

        powerUpDesc.updateText();
        powerupEntries[i].descText = powerUpDesc;

        // purchase button
        JiggleButton powerupPurchaseButton = JiggleButton.create(
            PowerUpsButtonToolkit,
            "but_price_powerup.png");

        powerupPurchaseButton.parent = itemRow;

        if (Ingame)
        {
            powerupPurchaseButton.pixelsFromRight(4, -122, UIyAnchor.TOP, UIxAnchor.CENTER);
        }
        else
        {
            powerupPurchaseButton.pixelsFromRight(14, -118, UIyAnchor.CENTER, UIxAnchor.CENTER);
        }
        
        // The row's item travels in userData; the activate handler casts it back to ItemInfo to
        // set the selection.
        powerupPurchaseButton.userData = item;
        powerupPurchaseButton.activationSound = ButtonSound;

        // i is captured per call, so each buy button records its own row index for buyPowerup to
        // update.
        powerupPurchaseButton.onActivate += delegate(JiggleButton button)
        {
            _selectedItem = (ItemInfo)button.userData;
            currentSelectedPowerupEntry = i;
            buyPowerup();
        };

        powerupEntries[i].buyButton = powerupPurchaseButton;

        // Regular power-ups get a price tag, an early-unlock label and, if not owned, a dimming
        // overlay; the slot row gets only its own price tag.
        if (item.id != "powerup_slot")
        {
            // update price tag
            var priceTag = pricesFont.addTextInstance(item.price.ToString());
            priceTag.parent = itemRow;
            priceTag.kerningScale = 0.8f;

            if (Ingame)
            {
                priceTag.pixelsFromRight(12, -128, UIyAnchor.TOP, UIxAnchor.CENTER);
            }
            else
            {
                priceTag.pixelsFromRight(18, -128, UIyAnchor.CENTER, UIxAnchor.CENTER);
            }

            priceTag.updateText();

            powerupEntries[i].priceTag = priceTag;

            // unlock now tag
            var unlockNowText = earlyUnlockFont.addTextInstance(Localization.Get("LEVEL_SELECT_EARLY_UNLOCK"));
            unlockNowText.alignMode = UIText.AlignMode.ALIGN_MIDDLE_CENTER;
            unlockNowText.textScale = 0.7f;
            unlockNowText.kerningScale = 1;
            unlockNowText.parent = itemRow;
            // For owned items the label still exists but is hidden by zero scale, so the row holds
            // the same set of objects either way.
            if(StoreInfo.ItemAcquired(item))
                unlockNowText.scale = Vector2.zero;
                
            if (Ingame)
            {
                unlockNowText.pixelsFromRight(-2, -120, UIyAnchor.CENTER, UIxAnchor.CENTER);
            }
            else
            {
                unlockNowText.pixelsFromRight(-5, -118, UIyAnchor.CENTER, UIxAnchor.CENTER);
            }

            unlockNowText.updateText();

            powerupEntries[i].unlockNowText = unlockNowText;

            // overlay
            if (!StoreInfo.ItemAcquired(item))
            {
                // Overlay is the row background drawn again in a separate toolkit and scaled the
                // same way; buyPowerup destroys it on the first purchase.
                UISprite overlay = PowerUpOverlayToolkit.addSprite("powerup_bg_store.png");
                overlay.parent = itemRow;
                if(!Ingame)
                    overlay.scale = new Vector2(1.4f, 1f);
                else
                    overlay.scale = new Vector2(1f, 1.16f);
                
                powerupEntries[i].overlay = overlay;
            }
        }
        else
        {
            // update price tag
            slotPriceText = pricesFont.addTextInstance(StoreInfo.Get().GetPowerupSlotPrice().ToString());
            slotPriceText.parent = itemRow;
            slotPriceText.kerningScale = 0.8f;

            if (Ingame)
            {
                slotPriceText.pixelsFromRight(12, -128, UIyAnchor.TOP, UIxAnchor.CENTER);
            }
            else
            {
                slotPriceText.pixelsFromRight(18, -128, UIyAnchor.CENTER, UIxAnchor.CENTER);
            }

            slotPriceText.updateText();

            // Kept so the row can be removed from the scroll once the last slot is bought.
            slotPowerupDummy = itemRow;
            powerupEntries[i].priceTag = slotPriceText;
        }

        return itemRow;
    }

    /// <summary>
    /// Destroys each row's parts and then empties the scroll. The powerupEntries array is left
    /// holding emptied entries until buildPowerupList replaces it.
    /// </summary>
    private void DestroyAllPowerupsEntries()
    {
       for (var i = 0; i < powerupEntries.Length; i++)
        {
            DestroyPowerupEntry(i);
        }
        powerupScroll.Clear();
    }

    /// <summary>
    /// Null entries (a skipped slot row) are ignored. The row dummy itself is only shrunk to zero
    /// and dropped, while each sprite and text child is destroyed and nulled.
    /// </summary>
    private void DestroyPowerupEntry(int i)
    {
        var powerupEntry = powerupEntries[i];
        if (powerupEntry == null)
            return;

        if (powerupEntry.itemRow != null)
        {
            powerupEntry.itemRow.scale = Vector2.zero;
            powerupEntry.itemRow = null;
        }

        // background card
        if (powerupEntry.background != null)
        {
            powerupEntry.background.scale = Vector2.zero;
            powerupEntry.background.destroy();
            powerupEntry.background = null;
        }

        // icon for the item
        if (powerupEntry.icon != null)
        {
            powerupEntry.icon.scale = Vector2.zero;
            powerupEntry.icon.destroy();
            powerupEntry.icon = null;
        }

        // purchase button
        if (powerupEntry.buyButton != null)
        {
            powerupEntry.buyButton.scale = Vector2.zero;
            powerupEntry.buyButton.destroy();
            powerupEntry.buyButton = null;
        }

        // power-up's description
        if (powerupEntry.descText != null)
        {
            // Text objects are blanked and redrawn before destroy, the same sequence used for
            // every text in this file.
            powerupEntry.descText.text = string.Empty;
            powerupEntry.descText.updateText();
            powerupEntry.descText.destroy();
            powerupEntry.descText = null;
        }

        // overlay
        if (powerupEntry.overlay != null)
        {
            powerupEntry.overlay.scale = Vector2.zero;
            powerupEntry.overlay.destroy();
            powerupEntry.overlay = null;
        }

        // power-up's title
        if (powerupEntry.powerUpTitle != null)
        {
            powerupEntry.powerUpTitle.text = string.Empty;
            powerupEntry.powerUpTitle.updateText();
            powerupEntry.powerUpTitle.destroy();
            powerupEntry.powerUpTitle = null;
        }

        // update price tag
        if (powerupEntry.priceTag != null)
        {
            powerupEntry.priceTag.text = string.Empty;
            powerupEntry.priceTag.updateText();
            powerupEntry.priceTag.destroy();
            powerupEntry.priceTag = null;
        }

        // slot button
        if (powerupEntry.slotButton != null)
        {
            powerupEntry.slotButton.scale = Vector2.zero;
            powerupEntry.slotButton.destroy();
            powerupEntry.slotButton = null;
        }

        // unlock now tag
        if (powerupEntry.unlockNowText != null)
        {
            powerupEntry.unlockNowText.text = string.Empty;
            powerupEntry.unlockNowText.updateText();
            powerupEntry.unlockNowText.destroy();
            powerupEntry.unlockNowText = null;
        }
    }

    /// <summary>
    /// Fills the selected-item panel (icon, upper-case title, price) from the sender's item or from
    /// the current selection, and shows the shared purchase button; it does nothing when nothing is
    /// selected.
    /// </summary>
    private void updatePowerupDescription(JiggleButton sender)
    {
        if (sender != null)
        {
            _selectedItem = (ItemInfo)sender.userData;
        }

        if (_selectedItem == null) return;
        
        // Reuses the single preview sprite by swapping its UV frame to the item's icon in the
        // toolkit atlas.
        selectedPowerupIcon.uvFrame= toolkit.uvRectForFilename("powerup_icons/" + _selectedItem.icon);
        selectedPowerupIcon.visible = true;

        selectedPowerupTitle.text = _selectedItem.name.ToUpper();
        selectedPowerupTitle.updateText();

        purchasePowerupPriceText.text = _selectedItem.price.ToString();
        purchasePowerupPriceText.updateText();

        purchasePowerupButton.visible = true;
        purchasePowerupPriceText.visible = true;
    }

    /// <summary>
    /// Applies one purchase of _selectedItem. Slot items raise the slot count, last_resort items
    /// raise a separate balance, and any other item goes into the first empty queue slot. After
    /// that it deducts coins, handles first-time ownership, saves PlayerPrefs and updates the game
    /// HUD if a game is running.
    /// </summary>
    private void buyPowerup()
    {
        if (_selectedItem == null)
            return;

        // Shortfall passed to the coin screen, e.g. price 300 with 120 coins opens it asking for
        // 180.
        if (_selectedItem.price > StoreInfo.Get().coinBalance)
        {
            // not enough moneys
            StartCoroutine(openNotEnoughCoinsScreen(_selectedItem.price - StoreInfo.Get().coinBalance));
            return;
        }

        if (_selectedItem.id == "powerup_slot")
        {
            if (StoreInfo.Get().availablePowerupSlots < GameControl.MAX_POWERUP_SLOTS)
            {
                // The update batch covers the slot count change and a possible removal of the slot
                // row from the scroll.
                powerupScroll.beginUpdates();
                // The count rises before UpdatePowerupSlots and GetPowerupSlotPrice run, so both
                // already show the new slot.
                StoreInfo.Get().availablePowerupSlots++;

                UpdatePowerupSlots();
                slotPriceText.text = StoreInfo.Get().GetPowerupSlotPrice().ToString();
                slotPriceText.updateText();
                // Shown price is doubled ahead of the rawPrice doubling applied further down in
                // this method.
                purchasePowerupPriceText.text = (_selectedItem.price * 2).ToString();
                purchasePowerupPriceText.updateText();

                // Buying the final slot removes the slot row from the list and hides every child,
                // since the row is not destroyed.
                if (StoreInfo.Get().availablePowerupSlots >= GameControl.MAX_POWERUP_SLOTS)
                {
                    powerupScroll.removeChild(slotPowerupDummy, false);
                    slotPowerupDummy.visible = false;
                    slotPowerupDummy.VisitChildren(
                        delegate (UIObject o)
                        {
                            o.visible = false;
                            o.scale = Vector2.zero;
                        }
                    );
                    purchasePowerupButton.visible = false;
                    purchasePowerupPriceText.visible = false;

                    // After the last slot the shared price label goes back to the undoubled price,
                    // while it and its button stay hidden.
                    purchasePowerupPriceText.text = _selectedItem.price.ToString();
                    purchasePowerupPriceText.updateText();
                }
                powerupScroll.endUpdates();
            }
            else
            {
                Debug.Log("user cannot unlock more powerup slots");
                return;
            }
        }
        else if(_selectedItem.id == "last_resort")
        {
            // Last-resort purchases never enter the queue; they only add one to the stored balance
            // and refresh its label.
            StoreInfo.Get().lastResortPowerupBalance++;
            updateLastResortBalance();
        }
        else
        {
            bool hasOpenQueueSlots = false;

            // equip the powerup in the first slot available
            for (int iqueue = 0; iqueue < StoreInfo.Get().availablePowerupSlots; iqueue++)
            {
                if (StoreInfo.Get().GetPowerupQueue(iqueue) == null)
                {
                    if (_selectedItem.id != "powerup_slot")
                    {
                        StoreInfo.Get().SetPowerupQueue(iqueue, _selectedItem.id);
                    }

                    // update GC if it's alive
                    if (GameControl.instance != null)
                    {
                        // With a game running, a power-up object is instantiated from the matching
                        // prefab and its PowerupBase placed at the same queue index in
                        // GameControl.
                        var prefab = GameControl.instance.GetPowerupById(_selectedItem.id);
                        var newPowerup = (GameObject)Instantiate(prefab);
                        var powerupComponent = newPowerup.GetComponent<PowerupBase>();

                        GameControl.instance.powerupQueue[iqueue] = powerupComponent;
                    }
                    else
                    {
                        if (_selectedItem.id != "powerup_slot")
                        {
                            StoreInfo.Get().SetPowerupQueue(iqueue, _selectedItem.id); 
                        }
                    }

                    // Redraws the queue icons so the newly queued power-up appears at once.
                    UpdatePowerupSlots();
                    hasOpenQueueSlots = true;
                    break;
                }
            }

            if (!hasOpenQueueSlots)
            {
                StartCoroutine(messageScreen.Show(Localization.Get("INGAME_STORE_NO_MORE_SLOTS")));
                Debug.Log("no open slot available");
                return;
            }
        }

        // Coins are deducted only once the item is given: the no-free-slot and max-slot branches
        // above return without a charge.
        StoreInfo.Get().coinBalance -= _selectedItem.price;
        Kongregate.instance.salvaDados();

        // First purchase of an item swaps its locked icon for the real one, removes the
        // early-unlock label and overlay, and shows its real description; these members must
        // exist, which only holds for non-slot rows.
        if (!StoreInfo.ItemAcquired(_selectedItem))
        {
            StoreInfo.AcquireItem(_selectedItem);

            // update power-up entry
            var powerupEntry = powerupEntries[currentSelectedPowerupEntry];

            // icon for the item
            powerupEntry.icon.scale = Vector2.zero;
            powerupEntry.icon.destroy();
            powerupEntry.icon = null;

            var icon = toolkit.addSprite("powerup_icons/" + _selectedItem.icon);
            icon.parent = powerupEntry.slotButton;
            icon.scale = 0.9f * Vector2.one;
            icon.positionCenter();
            powerupEntry.icon = icon;

            // price tag
            powerupEntry.priceTag.text = _selectedItem.price.ToString();
            powerupEntry.priceTag.updateText();

            // unlock now
            powerupEntry.unlockNowText.text = string.Empty;
            powerupEntry.unlockNowText.updateText();
            powerupEntry.unlockNowText.destroy();
            powerupEntry.unlockNowText = null;

            // description
            powerupEntry.descText.text = '[' + _selectedItem.description + ']';
            powerupEntry.descText.updateText();
            powerupEntry.descText.ColorizeSection(Color.white, '[', ']');
            powerupEntry.descText.updateText();

            // overlay
            powerupEntry.overlay.scale = Vector2.zero;
            powerupEntry.overlay.destroy();
            powerupEntry.overlay = null;
            
            // Re-clips the scroll's children after the row's parts were replaced.
            powerupScroll.clipToBounds(true);
        }

        // we need to flush PlayerPrefs, otherwise the new unlock
        // state won't stick
        PlayerPrefs.Save();
        
        // if you've acquired a slot, the prices should double
        if (_selectedItem.id == "powerup_slot")
            _selectedItem.rawPrice *= 2;

        if (GameControl.instance != null)
        {
            // Keeps the in-game HUD's power-up display in step with the queue just changed.
            GameControl.instance.hud.UpdatePowerups(GameControl.instance.powerupQueue);
            GameControl.instance.statsCoinsSpent += _selectedItem.price;
        }

        // Marks the item owned after every purchase, including repeat buys of items that are
        // already owned.
        StoreInfo.AcquireItem(_selectedItem);
    }

    /// <summary>
    /// Built once; needsInit guards against rebuilding every UI object on each Show. Outside the
    /// game the GUI is unblocked right away because no slide-in runs.
    /// </summary>
    private void init()
    {
        if (!Ingame)
            blockGui = false;
            
        if (!needsInit)
        {
            return;
        }
        // Taking the level now means the first ShowCrt skips the cannon refresh unless the level
        // changes between building and showing.
        _lastMissionLevel = MissionsControl.Instance.Level;
        int screenCenterX = Screen.width / 2;
        int screenCenterY = Screen.height / 2;

        int pixelDensityX = UIRelative.pixelDensityMultiplier();

        var font = new UIFont(DimboToolkit, "dimbo_orange", "dimbo_orange.png");
        font_text = new UIFont(DimboToolkit, "dimbo_white", "dimbo_white.png");
        font_item_title = new UIFont(DimboToolkit, "dimbo_red", "dimbo_red.png");
        font_button = new UIFont(ButtonsDimboToolkit, "dimbo_red", "dimbo_red.png");

        // tab buttons
        var font_tabs = new UIFont(ButtonsDimboToolkit, "dimbo_red", "dimbo_red.png");
        
        // Touch offsets applied to the tab buttons' normal and highlighted states; the powerups
        // image uses spriteOffset and the cannons image uses cannonsTabTouchOffsets.
        var spriteOffset = new UIEdgeOffsets(-10 * pixelDensityX, 10 * pixelDensityX, 10 * pixelDensityX, 0);
        var cannonsTabTouchOffsets = new UIEdgeOffsets(10 * pixelDensityX, 10 * pixelDensityX, 10 * pixelDensityX, 0);
        
        // POWER-UPS TAB //
        if (Ingame)
        {
            // Both tab images sit at the same spot; the one whose set is visible covers the other,
            // and touching the visible tab switches to the opposite tab.
            Vector2 backgroundTabOffset = (0.25f) * pixelDensityX  * Vector2.up;
            UISprite backgroundTab2 = BackgroundToolkit.addSprite("background_tab2.png");
            backgroundTab2.pixelsFromCenter(-4, -175);
            backgroundTab2.position -= backgroundTabOffset;

            powerupsTab = UIButton.create(
                BackgroundToolkit,
                "background_tab1.png",
                "background_tab1.png");

            powerupsTab.pixelsFromCenter(-4, -175);
            powerupsTab.position -= backgroundTabOffset;
            powerupsTab.onTouchUpInside += delegate (UIButton sender)
            {
                switchToTab(Tab.CANNONS);
            };
            powerupsTab.onTouchUpInside += button =>
            {
                GetComponent<AudioSource>().PlayOneShot(ButtonSound);
            };
            powerupsTab.normalTouchOffsets = powerupsTab.highlightedTouchOffsets = spriteOffset;

            // CANNONS TAB
            UISprite backgroundTab1 = BackgroundToolkit.addSprite("background_tab1.png");
            backgroundTab1.pixelsFromCenter(-4, -175);
            backgroundTab1.position -= backgroundTabOffset;
            cannonsTab = UIButton.create(BackgroundToolkit, "background_tab2.png", "background_tab2.png");
            cannonsTab.pixelsFromCenter(-4, -175);
            cannonsTab.position -= backgroundTabOffset;
            cannonsTab.onTouchUpInside += delegate (UIButton sender)
            {
                switchToTab(Tab.POWERUPS);
            };
            cannonsTab.onTouchUpInside += button =>
            {
                GetComponent<AudioSource>().PlayOneShot(ButtonSound);
            };
            cannonsTab.normalTouchOffsets = cannonsTab.highlightedTouchOffsets = cannonsTabTouchOffsets;

            // Panel background drawn at depth 1 in the background toolkit, shared by both tabs.
            UISprite background = BackgroundToolkit.addSprite("background_1.png", 0, 0, 1);
            background.pixelsFromCenter(-4, 36);

            // On the cannons tab the first tab image and the cannonsTab button are shown, and
            // touching cannonsTab opens power-ups; on the power-ups tab the other pair is shown,
            // and powerupsTab leads back.
            cannonsTabHide.Add(backgroundTab1);
            cannonsTabHide.Add(cannonsTab);
            powerupsTabHide.Add(powerupsTab);
            powerupsTabHide.Add(backgroundTab2);
        }
        else
		{
			//NOVAS ABAS NO STORE DO MENU
			
			powerupsTabJiggle = JiggleButton.create(ButtonsToolkit, "but_mainmenu_store.png");
			// Menu tabs are two JiggleButtons using the same image, side by side near the top,
			// each labelled with a localized title parented to it.
			powerupsTabJiggle.pixelsFromTop(50, -70);
			powerupsTabJiggle.onActivate += delegate (JiggleButton sender)
			{
				switchToTab(Tab.POWERUPS);
			};
			powerupsTabJiggle.onActivate += button =>
			{
				GetComponent<AudioSource>().PlayOneShot(ButtonSound);
			};
			var powerupsTabText = font_item_title.addTextInstance(Localization.Get("INGAME_STORE_POWERUPS"));
			powerupsTabText.textScale = 0.6f;
			powerupsTabText.kerningScale = 0.7f;
			powerupsTabText.parent = powerupsTabJiggle;
			powerupsTabText.updateText();
			powerupsTabText.pixelsFromCenter(4, 0);
			
			cannonsTabJiggle = JiggleButton.create(ButtonsToolkit, "but_mainmenu_store.png");
			cannonsTabJiggle.pixelsFromTop(50, 70);
			cannonsTabJiggle.onActivate += delegate (JiggleButton sender)
			{
				switchToTab(Tab.CANNONS);
			};
			cannonsTabJiggle.onActivate += button =>
			{
				GetComponent<AudioSource>().PlayOneShot(ButtonSound);
			};
			var cannonsTabText = font_item_title.addTextInstance(Localization.Get("INGAME_STORE_CANNONS"));
			cannonsTabText.textScale = 0.6f;
			cannonsTabText.kerningScale = 0.7f;
			cannonsTabText.parent = cannonsTabJiggle;
			cannonsTabText.updateText();
			cannonsTabText.pixelsFromCenter(4, 0);
		}
        // TAB STUFF //

        // CANNONS TAB (part 2)
        buildCannonList();
        // Called after buildCannonList so currentSelectedCannonEntry has been set from the
        // EQUIPPED card.
        setGlowVisibility(currentSelectedCannonEntry, true);

        // The scroll itself joins the cannons hide-set, so the whole card strip hides on the
        // power-ups tab.
        cannonsTabHide.Add(cannonScroll);

        // POWER-UPS TAB (part 2)
        powerupSlots = new JiggleButton[5];
        powerupQueue = new JiggleButton[5];

        var powerupSlotOffsetX = -66;
        var powerupSlotOffsetY = 44;
        // y * n + x * m + offset
        var powerupSlotRow = -66;
        if (!Ingame)
        {
            powerupSlotOffsetX = 98;
            powerupSlotOffsetY = 46;
            powerupSlotRow = -96;
        }

        for (var i = 0; i < 5; i++)
        {
            powerupSlots[i] = JiggleButton.create(toolkit, "powerup_slot.png", 0, 0);
            powerupSlots[i].centerize();

            if (Ingame)
            {
                powerupSlots[i].pixelsFromCenter(powerupSlotOffsetX, powerupSlotRow + powerupSlotOffsetY * i);
            }
            else
            {
                powerupSlots[i].pixelsFromTop(powerupSlotOffsetX, powerupSlotRow + powerupSlotOffsetY * i);
            }
        }

        for (var i = 0; i < 5; i++)
        {
            // Queue icons start disabled; UpdatePowerupSlots enables only those over locked slots,
            // and their touch handler is ShowSlotUnlockInfo.
            powerupQueue[i] = JiggleButton.create(toolkit, "powerup_icons/locked.png", 0, 0, 10);
            powerupQueue[i].disabled = true;
            powerupQueue[i].centerize();

            if (Ingame)
            {
                powerupQueue[i].pixelsFromCenter(powerupSlotOffsetX, powerupSlotRow + powerupSlotOffsetY * i);
            }
            else
            {
                powerupQueue[i].pixelsFromTop(powerupSlotOffsetX + 4, powerupSlotRow + powerupSlotOffsetY * i);
            }
            
            // When isHD is false the icons move half a unit down and left from the slot frame
            // position.
            if (!UI.instance.isHD)
            {
                powerupQueue[i].position -= new Vector2(0.5f, 0.5f);
            }
            
            powerupQueue[i].onActivate += ShowSlotUnlockInfo;
        }

        // Must follow the slot loop because the menu layout of the power-up scroll reads the first
        // slot frame's touch frame.
        buildPowerupList();

        // description and title for the selected powerup
        selectedPowerupIcon = toolkit.addSprite("powerup_icons/chicken.png", 0, 0, 10);
        selectedPowerupIcon.pixelsFromCenter(-9, 116);
        selectedPowerupIcon.hidden = true;

        selectedPowerupTitle = font_text.addTextInstance(string.Empty);
        selectedPowerupTitle.textScale = 0.75f;
        selectedPowerupTitle.pixelsFromCenter(-9, 164);
        selectedPowerupTitle.lineWrapWidth = 68f;
        selectedPowerupTitle.wrapMode = UIText.LineWrapMode.RESTRICT_LINEBREAKS;
        selectedPowerupTitle.alignMode = UIText.AlignMode.ALIGN_MIDDLE_CENTER;
        selectedPowerupTitle.updateText();

        // In game the shared purchase button sits right of centre; its position is also the anchor
        // for the menu power-up scrollbar.
        purchasePowerupButton = JiggleButton.create(toolkit,
            "but_price.png",
           screenCenterX + 105 * pixelDensityX,
           screenCenterY - 58 * pixelDensityX , 10);

        purchasePowerupButton.onActivate += delegate(JiggleButton button)
        {
            buyPowerup();
        };

        purchasePowerupButton.activationSound = ButtonSound;
        this.valorX = purchasePowerupButton.position.x;
        this.valorY = purchasePowerupButton.position.y;
        // Shows "---" until an item is selected and its price written in.
        purchasePowerupPriceText = font_item_title.addTextInstance("---");
        purchasePowerupPriceText.textScale = 0.6f;
        purchasePowerupPriceText.kerningScale = 0.9f;
        purchasePowerupPriceText.parent = purchasePowerupButton;
        purchasePowerupPriceText.pixelsFromCenter(4, 9);
        purchasePowerupPriceText.updateText();

        // make the POWER-UP components invisible for now
        powerupsTabHide.Add(purchasePowerupButton);
        powerupsTabHide.Add(powerupScroll);
        powerupsTabHide.Add(selectedPowerupIcon);
        powerupsTabHide.Add(selectedPowerupTitle);
        
        foreach (var slot in powerupSlots)
        {
            powerupsTabHide.Add(slot);
        }

        foreach (var queueButton in powerupQueue)
        {
            powerupsTabHide.Add(queueButton);
        }

        // POWER-UPS TAB (part 2)

        // wave number title
        text_wave_title = font.addTextInstance(Localization.Get(Ingame ? "INGAME_STORE_GET_READY" : "MENU_STORE_TITLE"));
        text_wave_title.textScale = (Ingame? 0.65f: 1f);
        text_wave_title.kerningScale = 0.72f;
        text_wave_title.depth = 10;
        if (Ingame)
        {
            text_wave_title.pixelsFromCenter(-122, 16);
        }
        else
        {
            text_wave_title.pixelsFromTop(8);
        }

        if (!Ingame)
        {
            var aboutIcon = toolkit.addSprite("about_icon.png");
            aboutIcon.parent = text_wave_title;
            aboutIcon.pixelsFromLeft(-10, -50);

            var aboutIcon2 = toolkit.addSprite("about_icon2.png");
            aboutIcon2.parent = text_wave_title;
            aboutIcon2.pixelsFromRight(-10, -54);
        }

        //cash display
        UISprite coinMarginSprite = null;
        if (Ingame)
        {
            coinMarginSprite = toolkit.addSprite("moedas.png",
               screenCenterX + 105 * pixelDensityX,
               screenCenterY - 116 * pixelDensityX , 10);
            coinMarginSprite.scale = 0.80f * Vector2.one;
        }
        else
        {
            coinMarginSprite = toolkit.addSprite("moedas.png");
            coinMarginSprite.pixelsFromTopLeft(43, 10);
        }

        // Placeholder text, replaced by updateCoinBalance on every show and every frame.
        text_coin_balance = font_tabs.addTextInstance("12.45m");
        text_coin_balance.textScale = 0.5f;
        text_coin_balance.kerningScale = 0.7f;
        if (Ingame)
        {
            text_coin_balance.pixelsFromCenter(-96, 137, UIyAnchor.CENTER, UIxAnchor.LEFT);
        }
        else
        {
            // In the menu the label is parented to the coin icon and laid out after updateText, so
            // its size is known before anchoring.
            text_coin_balance.parent = coinMarginSprite;
            text_coin_balance.updateText();
            text_coin_balance.pixelsFromBottomRight(-5, 0, UIyAnchor.BOTTOM, UIxAnchor.LEFT);
        }

        //lastresort display
        UISprite resortMarginSprite = null;
        if (Ingame)
        {
            resortMarginSprite = toolkit.addSprite("lastresort.png",
               screenCenterX + 60 * pixelDensityX,
               screenCenterY - 114 * pixelDensityX , 10);
            resortMarginSprite.scale = 0.80f * Vector2.one;
        }
        else
        {
            resortMarginSprite = toolkit.addSprite("lastresort.png");
            resortMarginSprite.pixelsFromTopLeft(72, 20);
        }

        text_last_resort_balance = font_tabs.addTextInstance("12.45m");
        text_last_resort_balance.textScale = 0.5f;
        text_last_resort_balance.kerningScale = 0.7f;
        if (Ingame)
        {
            text_last_resort_balance.pixelsFromCenter(-98, 84, UIyAnchor.CENTER, UIxAnchor.LEFT);
        }
        else
        {
            text_last_resort_balance.parent = resortMarginSprite;
            text_last_resort_balance.updateText();
            text_last_resort_balance.pixelsFromBottomRight(-6, 0, UIyAnchor.BOTTOM, UIxAnchor.LEFT);
        }
        // The last-resort label is redrawn once more in both layouts after its parent and position
        // are set.
        text_last_resort_balance.updateText();

        // get more coins
        JiggleButton getMoreCoins = null;

        if (Ingame)
        {
            getMoreCoins = JiggleButton.create(ButtonsToolkit, "get_more_coins.png",
                screenCenterX + 171 * pixelDensityX,
                screenCenterY - 106 * pixelDensityX , 10);
        }
        else
        {
            getMoreCoins = JiggleButton.create(ButtonsToolkit, "get_more_coins.png");
            getMoreCoins.pixelsFromTopRight(5, 5);
        }
        // The button is centred before its global position is read for the scrollbar anchor.
        getMoreCoins.centerize();

        // A temporary button is placed only to read its on-screen position for the vertical
        // scrollbar and is then destroyed.
        this.valorPUx = getMoreCoins.globalPosition.x;
        this.valorPUy = getMoreCoins.globalPosition.y;
        getMoreCoins.destroy();

        JiggleButton storeButton = null;
        JiggleButton missionsButton = null;


        if (Ingame)
        {
            storeButton = JiggleButton.create(ButtonsToolkit, "play.png",
                                              screenCenterX + 130 * pixelDensityX,
                                              screenCenterY + 106 * pixelDensityX, 10);

            missionsButton = JiggleButton.create(ButtonsToolkit, "but_missions.png",
                                                screenCenterX - 144 * pixelDensityX,
                                                screenCenterY + 106 * pixelDensityX, 10);

            // Each activation starts the missions screen coroutine with false as its argument.
            missionsButton.onActivate += bt => StartCoroutine(MissionsScreen.Show(false));

            // The in-game card scrollbar's x is taken 50 px right of the missions button.
            valorCx = missionsButton.globalPosition.x + 50f;

            var storeMissionsButtonText = font_tabs.addTextInstance(Localization.Get("MISSIONS"));
            storeMissionsButtonText.kerningScale = 0.8f;
            storeMissionsButtonText.textScale = 0.8f;
            storeMissionsButtonText.alignMode = UIText.AlignMode.ALIGN_MIDDLE_CENTER;
            storeMissionsButtonText.updateText();
            storeMissionsButtonText.parent = missionsButton;
            storeMissionsButtonText.pixelsFromCenter(4, 0, UIyAnchor.CENTER, UIxAnchor.CENTER);
        }
        else
        {
            storeButton = JiggleButton.create(ButtonsToolkit, "back.png");
            storeButton.pixelsFromTopLeft(5, 5);
        }

        storeButton.centerize();
        // TOP RIGHT PLAY BUTTON
        storeButton.onActivate += delegate (JiggleButton sender)
        {
            runDialog = false;
            if (GameControl.instance == null)
            {
                gameObject.transform.parent.GetComponent<UIBundleGroup>().SwitchTo("MainMenu");
            }
        };

        storeButton.activationSound = PlayButtonSound;

        // The label depends on whether a game is running, not on Ingame, and it is chosen once at
        // build time.
        var storeButtonText = font_tabs.addTextInstance(Localization.Get(GameControl.instance == null ? "BACK" : "PLAY"));
        storeButtonText.kerningScale = 0.8f;
        storeButtonText.textScale = Ingame? 1f: 0.65f;
        storeButtonText.alignMode = UIText.AlignMode.ALIGN_MIDDLE_CENTER;
        storeButtonText.updateText();
        storeButtonText.parent = storeButton;
        if (Ingame)
        {
            storeButtonText.pixelsFromCenter(8, -8);
        }
        else
        {
            storeButtonText.pixelsFromCenter(4, 4);
        }
        
        // The in-game card scrollbar's y comes from this label's global position.
        this.valorCy = storeButtonText.globalPosition.y;

        var waveCompleteText = font.addTextInstance(Localization.Get("INGAME_STORE_WAVE_COMPLETE"));
        waveCompleteText.kerningScale = 0.85f;
        // updateText runs first so width and height are current for the centring below. Example:
        // with a 1024-wide screen and spacing 500 the text centre is at x 2036, and the first
        // slide ends at offset -1524, which brings it to 512, the screen centre.
        waveCompleteText.updateText();
        // Placed one and a half screens right plus the spacing; slideIn moves the toolkit left so
        // this text passes through view before the store slides in.
        waveCompleteText.position = new Vector2(
            (Screen.width * 1.5f + waveCompleteMessageSpacing) - waveCompleteText.width / 2,
            (Screen.height * 0.5f) - waveCompleteText.height / 2);

        // currentTab is forced to the other tab first because switchToTab returns early when the
        // requested tab already matches, and the visibility sets would never be applied on first
        // build.
        currentTab = Tab.POWERUPS; // just so switchToTab doesn't do nothing
        switchToTab(Tab.CANNONS);
        
        if (Ingame)
        {
            // Tabs
            var tabFont = new UIFont(TabTextToolkit, "dimbo_red", "dimbo_red.png");
            var powerupsText = tabFont.addTextInstance(Localization.Get("INGAME_STORE_POWERUPS"));
            powerupsText.textScale = 0.6f;
            powerupsText.kerningScale = 0.8f;
            powerupsText.updateText();

            // The second tab label is offset 130 density px along the line from the first.
            var cannonsText = tabFont.addTextInstance(Localization.Get("INGAME_STORE_CANNONS"), pixelDensityX * 130, 0);
            cannonsText.textScale = 0.6f;
            cannonsText.kerningScale = 0.8f;
            cannonsText.updateText();

            // The tab label toolkit is turned 90 degrees about z and shifted so the two labels run
            // along the vertical tab images.
            var posX = (Screen.width / 2) - (pixelDensityX * 190);
            var posY = -Screen.height / 2 - 120 * pixelDensityX;
            TabTextToolkit.transform.localPosition = new Vector3(posX, posY, -2);
            TabTextToolkit.transform.localEulerAngles = new Vector3(0, 0, 90);
        }

        // Left inactive after building; ShowCrt activates it when the store opens.
        gameObject.SetActive(false);

        needsInit = false;

        // Enabled even in game mode, although the store object itself was deactivated just above.
        DimboToolkit.gameObject.SetActive(true);
    }

    /// <summary>
    /// Waits for the coin screen to finish, then refreshes the coin label so any coins gained there
    /// appear at once.
    /// </summary>
    private IEnumerator openNotEnoughCoinsScreen(int coinsRequired)
    {
        yield return StartCoroutine(NotEnoughCoinsScreen.Show(coinsRequired));
        updateCoinBalance();
    }

    /// <summary>
    /// Shows one hide-set and hides the other, then prepares the chosen tab. forced skips the
    /// same-tab check so callers can re-apply visibility.
    /// </summary>
    private void switchToTab(Tab tab, bool forced = false)
    {
        if (currentTab == tab && !forced)
            return;

        // The two sets are separate, so an object added to both would end up with the visibility
        // set by the cannons loop.
        foreach (var o in powerupsTabHide)
        {
            o.visible = (tab == Tab.POWERUPS);
        }

        foreach (var o in cannonsTabHide)
        {
            o.visible = (tab == Tab.CANNONS);
        }

        // Opening power-ups clears the selection and its preview panel and redraws the slot icons
        // from StoreInfo.
        if (tab == Tab.POWERUPS)
        {
            // deselect card
            _selectedItem = null;
            purchasePowerupButton.visible = false;
            purchasePowerupPriceText.visible = false;
            selectedPowerupIcon.visible = false;
            selectedPowerupTitle.text = string.Empty;
            selectedPowerupTitle.updateText();

            UpdatePowerupSlots();
        }
        else if (tab == Tab.CANNONS)
        {
            // Opening cannons scrolls to the equipped card over 0.4 s, which requires
            // currentSelectedCannonEntry to be a valid page.
            cannonScroll.scrollToPage(currentSelectedCannonEntry, 0.4f);
        }

        currentTab = tab;
    }

    /// <summary>
    /// Forwards to InitCannonSection.
    /// </summary>
    private void InitCard(CannonEntryInfo c)
    {
        // THIS FUNCTION IS NOW OBSOLETE
        InitCannonSection(c);
    }

    /// <summary>
    /// Builds a card's front face as children of its background: art, cannon image and glow copy,
    /// title, description, buy or upgrade button, lock for VOID cards, and either the unlock texts
    /// or three level stars.
    /// </summary>
    private void InitCannonSection(CannonEntryInfo c)
    {
        // background
        var bg = toolkit.addSprite("cannons_bg.png");
        bg.parent = c.background;
        bg.pixelsFromCenter(0, 0);
        bg.centerize();
        c.backgroundGlow = bg;
        // Owned, usable cards draw at full brightness, others are dimmed to 70%.
        if (StoreInfo.ItemAcquired(c.item) && c.item.status != BuyStatus.VOID)
        {
            c.background.color = c.backgroundGlow.color = new Color(1f, 1f, 1f, 1f);
        }
        else
        {
            c.background.color = c.backgroundGlow.color = new Color(0.7f, 0.7f, 0.7f, 1f);
        }

        // cannon image
        UISprite cannonImage = CannonsToolkit.addSprite(c.item.icon, 0, 0, 5);
        cannonImage.parent = c.background;
        cannonImage.pixelsFromTop(28);
        cannonImage.centerize();
        c.icon = cannonImage;

        // The second copy of the cannon image is the glow that setGlowVisibility resets and that
        // selectCannon shakes.
        var cannonGlow = CannonsToolkit.addSprite(c.item.icon, 0, 0, 5);
        cannonGlow.parent = c.background;
        cannonGlow.pixelsFromTop(28);
        cannonGlow.centerize();
        c.glow = cannonGlow;

        // cannon's title
        var title = font_item_title.addTextInstance(c.item.name);
        title.textScale = 0.5f;
        title.kerningScale = 0.7f;
        title.parent = c.background;
        title.pixelsFromTop(36, -74, UIyAnchor.BOTTOM, UIxAnchor.LEFT);
        title.updateText();
        c.title_text = title;

        // cannon's description
        var desc = font_text.addTextInstance(c.item.technicalDescription);
        desc.textScale = 0.7f;
        desc.lineWrapWidth = 172f;
        desc.wrapMode = UIText.LineWrapMode.RESTRICT_LINEBREAKS;
        desc.alignMode = UIText.AlignMode.ALIGN_MIDDLE_CENTER;
        desc.parent = c.background;

        if (StoreInfo.ItemAcquired(c.item) && c.item.status != BuyStatus.VOID)
        {
            desc.text = c.item.description;
            desc.updateText();
        }
        
        // VOID cards place the description higher (106 from the bottom against 76) to leave room
        // for the lock and the early-unlock text.
        if (c.item.status == BuyStatus.VOID)
        {
            desc.pixelsFromBottom(106, 2, UIyAnchor.TOP, UIxAnchor.CENTER);
        }
        else
        {
            desc.pixelsFromBottom(76, 2, UIyAnchor.TOP, UIxAnchor.CENTER);
        }
        desc.updateText();
        
        c.description_text = desc;

        // The equipped cannon's card index becomes the selection, so the glow, scrolling and shake
        // target it; if no card is EQUIPPED it stays -1 and later indexing with it fails.
        if (c.item.status == BuyStatus.EQUIPPED)
        {
            currentSelectedCannonEntry = (int)c.background.userData;
        }

        // Base offset from the card bottom; buttons, price, level and unlock texts are placed
        // relative to it.
        var buttonY = 30;

        // Checking lockIcon for null prevents a second lock; DestroyCannonSection nulls it, so
        // each rebuild adds exactly one.
        if (c.item.status == BuyStatus.VOID && c.lockIcon == null)
        {
            c.background.color = c.icon.color = new Color(0.7f, 0.7f, 0.7f);
            c.lockIcon = LockerToolkit.addSprite("locker.png");
            c.lockIcon.parent = c.background;
            c.lockIcon.pixelsFromCenter(-36, 0);
        }
        
        // VOID or unowned cards get a buy button; owned cards below upgrade level 3 get an upgrade
        // button; at level 3 neither appears.
        if (!StoreInfo.ItemAcquired(c.item) || c.item.status == BuyStatus.VOID)
        {
            // buy button

            c.buyButton = JiggleButton.create(toolkit, "but_price_powerup.png");
            c.buyButton.activationSound = ButtonSound;
            c.buyButton.onActivate += buyOrEquipCannon;
            c.buyButton.parent = c.background;
            c.buyButton.centerize();
            c.buyButton.pixelsFromBottom(buttonY, 0, UIyAnchor.CENTER, UIxAnchor.CENTER);
            // The card index is copied to the button so buyOrEquipCannon can find the card.
            c.buyButton.userData = (int)c.background.userData;

            // price tag
            c.price_text = font_item_title.addTextInstance(c.item.price.ToString());
            c.price_text.userData = c;
            c.price_text.textScale = 0.45f;
            c.price_text.kerningScale = 0.9f;
            c.price_text.parent = c.background;
            c.price_text.pixelsFromBottom(buttonY - 3, 8, UIyAnchor.CENTER, UIxAnchor.CENTER);
            c.price_text.updateText();
        }
        else if (c.item.status != BuyStatus.VOID && c.item.upgradeLevel < 3)
        {
            // upgrade button
            c.upgradeButton = JiggleButton.create(ButtonsToolkit, "but_price.png");
            c.upgradeButton.activationSound = ButtonSound;
            var entry = c;
            // The handler reopens this card with its upgrade face; entry is the card captured for
            // the handler.
            c.upgradeButton.onActivate += b => updateCannonUpgradeInterface((int)entry.background.userData, true, true);
            c.upgradeButton.parent = c.background;
            c.upgradeButton.pixelsFromBottom(buttonY, 0, UIyAnchor.CENTER, UIxAnchor.CENTER);
            c.upgradeButton.userData = (int)c.background.userData;

            // price tag
            c.upgrade_text = font_item_title.addTextInstance(Localization.Get("UPGRADE"));
            c.upgrade_text.parent = c.background;
            c.upgrade_text.textScale = 0.4f;
            c.upgrade_text.kerningScale = 0.8f;
            c.upgrade_text.pixelsFromBottom(buttonY - 12);
            c.upgrade_text.updateText();
        }

        // Unowned cards show the level requirement and early-unlock text; owned VOID cards show
        // only the early-unlock text; owned, usable cards show stars.
        if (!StoreInfo.ItemAcquired(c.item))
        {
            var level = font_item_title.addTextInstance(Localization.Get("INGAME_STORE_CANNON_LEVEL_REQUIREMENT")
                .Replace("{level}", c.item.levelRequirement.ToString())
            );
            level.alignMode = UIText.AlignMode.ALIGN_MIDDLE_CENTER;
            level.textScale = 0.4f;
            level.kerningScale = 0.7f;
            level.parent = c.background;
            level.pixelsFromBottom(buttonY + 77, 0);
            level.updateText();
            c.level_text = level;

            var earlyUnlockText = font_text.addTextInstance(Localization.Get("LEVEL_SELECT_EARLY_UNLOCK"));
            earlyUnlockText.alignMode = UIText.AlignMode.ALIGN_MIDDLE_CENTER;
            earlyUnlockText.textScale = 0.7f;
            earlyUnlockText.kerningScale = 1;
            earlyUnlockText.parent = c.background;
            earlyUnlockText.pixelsFromBottom(buttonY + 14, 0);
            earlyUnlockText.updateText();
            c.early_text = earlyUnlockText;
        }
        else if (c.item.status == BuyStatus.VOID)
        {
            var earlyUnlockText = font_text.addTextInstance(Localization.Get("LEVEL_SELECT_EARLY_UNLOCK"));
            earlyUnlockText.alignMode = UIText.AlignMode.ALIGN_MIDDLE_CENTER;
            earlyUnlockText.textScale = 0.7f;
            earlyUnlockText.kerningScale = 1;
            earlyUnlockText.parent = c.background;
            earlyUnlockText.pixelsFromBottom(buttonY + 14, 0);
            earlyUnlockText.updateText();
            c.early_text = earlyUnlockText;
        }
        else if (StoreInfo.ItemAcquired(c.item) && c.item.status != BuyStatus.VOID)
        {
            // 3 upgrade stars
            for (var i = 0; i < 3; i++)
            {
                // Star i is lit when the upgrade level exceeds i. Example: level 2 gives on, on,
                // off.
                var star = StarsToolkit.addSprite(c.item.upgradeLevel > i ? "star_on.png" : "star_off.png");
                star.parent = c.background;
                // The three stars sit at offsets -26, 0 and 26 along the card.
                star.pixelsFromCenter(20, (i - 1) * 26);
                c.stars.Add(star);
            }
        }
    }

    /// <summary>
    /// Builds a card's back face: close button, three rows each with a star pattern and a localized
    /// special-shot chance, a title, a buy-upgrade button with cost while below level 3, and stars
    /// for the current level.
    /// </summary>
    private void InitUpgradeSection(CannonEntryInfo c)
    {
        // Scroll updates are batched only once the slide-in has finished or in the menu; during
        // the opening animation the scroll is not relaid.
        if (ranAnimation || !Ingame)
        {
            cannonScroll.beginUpdates();
        }
        //// upgrade functions

        var buttonY = 30;
        // X button
        c.closeUpgradeButton = JiggleButton.create(ButtonsToolkit, "close_upgrade.png");
        c.closeUpgradeButton.activationSound = CloseSound;
        c.closeUpgradeButton.parent = c.background;
        c.closeUpgradeButton.pixelsFromTopRight(-8, -8);
        // Closing rebuilds the front face and scrolls back to this card.
        c.closeUpgradeButton.onActivate += b => updateCannonUpgradeInterface((int)c.background.userData, false, true);

        // Layout constants for the three rows: star grid start, text anchor, and step between
        // stars (pulaY) and rows (pulaX).
        var stellasX = -40;
        var stellasY = 20;
        var empX = 72;
        var empY = -46;
        var pulaY = 16;
        var pulaX = 36;

        for (var p = 0; p < 3; p++)
        {
            // 9 upgrade stars
            for (var i = 0; i < 3; i++)
            {
                // Row p lights p+1 stars, so the three rows show upgrade levels 1, 2 and 3.
                var star = StarsToolkit.addSprite(i < (p + 1) ? "star_upgrade.png" : "star_off_upgrade.png");
                star.parent = c.background;
                // Example: row 1, star 2 sits at x -40 + 36 = -4 and y 20 + 32 = 52.
                star.pixelsFromLeft(stellasX + p * pulaX, stellasY + i * pulaY);
                c.upgradeStarsLines.Add(star);
            }

            // update text
            var lines = Localization.Get("INGAME_STORE_CANNON_UPGRADE_LINE_TEXT");
            // The line template gets the cannon's special shot name and the chance for level p+1.
            lines = lines.Replace("%shot_name%", c.item.specialShotName);
            // specialChanceByLevel needs at least three entries for this cannon id.
            lines = lines.Replace("%chance%", _cannonInfoDb.items[c.item.id]
                .specialChanceByLevel[p] + "%");

            var upgradeText = font_text.addTextInstance(lines);
            upgradeText.parent = c.background;
            upgradeText.ColorizeSection(Color.yellow, '{', '}');
            upgradeText.textScale = 0.68f;
            upgradeText.kerningScale = 0.9f;
            upgradeText.lineWrapWidth = 130f;
            upgradeText.wrapMode = UIText.LineWrapMode.RESTRICT_LINEBREAKS;
            // Text rows are 36 px apart, matching the star rows, each starting at -46 on one axis
            // and 72 on the other.
            upgradeText.pixelsFromLeft(empY + (pulaX * p), empX, UIyAnchor.TOP, UIxAnchor.LEFT);
            upgradeText.updateText();

            c.upgradeTextLines.Add(upgradeText);
        }


        // title
        c.upgradeTitle = font_item_title.addTextInstance(Localization.Get("INGAME_STORE_CANNON_UPGRADE_TITLE"));
        c.upgradeTitle.parent = c.background;
        c.upgradeTitle.textScale = 0.5f;
        c.upgradeTitle.kerningScale = 0.7f;
        c.upgradeTitle.pixelsFromTop(12);
        c.upgradeTitle.updateText();

        // get until it ain't possible to upgrade no more
        if (c.item.upgradeLevel < 3)
        {
            // buy button
            c.buyUpgradeButton = JiggleButton.create(ButtonsToolkit, "but_price_powerup.png");
            c.buyUpgradeButton.parent = c.background;
            c.buyUpgradeButton.pixelsFromBottom(buttonY, 0, UIyAnchor.CENTER, UIxAnchor.CENTER);
            c.buyUpgradeButton.onActivate += upgradeCannon;
            c.buyUpgradeButton.userData = (int)c.background.userData;
            
            // price tag
            c.upgrade_price_text = font_button.addTextInstance(StoreInfo.Get().GetCannonUpgradeCost(c.item.id).ToString());
            c.upgrade_price_text.parent = c.background;
            c.upgrade_price_text.textScale = 0.5f;
            c.upgrade_price_text.kerningScale = 0.8f;
            c.upgrade_price_text.updateText();
            c.upgrade_price_text.pixelsFromBottom(buttonY - 15, 8);
        }

        // upgrade stars
        for (var i = 0; i < 3; i++)
        {
            var star = StarsToolkit.addSprite(c.item.upgradeLevel > i ? "star_on.png" : "star_off.png");
            star.parent = c.background;
            star.pixelsFromCenter(-64, (i - 1) * 26);
            c.upgradeStars.Add(star);
        }

        // upgrade functions
        if (ranAnimation || !Ingame)
        {
            // The second begin/end pair after closing the batch makes the scroll lay out once
            // more.
            cannonScroll.endUpdates();
            cannonScroll.beginUpdates();
            cannonScroll.endUpdates();
        }
    }

    /// <summary>
    /// Removes every front-face object of a card, checking each for null so it is safe on a card
    /// already showing its back face.
    /// </summary>
    private void DestroyCannonSection(CannonEntryInfo c)
    {
        // cannon icon
        if (c.icon != null)
        {
            c.icon.scale = Vector2.zero;
            c.icon.destroy();
            c.icon = null;
        }

        // cannon glow
        if (c.glow != null)
        {
            c.glow.scale = Vector2.zero;
            c.glow.destroy();
            c.glow = null;
        }

        // The pulse tween is stopped here; glowCard also holds a reference to it and checks
        // whether it is still running.
        if (c.glowAnim != null)
        {
            c.glowAnim.stop();
            c.glowAnim = null;
        }

        // background glow
        if (c.backgroundGlow != null)
        {
            c.backgroundGlow.scale = Vector2.zero;
            c.backgroundGlow.destroy();
            c.backgroundGlow = null;
        }

        // title
        if (c.title_text != null)
        {
            c.title_text.text = string.Empty;
            c.title_text.updateText();
            c.title_text.destroy();
        }

        // upgrade button
        if (c.upgradeButton != null)
        {
            c.upgradeButton.scale = Vector2.zero;
            c.upgradeButton.destroy();
            c.upgradeButton = null;
        }

        // upgrade stars
        for (var i = 0; i < c.stars.Count; i++)
        {
            if (c.stars[i] != null)
            {
                c.stars[i].scale = Vector2.zero;
                c.stars[i].destroy();
            }
        }
        
        if (c.stars != null)
        {
            c.stars.Clear();
        }

        // desc text
        if (c.description_text != null)
        {
            c.description_text.text = string.Empty;
            c.description_text.updateText();
            c.description_text.destroy();
        }

        // upgrade text
        if (c.upgrade_text != null)
        {
            c.upgrade_text.text = string.Empty;
            c.upgrade_text.updateText();
            c.upgrade_text.destroy();
            c.upgrade_text = null;
        }

        // price text
        if (c.price_text != null)
        {
            c.price_text.text = string.Empty;
            c.price_text.scale = Vector2.zero;
            c.price_text.updateText();
            c.price_text.destroy();
            c.price_text = null;
        }

        // locker icon
        if (c.lockIcon != null)
        {
            c.lockIcon.scale = Vector2.zero;
            c.lockIcon.destroy();
            c.lockIcon = null;
        }

        // buy button
        if (c.buyButton != null)
        {
            c.buyButton.scale = Vector2.zero;
            c.buyButton.destroy();
            c.buyButton = null;
        }

        // level text
        if (c.level_text != null)
        {
            c.level_text.text = string.Empty;
            c.level_text.updateText();
            c.level_text.destroy();
            c.level_text = null;
        }

        if (c.early_text != null)
        {
            c.early_text.text = string.Empty;
            c.early_text.updateText();
            c.early_text.destroy();
            c.early_text = null;
        }
    }

    /// <summary>
    /// Removes every back-face object of a card; lists are emptied and single objects nulled so
    /// InitUpgradeSection can rebuild cleanly.
    /// </summary>
    private void DestroyUpgradeSection(CannonEntryInfo c)
    {
        // upgrade stars
        if (c.upgradeStars != null)
        {
            for (var i = 0; i < c.upgradeStars.Count; i++)
            {
                if (c.upgradeStars[i] != null)
                {
                    c.upgradeStars[i].scale = Vector2.zero;
                    c.upgradeStars[i].destroy();
                }
            }
        }

        // upgradeStars is created in the constructor, so it is cleared here without a null check.
        c.upgradeStars.Clear();

        // upgrade text lines
        for (var i = 0; i < c.upgradeTextLines.Count; i++)
        {
            if(c.upgradeTextLines[i] != null)
            {
                c.upgradeTextLines[i].text = string.Empty;
                c.upgradeTextLines[i].updateText();
                c.upgradeTextLines[i].destroy();
            }
        }

        if(c.upgradeTextLines != null)
        {
            c.upgradeTextLines.Clear();
        }

        // upgradeStarsLines stars
        for (var i = 0; i < c.upgradeStarsLines.Count; i++)
        {
            if (c.upgradeStarsLines[i] != null)
            {
                c.upgradeStarsLines[i].scale = Vector2.zero;
                c.upgradeStarsLines[i].destroy();
            }
        }
        
        if (c.upgradeStarsLines != null)
        {
            c.upgradeStarsLines.Clear();
        }

        // title
        if (c.upgradeTitle != null)
        {
            c.upgradeTitle.text = string.Empty;
            c.upgradeTitle.updateText();
            c.upgradeTitle.destroy();
            c.upgradeTitle = null;
        }

        // buy button
        if (c.buyUpgradeButton != null)
        {
            c.buyUpgradeButton.scale = Vector2.zero;
            // The buy button is disabled before destroy, so no activation can reach upgradeCannon
            // during teardown.
            c.buyUpgradeButton.disabled = true;
            c.buyUpgradeButton.destroy();
            c.buyUpgradeButton = null;
        }

        // X button
        if (c.closeUpgradeButton != null)
        {
            c.closeUpgradeButton.scale = Vector2.zero;
            c.closeUpgradeButton.destroy();
            c.closeUpgradeButton = null;
        }

        // price text
        if (c.upgrade_price_text != null)
        {
            c.upgrade_price_text.text = string.Empty;
            c.upgrade_price_text.updateText();
            c.upgrade_price_text.destroy();
            c.upgrade_price_text = null;
        }
    }

    /// <summary>
    /// Pulses the selected card's art alpha between 0.4 and 0.8 with a 1 s autoreversing tween, for
    /// as long as the coroutine runs. ShowCrt starts it by name so the named StopCoroutine call can
    /// end the earlier one.
    /// </summary>
    private IEnumerator glowCard()
    {
        CannonEntryInfo entry;

        while (true)
        {
            // Runs every frame for the lifetime of the screen and indexes by
            // currentSelectedCannonEntry, so that index must be valid whenever the object is
            // active.
            entry = cannonEntries[currentSelectedCannonEntry];

            // A card showing its back face has no backgroundGlow, so the loop just waits a frame
            // and checks again.
            if (entry.backgroundGlow != null)
            {
                var anim = entry.backgroundGlow.colorFromTo(1.0f, new Color(1f, 1f, 1f, 0.4f),
                    new Color(1f, 1f, 1f, 0.8f), Easing.Sinusoidal.easeInOut);
                    
                anim.autoreverse = true;

                var entryIndex = currentSelectedCannonEntry;
                cannonEntries[entryIndex].glowAnim = anim;
                // When the tween finishes on its own, the outer loop starts a new one on the same
                // card.
                while (anim.running)
                {
                    yield return new WaitForEndOfFrame();

                    // When the selection moves, the pulse on the old card is stopped and its
                    // colours reset to opaque white before the loop starts a pulse on the new
                    // card.
                    if (entryIndex != currentSelectedCannonEntry)
                    {
                        anim.stop();
                        entry.glow.color = entry.backgroundGlow.color = new Color(1f, 1f, 1f, 1f);
                        break;
                    }
                }
            }
            else
            {
                yield return new WaitForEndOfFrame();
            }
        }
    }

    /// <summary>
    /// Touch handler for locked queue icons; it only clears the current selection.
    /// </summary>
    private void ShowSlotUnlockInfo(JiggleButton button)
    {
        _selectedItem = null;
    }

    /// <summary>
    /// Redraws the five queue icons and slot frames from StoreInfo: locked slots greyed with a lock
    /// icon, filled slots with their power-up icon, empty unlocked slots with a hidden lock.
    /// </summary>
    public void UpdatePowerupSlots()
    {
        // Number of locked slot buttons, e.g. 5 max slots with 2 available gives 3 locked buttons
        // (indices 0 to 2), drawn greyed and with their queue overlay enabled.
        var blockedSlotCount = GameControl.MAX_POWERUP_SLOTS - StoreInfo.Get().availablePowerupSlots;

        // The 5 here must match the array sizes in init; a MAX_POWERUP_SLOTS above 5 would leave
        // the upper queue entries never drawn.
        for (var i = 0; i < 5; i++)
        {
            string iconName;
            ItemInfo itemInfo = null;

            if (i < blockedSlotCount)
            {
                // is blocked
                iconName = "locked.png";
                powerupQueue[i].visible = true;
                powerupSlots[i].disabled = true;    
                powerupSlots[i].color = new Color(0.5f,0.5f,0.5f,0.5f);
                powerupQueue[i].disabled = false;
            }
            else
            {
                powerupQueue[i].disabled = true;
                // Queue index is mirrored: slot button i shows queue entry MAX_POWERUP_SLOTS - i -
                // 1, so with 5 slots button 0 shows queue 4 and button 4 shows queue 0, while
                // locked slots occupy the lowest button indices.
                var key = StoreInfo.Get().GetPowerupQueue(GameControl.MAX_POWERUP_SLOTS - i - 1);
                if (key != null)
                {
                    // The queued id must exist in powerupInfo.items, or the dictionary lookup
                    // throws.
                    itemInfo = StoreInfo.Get().powerupInfo.items[key];
                    iconName = itemInfo.icon;
                    powerupSlots[i].userData = itemInfo;
                    powerupQueue[i].visible = true;
                    powerupSlots[i].disabled = false;
                }
                else
                {
                    // free slot
                    iconName = "locked.png";
                    powerupQueue[i].visible = false;
                    powerupSlots[i].disabled = true;
                }
                powerupSlots[i].color = Color.white;
            }

            var filename = "powerup_icons/" + iconName;
            // The queue icon keeps its sprite and only changes its UV frame to the chosen icon in
            // the toolkit atlas.
            powerupQueue[i].uvFrame = toolkit.uvRectForFilename(filename);
        }
    }

    /// <summary>
    /// Card touch handler: scrolls to the touched card, shakes the selection unless the card is
    /// VOID, and equips the card if it is UNLOCKED.
    /// </summary>
    private void selectCannon(UIButton button)
    {
        var entry = (int)button.userData;
        cannonScroll.scrollToPage(entry, 0.4f);

        // VOID cards do not shake or change selection; only UNLOCKED ones get equipped on touch.
        if(cannonEntries[entry].item.status != BuyStatus.VOID)
        {
            // The glow shaken belongs to the card selected before this touch, not the touched one;
            // the background's own shake handler runs right after.
            shake(cannonEntries[currentSelectedCannonEntry].glow);
        }
        
        if(cannonEntries[entry].item.status == BuyStatus.UNLOCKED)
        {
            equipNewCannon(entry);
        }
    }

    /// <summary>
    /// Buy-button handler. UNLOCKED cannons are simply equipped; otherwise StoreInfo.BuyCannon is
    /// tried, and on success the cannon is marked owned, equipped and its card rebuilt, while on
    /// failure the coin screen opens with the shortfall.
    /// </summary>
    private void buyOrEquipCannon(JiggleButton button)
    {
        Kongregate.instance.salvaDados();
        var entry = (int)button.userData;
        print(entry);

        if (cannonEntries[entry].item.status != BuyStatus.VOID)
        {
            shake(cannonEntries[currentSelectedCannonEntry].glow);
        }
        
        if(cannonEntries[entry].item.status == BuyStatus.UNLOCKED)
        {
            equipNewCannon(entry);
            
        }
        else if (StoreInfo.Get().BuyCannon(cannonEntries[entry].item.id))
        {
            StoreInfo.AcquireItem(cannonEntries[entry].item);
            
            if(GameControl.instance != null)
            {
                // The price is read back from the store's item table by id after the purchase.
                GameControl.instance.statsCoinsSpent += StoreInfo.Get().cannonInfo
                    .items[cannonEntries[entry].item.id].price;
            }

            // update balance
            text_coin_balance.text = StoreInfo.Get().coinBalance.ToString();
            text_coin_balance.updateText();
            
            equipNewCannon(entry);
            AchievementControl.instance.OnCannonUnlocked();
            // Rebuilds the card's front face as owned, which swaps the buy button for an upgrade
            // button and stars.
            updateCannonUpgradeInterface(entry, false, true);

            // The description is set and repositioned again after the rebuild, using the
            // owned-card height of 76.
            cannonEntries[entry].description_text.text = cannonEntries[entry].item.description;
            cannonEntries[entry].description_text.updateText();
            cannonEntries[entry].description_text.pixelsFromBottom(76, 2, UIyAnchor.TOP, UIxAnchor.CENTER);

        }
        else
        {
            StartCoroutine(openNotEnoughCoinsScreen(cannonEntries[entry].item.price - StoreInfo.Get().coinBalance));
        }
    }

    /// <summary>
    /// Button handler that starts the upgrade coroutine for the card index in userData.
    /// </summary>
    private void upgradeCannon(JiggleButton button)
    {
        StartCoroutine(upgradeCannonCoroutine((int) button.userData));
    }

    /// <summary>
    /// Contains no waiting yield, so starting it runs the whole body at once: it checks cost, plays
    /// the sound, buys the upgrade, refreshes both balances, and redraws the upgrade face.
    /// </summary>
    private IEnumerator upgradeCannonCoroutine(int cannonIndex)
    {
        CannonEntryInfo cannonInfo = cannonEntries[cannonIndex];
        
        // Cost is checked here, but the coins are deducted by BuyCannonUpgrade.
        if (StoreInfo.Get().GetCannonUpgradeCost(cannonInfo.item.id) > StoreInfo.Get().coinBalance)
        {
            // not enough moneys
            StartCoroutine(openNotEnoughCoinsScreen(StoreInfo.Get().GetCannonUpgradeCost(cannonInfo.item.id) -
                                                    StoreInfo.Get().coinBalance));
            yield break;
        }

        GetComponent<AudioSource>().PlayOneShot(UpgradeSound);
        
        // StoreInfo performs the upgrade and the deduction; both balance labels are refreshed
        // right after.
        StoreInfo.Get().BuyCannonUpgrade(cannonInfo.item.id);

        updateLastResortBalance();
        updateCoinBalance();
        // Reopening the back face shows the new stars and next cost, and hides the buy button at
        // level 3.
        updateCannonUpgradeInterface(cannonIndex, true, true);
    }

    /// <summary>
    /// Replaces whatever face a card shows with the front (upgrade false) or back (upgrade true)
    /// face. Both sections are destroyed first so only one set of objects is ever on a card. With
    /// updateCannonScroll true it re-clips the scroll and scrolls to the card.
    /// </summary>
    private void updateCannonUpgradeInterface(int cannonIndex, bool upgrade, bool updateCannonScroll = true)
    {
        var cannonInfo = cannonEntries[cannonIndex];

        // destroy everything first!
        DestroyUpgradeSection(cannonInfo);
        DestroyCannonSection(cannonInfo);

        // now do it up again!
        if (upgrade)
        {
            InitUpgradeSection(cannonInfo);
        }
        else
        {
            InitCannonSection(cannonInfo);
        }

        if (updateCannonScroll)
        {
            // Re-clipping makes the newly created children follow the scroll's clipping bounds.
            cannonScroll.clipToBounds(true);
            cannonScroll.scrollToPage((int)cannonInfo.background.userData, 0.4f);
        }
    }
    
    /// <summary>
    /// Showing starts a 0.5 s autoreversing colour tween on the card background from transparent
    /// black to white; hiding resets the alpha of both glow copies to 1. Cards without a glow (back
    /// face showing) are left alone.
    /// </summary>
    private void setGlowVisibility(int entry, bool visible)
    {
        if (visible)
        {
            if (cannonEntries[entry].glow != null)
            {
                var anim = cannonEntries[entry].background.colorFromTo(0.5f, new Color(0f, 0f, 0f, 0f),
                    new Color(1f, 1f, 1f, 1f), Easing.Sinusoidal.easeInOut);
                anim.autoreverse = true;
            }
        }
        else
        {
            if (cannonEntries[entry].glow != null)
            {
                var newColor = cannonEntries[entry].glow.color;
                var tempGlow = cannonEntries[entry].glow;
                newColor = new Color(newColor.r, newColor.g, newColor.b, 1f);
                // backgroundGlow is used whenever glow exists, since InitCannonSection creates
                // both together.
                cannonEntries[entry].backgroundGlow.color = newColor;
                tempGlow.color = newColor;
            }
        }
    }

    /// <summary>
    /// Equips the card's cannon unless it is already equipped: moves the glow, relays the scroll,
    /// resets the usage counter, updates the selection index and tells StoreInfo.
    /// </summary>
    private void equipNewCannon(int entry)
    {
        var entryCannon = cannonEntries[entry];

        var currentCannon = StoreInfo.Get().equippedCannon;
        var newCannon = entryCannon.item.id;

        // Re-equipping the current cannon does nothing, so the usage counter is not reset.
        if (newCannon == currentCannon)
            return;

        setGlowVisibility(currentSelectedCannonEntry, false);
        setGlowVisibility(entry, true);

        // An empty update batch makes the scroll lay out again after the colour changes.
        cannonScroll.beginUpdates();
        cannonScroll.endUpdates();

        // Resetting the counter restarts the count that DoOffer uses for the upgrade offer.
        PlayerPrefs.SetInt("cannonUsageCounter", 0);
        
        // The index changes before EquipCannon, and Update picks up the change on its next frame.
        currentSelectedCannonEntry = entry;
        StoreInfo.Get().EquipCannon(newCannon);
    }

    /// <summary>
    /// Writes the stored last-resort count into its label; Update calls it every frame.
    /// </summary>
    private void updateLastResortBalance()
    {
        text_last_resort_balance.text = StoreInfo.Get().lastResortPowerupBalance.ToString();
        text_last_resort_balance.updateText();
    }

    /// <summary>
    /// Writes the raw coin balance as an integer string, so the placeholder format set in init
    /// never returns.
    /// </summary>
    private void updateCoinBalance()
    {
        var text = StoreInfo.Get().coinBalance.ToString();

        text_coin_balance.text = text;
        text_coin_balance.updateText();
    }

    /// <summary>
    /// Builds the screen on the first frame if ShowCrt has not already done so; init then
    /// deactivates the object until a show.
    /// </summary>
    private void Start()
    {
        if (needsInit)
        {
            init();
        }
    }

    /// <summary>
    /// Starts the show sequence as a coroutine on this component.
    /// </summary>
    public void Show()
    {
        StartCoroutine(ShowCrt());
    }

    public IEnumerator ShowCrt()
    {
        // In game the HUD is hidden, then after 0.75 s the game is paused; the wait uses
        // WaitForSeconds and so runs before the pause.
        if (GameControl.instance != null)
        {
            GameControl.instance.HideHud();
            yield return new WaitForSeconds(0.75f);
            PauseControl.instance.PauseGame();
        }
        if (needsInit)
        {
            init();
        }
        // init leaves the object inactive, so it is turned on here; that also makes OnEnable set
        // instance.
        if (!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(true);
        }
        // Cards are rebuilt only when the mission level has changed, since that is what can alter
        // cannon unlock state between visits.
        if (_lastMissionLevel != MissionsControl.Instance.Level)
        {
            _lastMissionLevel = MissionsControl.Instance.Level;

            // update cannons in case "void" unlock status changed
            var updateCount = 0;
            // Only cards whose ownership changed since their last build are rebuilt, and each
            // records its new state.
            for (var i = 0; i < cannonEntries.Count; i++)
            {
                var item = cannonEntries[i].item;

                // item was listed as "void" and is now unlocked?
                if (StoreInfo.ItemAcquired(item) != cannonEntries[i].wasAcquired)
                {
                    updateCannonUpgradeInterface(i, false, false);
                    cannonEntries[i].wasAcquired = StoreInfo.ItemAcquired(cannonEntries[i].item);
                    updateCount++;
                }
            }

            if (updateCount > 0)
            {
                cannonScroll.clipToBounds(true);

                // Rebuilt cards' objects are hidden here; the forced tab switches further down set
                // the final visibility.
                foreach(var o in cannonsTabHide)
                {
                    o.visible = false;
                }
            }
        }

        // Power-up rows are rebuilt when any item's acquired state differs from the state recorded
        // at build time.
        var updateCountPowerUps = powerupEntries.Count(d => d != null && d.item != null
            && StoreInfo.ItemAcquired(d.item) != d.wasAcquired);
        if (updateCountPowerUps > 0)
        {
            // A single changed row triggers a full rebuild of every row, not just the changed one.
            DestroyAllPowerupsEntries();
            buildPowerupList();
        }

        // update power-up descriptions
        foreach(var entry in powerupEntries)
        {
            // Only unowned items that have a previous item get the requirement text with a
            // remaining-uses count.
            if(entry != null && entry.item != null
               && !StoreInfo.ItemAcquired(entry.item) && entry.item.prevItem != null)
            {
                var usages = PlayerPrefs.GetInt("powerUpUse" + entry.item.prevItem.id, 0);
                var newStr = Localization.Get("INGAME_STORE_POWER_UP_REQUIREMENT");
                newStr = newStr.Replace("{name}", entry.item.prevItem.name);
                // Remaining uses, e.g. limit 10 with 7 recorded uses of the previous item shows 3.
                newStr = newStr.Replace("{times}",(PowerUpControl.POWERUP_USES_UNLOCK_NEXT-usages).ToString());
                entry.descText.text = newStr;
                entry.descText.updateText();
                entry.descText.ColorizeSection(Color.yellow, '[', ']');
                entry.descText.updateText();
            }
        }

        // Forcing both tabs in turn makes every object in both hide-sets get an explicit visible
        // value, then leaves the powerups tab showing; the last call also clears the selected
        // power-up and refreshes the slot icons.
        switchToTab(Tab.POWERUPS, true);

        switchToTab(Tab.CANNONS, true);
        switchToTab(Tab.POWERUPS, true);
        
        // Re-clips the power-up rows after the rebuild and text changes.
        powerupScroll.clipToBounds(true);
        
        // The pulse of an earlier show is stopped, so only one runs; the selected card flashes again.
        StopCoroutine("glowCard");
        StartCoroutine("glowCard");
        // With -1 here, Update restarts the selected card's colour tween on the next frame.
        glowingCannonEntry = -1;
        if (GameControl.instance != null)
        {
            // The number shown is the current wave plus 2; for example currentWave 3 shows 5.
            text_wave_title.text = Localization.Get("INGAME_STORE_GET_READY").Replace(
                "{wave}",
                (GameControl.instance.waveController.currentWave + 2).ToString()
            );
        }

        text_wave_title.updateText();
        
        updateCoinBalance();
        updateLastResortBalance();
        
        // Both branches wait for slideIn, which without a running game only resets the toolkit
        // position and ends.
        if (GameControl.instance != null)
        {
            yield return StartCoroutine(slideIn());
        }
        else
        {
            yield return slideIn();
        }
        // Dialog
        runDialog = true;
        // Offer purchases are listened for only while an offer is showing, then unsubscribed.
        OfferScreen.OnOfferBought += OnOfferBought;
        // The offer is made once per show, after the slide-in; the store waits while any offer is
        // still on screen.
        DoOffer();
        while (OfferScreen.AnyOfferActive)
        {
            yield return null;
        }
        OfferScreen.OnOfferBought -= OnOfferBought;
        // The store stays open until the play or back button clears runDialog.
        while (runDialog)
        {
            yield return null;
        }

        // After play is pressed in game: the cannon is reinitialised, the HUD coin count updated,
        // the store slides out, and the game unpauses before the HUD returns.
        if (GameControl.instance != null)
        {
            GameControl.instance.cannon.ReinitCannon();
            GameControl.instance.hud.UpdateCoins();
            
            yield return StartCoroutine(slideOut());
            PauseControl.instance.UnpauseGame();
            GameControl.instance.ShowHud();
        }
        else
        {
            yield return StartCoroutine(slideOut());
        }
    }

    /// <summary>
    /// Handles offers bought while the store is open; only upgrade offers matter, and the matching
    /// card is opened on its upgrade face with the cannons tab shown.
    /// </summary>
    public void OnOfferBought(Offer offer)
    {
        if (offer.Category == Offer.ProductCategory.UPGRADE)
        {
            for (int i = 0; i < cannonEntries.Count; i++)
            {
                if (cannonEntries[i].item.id == offer.Item.id)
                {
                    if (currentTab != Tab.CANNONS)
                        switchToTab(Tab.CANNONS);
                    updateCannonUpgradeInterface(i, true, true);
                    break;
                }
            }
        }
    }

    private void DoOffer()
    {
        // After more than 9 equips counted without reset, an upgrade offer for the equipped cannon
        // is made, unless it is already at level 3.
        if (PlayerPrefs.GetInt("cannonUsageCounter", 0) > 9)
        {
            //10 times? Upgrade offer
            PlayerPrefs.SetInt("cannonUsageCounter", 0);

            var item = StoreInfo.Get().cannonInfo.items[StoreInfo.Get().equippedCannon];
            if(StoreInfo.Get().GetCannonUpgradeLevel(item.id) >= 3)
            {
                // if the cannon is already max level, don't show offer
                return;
            }

            Offer.Create()
                .SetCategory(Offer.ProductCategory.UPGRADE)
                .SetItem(item)
                .SetBasePrice(StoreInfo.Get().GetCannonUpgradeCost(item.id))
                .Display();
        }
        else if (UnityEngine.Random.value < 0.2f)
        {
            //Cannon offer
            var cannonsPricesRange = new List<ItemInfo>();

            var maxPrice = CannonOfferMaxPrice();

            foreach (var item in StoreInfo.Get().cannonInfo.items)
            {
                // Cannon offers only pick cannons not bought yet (LOCKED) at or below the level-based price ceiling.
                if (item.Value.status == BuyStatus.LOCKED && item.Value.price <= maxPrice)
                    cannonsPricesRange.Add(item.Value);
            }
            if (cannonsPricesRange.Count >= 1)
            {
                // Random.Range with ints excludes the upper bound, so any index of the list can be
                // picked.
                var item = cannonsPricesRange[UnityEngine.Random.Range(0, cannonsPricesRange.Count)];
                Offer.Create()
                    .SetCategory(Offer.ProductCategory.CANNON)
                    .SetItem(item)
                    .SetBasePrice(item.price)
                    .Display();
            }
        }
    }

    private int CannonOfferMaxPrice()
    {
        // Up to level 5 the ceiling is 1200, up to 10 it is 4000, above that any price qualifies.
        var maxPrice = int.MaxValue;
        //Defining today's max price
        if (MissionsControl.Instance.Level <= 5)
            maxPrice = 1200;
        else if (MissionsControl.Instance.Level <= 10)
            maxPrice = 4000;
        return maxPrice;
    }

    /// <summary>
    /// Reloads each card's item from the store's cannon table by id and rebuilds its front face.
    /// </summary>
    private void UpdateCannons()
    {
        for (int i = 0; i < cannonEntries.Count; i++)
        {
            var entry = cannonEntries[i];

            entry.item = StoreInfo.Get().cannonInfo.items[entry.item.id];
            updateCannonUpgradeInterface(i, false, false);
        }
    }

    /// <summary>
    /// Shakes the given sprite plus the selected card's image and art copy. A null sender does
    /// nothing, and a sprite whose userData points to a VOID card is skipped.
    /// </summary>
    private void shake(UISprite sender)
    {
        if (sender == null)
            return;

        // userData is set only on card backgrounds, where it is the card index; the other sprites
        // passed here have none.
        if (sender.userData != null && cannonEntries[(int)sender.userData].item.status == BuyStatus.VOID)
        {
            return;
        }

        StartCoroutine(shakeCoroutine(sender));

        if (cannonEntries[currentSelectedCannonEntry].icon != null)
        {
            StartCoroutine(shakeCoroutine(cannonEntries[currentSelectedCannonEntry].icon));
        }

        if (cannonEntries[currentSelectedCannonEntry].backgroundGlow != null)
        {
            StartCoroutine(shakeCoroutine(cannonEntries[currentSelectedCannonEntry].backgroundGlow));
        }
    }

    private IEnumerator shakeCoroutine(UISprite sender)
    {
        // Tilts the sprite one way and back, then the other way; each half lasts shakeDuration and
        // reaches shakeDegrees.
        var anim = sender.eulerAnglesFromTo(shakeDuration, Vector3.zero, Vector3.forward * shakeDegrees, Easing.Linear.easeIn);
        anim.autoreverse = true;
        // The coroutine waits for the first tilt to finish before starting the opposite tilt.
        yield return anim.chain();
        anim = sender.eulerAnglesFromTo(shakeDuration, Vector3.zero, Vector3.forward * -shakeDegrees, Easing.Linear.easeIn);
        anim.autoreverse = true;
    }

    /// <summary>
    /// Without a running game it just resets the toolkit position. In game it blocks touches,
    /// slides the wave-complete text in, holds it for 2 s, slides the store in, then starts the
    /// store music and unblocks touches and the GUI.
    /// </summary>
    private IEnumerator slideIn()
    {
        if (GameControl.instance == null)
        {
            toolkit.gameObject.transform.position = new Vector3(0, 0, 0);
            yield break;
        }

        UIToolkit.BlockTouches();

        var running = true;
        var startTime = Time.time;

        while (running)
        {
            var currentTime = Time.time;
            // Each phase lasts one second of Time.time; the final frame snaps exactly to the end
            // position.
            if (startTime + 1f > currentTime)
            {
                // Sine easing over one second; the first slide moves from two screens left to one
                // screen left, bringing the wave-complete text into view.
                var percentage = Mathf.Clamp01((currentTime - startTime) / 1f);
                // Example: screen width 1024, spacing 500: x runs from -2548 at the start to -1524
                // at the end.
                var easPos = Mathf.Sin(percentage * Mathf.PI / 2f);
                toolkit.gameObject.transform.position = new Vector3(
                    -Screen.width * (2 - easPos) - waveCompleteMessageSpacing, 0, 0);
            }
            else
            {
                toolkit.gameObject.transform.position = new Vector3(-Screen.width - waveCompleteMessageSpacing, 0, 0);
                running = false;
            }

            if (running)
                yield return new WaitForEndOfFrame();
        }

        // Holds the wave-complete text for two seconds before the store slides in.
        yield return new WaitForSeconds(2f);

        // Set here, before the store slides in, so upgrade faces opened after this point batch
        // their scroll updates.
        ranAnimation = true;

        running = true;
        startTime = Time.time;
        while (running)
        {

            var currentTime = Time.time;
            if (startTime + 1f > currentTime)
            {
                var percentage = Mathf.Clamp01((currentTime - startTime) / 1f);
                var easPos = Mathf.Sin(percentage * Mathf.PI / 2f);
                // Moves from one screen plus spacing to the left back to zero, ending with the
                // store at its normal position.
                toolkit.gameObject.transform.position = new Vector3(
                    (Screen.width + waveCompleteMessageSpacing) * (easPos - 1),
                    0, 0);
            }
            else
            {
                toolkit.gameObject.transform.position = new Vector3(0, 0, 0);
                running = false;
            }

            if (running)
                yield return new WaitForEndOfFrame();
        }
        
        // Store music is started only after both slide phases complete.
        GameControl.instance.GetComponent<MusicControl>().StartIngameStoreMusic();
        UIToolkit.ReleaseTouches();
        blockGui = false;
    }

    /// <summary>
    /// Blocks the GUI first, then in game stops the store music and slides the store one screen
    /// right over one second with touches blocked.
    /// </summary>
    private IEnumerator slideOut()
    {
        blockGui = true;
        if (GameControl.instance == null)
        {
            toolkit.gameObject.transform.position = new Vector3(0, 0, 0);
            yield break;
        }

        UIToolkit.BlockTouches();
        GameControl.instance.GetComponent<MusicControl>().StopIngameStoreMusic();
        var running = true;
        var startTime = Time.time;

        while (running)
        {

            var currentTime = Time.time;
            if (startTime + 1f > currentTime)
            {
                var percentage = Mathf.Clamp01((currentTime - startTime) / 1f);
                // Cosine easing moves the store one screen right over one second before
                // deactivating the toolkit.
                var easPos = Mathf.Cos(percentage * Mathf.PI / 2f);
                // Example: halfway through, cos(pi/4) is about 0.707, so x is about 0.293 of the
                // screen width, 300 px on a 1024-wide screen.
                toolkit.gameObject.transform.position = new Vector3(Screen.width * (1 - easPos), 0, 0);
            }
            else
            {
                // The toolkit is deactivated, then moved back to the origin so the next slideIn
                // starts from a known position.
                toolkit.gameObject.SetActive(false);
                toolkit.gameObject.transform.position = new Vector3(0, 0, 0);
                running = false;
            }

            if (running)
                yield return new WaitForEndOfFrame();
        }

        UIToolkit.ReleaseTouches();
        ranAnimation = false;
    }

    private void Update()
    {
        // Starts the colour animation on the selected card once each time the selection changes;
        // balance labels are rewritten every frame, so values changed elsewhere show without an
        // explicit refresh.
        if (glowingCannonEntry != currentSelectedCannonEntry)
        {
            glowingCannonEntry = currentSelectedCannonEntry;
            setGlowVisibility(currentSelectedCannonEntry, true);
        }
        updateLastResortBalance();
        updateCoinBalance();
    }

    //LOADING SCREEN
 
    private UISprite _overlayLoading;
    private UISprite _loadingBg;
    private UIText _message;
    private UIText _dots;
    private JiggleButton _backButton;

    /// <summary>
    /// Blocks touches outside the two message toolkits and builds a full-screen overlay, a centred
    /// panel, the message with animated trailing dots, and a close button whose handler calls
    /// HideMessageScreen. Every call creates a fresh set of objects.
    /// </summary>
    public void ShowMessageScreen(string message)
    {
        UIToolkit.BlockTouches(MessageToolkit, DimboMessageToolkit);

        _overlayLoading = MessageToolkit.addSprite("background.png");
        _overlayLoading.pixelsFromTopLeft(-8, -8);
        // Scaled to cover the whole screen plus margin, assuming the background sprite is 8 px
        // across.
        _overlayLoading.scale = new Vector2(Screen.width / 8f + 2, (Screen.height / 8f) + 2);
        _loadingBg = MessageToolkit.addSprite("getmorecoins_bg.png");
        _loadingBg.positionCenter();
        _loadingBg.scale = 0.6f * Vector2.one;
        var width = (int)_loadingBg.width;

        var font = new UIFont(DimboMessageToolkit, "dimbo_orange", "dimbo_orange.png");


        _message = font.addTextInstance(String.Empty);
        _message.parent = _loadingBg;

        _message.alignMode = UIText.AlignMode.ALIGN_MIDDLE_CENTER;
        _message.wrapMode = UIText.LineWrapMode.RESTRICT_LINEBREAKS;
        // Text wraps at 90% of the panel width, measured after the panel was scaled to 0.6.
        _message.lineWrapWidth = width * 0.9f;
        _message.kerningScale = 0.8f;
        _message.lineSpacing = 1.1f;
        _message.textScale = 1f;
        _message.updateText();
        _message.pixelsFromCenter(0, 0, UIyAnchor.CENTER, UIxAnchor.CENTER);

        _dots = font.addTextInstance(".");
        _dots.parent = _message;
        _dots.alignMode = UIText.AlignMode.ALIGN_TOP_LEFT;
        _dots.kerningScale = 0.8f;
        _dots.textScale = 1f;
        _dots.updateText();
        StartCoroutine(AnimateDots());


        _message.text = message;
        _message.updateText();
        // The message is set and repositioned after the dots exist, so the dots can then be
        // reparented to its last glyph.
        _message.pixelsFromCenter(56, 84, UIyAnchor.CENTER, UIxAnchor.CENTER);
        // Dots are attached to the last text sprite so they follow the end of the message.
        _dots.parent = _message.textSprites[_message.textSprites.Count - 1];
        _dots.pixelsFromBottomRight(0, -4, UIyAnchor.CENTER, UIxAnchor.LEFT);

        var backButton = JiggleButton.create(MessageToolkit, "but_close.png");
        backButton.parent = _loadingBg;
        backButton.pixelsFromTopLeft(-10, -10);
        backButton.onActivate += but => HideMessageScreen();
    }

    /// <summary>
    /// Loops while the dots label is visible, rewriting it only when the dot count changes; once
    /// the label is hidden the loop ends and it is reset to one dot.
    /// </summary>
    IEnumerator AnimateDots()
    {
        var nDots = 0;
        var newDots = 0;
        while (_dots.visible)
        {
            yield return new WaitForEndOfFrame();

            // Cycles 1 to 3 dots, changing once per second.
            newDots = (int)Time.time % 3 + 1;
            if (newDots != nDots)
            {
                nDots = newDots;
                _dots.text = String.Empty;

                for (var i = 0; i < nDots; i++)
                    _dots.text += ".";

                _dots.updateText();
            }
        }
        _dots.text = ".";
        _dots.updateText();
    }

    public void HideMessageScreen()
    {
    }
}
