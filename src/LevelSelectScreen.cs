/*
 * A level-select menu. It builds a horizontally paged scroll with one page for each level in
 * StoreInfo, along with back, play, missions and daily-missions buttons and a coin counter. The
 * play button works out the current page from the scroll position and launches that level only if
 * it is not locked, storing its id as equippedLevel before the scene loads. The coin text is
 * rewritten only when the balance changes. After the missions screen closes, each entry is read
 * again from StoreInfo, so levels unlocked there show their description and lose the dark tint.
 */
using System.Collections;
using UnityEngine;

public class LevelSelectScreen : MonoBehaviour
{
    public UIToolkit toolkit;
    public UIToolkit DimboToolkit;
    public UIToolkit FadesToolkit;
    public UIToolkit ButtonsToolkit;
    public UIToolkit ButtonsDimboToolkit;
    
    /// <summary>
    /// Tint given to the background of a locked level in openMissionScreen; white is used once it
    /// is unlocked.
    /// </summary>
    public static Color DarkTint = new Color(0.5f,0.5f,0.5f);
    
    //Fonts
    private UIFont font_text;
    private UIFont font_item_title;
    private UIFont font_level_title;
    private UIFont buttonsRedFont;
    
    //Screens
    public NotEnoughCoinsScreen NotEnoughCoinsScreen;
    public IngameStoreScreen IngameStoreScreen;
    public MissionsScreen MissionsScreen;
    public DailiesScreen DailiesScreen;
    
    //Sounds
    public AudioClip BackButtonSound;
    public AudioClip MenuButtonSound;
    public AudioClip PlayButtonSound;
    public AudioClip ButtonSound;
    public AudioClip LevelChangeSound;
    
    /// <summary>
    /// Last balance written to the coin text, so the text is rebuilt only on a change rather than
    /// every frame.
    /// </summary>
    private int _previousCoins = 0;
    
    private UIScrollableHorizontalLayout levelScroll;
    
    private UIText text_coin_balance;
    private JiggleButton but_scroll_back;
    private JiggleButton but_scroll_fw;
    private JiggleButton but_play;

    private LevelEntryInfo[] levelEntries;
    
    /// <summary>
    /// Written by playSelectedLevel and read by launchGameCoroutine after its delay.
    /// </summary>
    private int currentSelectedLevelEntry;

    /// <summary>
    /// One record per level page. In buildLevelList, button, price_text and but_early_unlock are
    /// all set to null.
    /// </summary>
    private struct LevelEntryInfo
    {
        public ItemInfo item;
        public UISprite background;
        public UISprite button;
        public UIText price_text;
        public UIDummy dummy;
        public UIText description_text;
        public JiggleButton but_early_unlock;
    }

    /// <summary>
    /// Runs only once: after levelEntries exists, later calls return at once. The page size equals
    /// the width of the level background, so each level fills exactly one page.
    /// </summary>
    private void buildLevelList()
    {
        if(levelEntries != null)
            return;
        var levelBackgroundFrame = toolkit.frameForFilename("theme_bootcamp.png");
        levelScroll = new UIScrollableHorizontalLayout(toolkit, 0);
        levelScroll.beginUpdates();
        levelScroll.PageSize = levelBackgroundFrame.width;
        levelScroll.pagingEnabled = true;
        levelScroll.setSize(levelBackgroundFrame.width, levelBackgroundFrame.height);
        levelScroll.pixelsFromCenter(0, 0);
        levelScroll.TouchReleaseSound = LevelChangeSound;
        var levelItems = StoreInfo.Get().levelInfo;
        // Entries are filled in the dictionary's enumeration order, which is also the order pages
        // are added to the scroll, so page i shows levelEntries[i].
        levelEntries = new LevelEntryInfo[levelItems.items.Count];
        int i = 0;
        foreach (var item in levelItems.items.Values)
        {
            var dummy = new UIDummy(levelBackgroundFrame.width, levelBackgroundFrame.height);
            levelScroll.addChild(dummy);
            //level background
            var background = toolkit.addSprite(item.icon, 0, 0, 0);
            background.parent = dummy;
            background.pixelsFromTop(2);
            
            var label = font_level_title.addTextInstance(item.name, 0, 0);
            label.textScale = 1.1f;
            label.kerningScale = 0.85f;
            label.parent = dummy;
            label.updateText();
            label.pixelsFromTopLeft(40, 4, UIyAnchor.Center, UIxAnchor.Left);
            
            // Locked levels show their locked text instead of the normal description.
            var description = font_text.addTextInstance(item.status != BuyStatus.LOCKED ? item.description : item.lockedDescription, 0, 0);
            description.textScale = .75f;
            description.lineWrapWidth = 190;
            description.wrapMode = UIText.LineWrapMode.PADDLOCK_CHARACTER;
            description.parent = dummy;
            description.updateText();
            description.pixelsFromBottom(104, -110, UIyAnchor.Top, UIxAnchor.Center);
            
            JiggleButton but_early_unlock = null;
            
            levelEntries[i] = new LevelEntryInfo
            {
                item = item,
                background = background,
                button = null,
                price_text = null,
                dummy = dummy,
                description_text = description,
                but_early_unlock = but_early_unlock,
            };
            // LevelEntryInfo is a struct, so userData receives a boxed copy made at this moment.
            dummy.userData = levelEntries[i];
            i++;
        }
        
        levelScroll.endUpdates();
        levelScroll.pagingEnabled = true;
        levelScroll.PageSize = levelBackgroundFrame.width;
    }

    public void Update()
    {
        // text_coin_balance is null until Start has built it.
        if(text_coin_balance != null && _previousCoins != StoreInfo.Get().coinBalance)
        {
            _previousCoins = StoreInfo.Get().coinBalance;
            text_coin_balance.text = _previousCoins.ToString();
            text_coin_balance.updateText();
        }
    }
    
    
    
    
    IEnumerator openNotEnoughCoinsScreen( int coinsRequired )
    {
        yield return StartCoroutine( NotEnoughCoinsScreen.Show( coinsRequired ) );
    }
    
    private void playSelectedLevel(ITouchable sender)
    {
        // The scroll position is negated, divided by the page width and rounded. For example, with
        // PageSize 400 and ScrollPosition -820 this gives 2.05, so entry 2 is chosen.
        currentSelectedLevelEntry = Mathf.RoundToInt(-levelScroll.ScrollPosition / levelScroll.PageSize);
        // On a locked level nothing launches, although the button has already played its sound and
        // animation.
        if (levelEntries[currentSelectedLevelEntry].item.status != BuyStatus.LOCKED)
            StartCoroutine(launchGameCoroutine());
    }
    
    private IEnumerator launchGameCoroutine()
    {
        // Waits 0.25 s before stopping the menu music and loading the chosen level's scene.
        yield return new WaitForSeconds(0.25f);
        // The level id is stored in StoreInfo before loading, and the loader is given that same
        // stored value.
        MenuMusicControl.StopMusic();
        StoreInfo.Get().equippedLevel = levelEntries[currentSelectedLevelEntry].item.id;
        GameLoader.LoadSceneWithLoadingScreen(StoreInfo.Get().equippedLevel);
    }
    
    void OnBecameVisible() {
        
        // Refreshes the coin text straight away instead of waiting for Update to notice a change.
        text_coin_balance.text = StoreInfo.Get().coinBalance.ToString(  );
        text_coin_balance.updateText();
    }

    private void Start()
    {
        // Unloads unused assets before this screen loads its fonts and sprites.
        Resources.UnloadUnusedAssets();
        font_text = new UIFont( DimboToolkit, "dimbo_white", "dimbo_white.png");
        font_level_title = new UIFont( DimboToolkit, "dimbo_red", "dimbo_red.png" );
        buttonsRedFont = new UIFont( ButtonsDimboToolkit, "dimbo_red", "dimbo_red.png" );
        
        // On screens taller than 640 px these margins are 0. Otherwise they are subtracted from
        // the fixed offsets: at a height of 480 the back button sits at 11-11=0 from the left and
        // 23-14=9 from the top.
        int viewportMarginX = Screen.height > 640 ? 0 : 11;
        int viewportMarginY = Screen.height > 640 ? 0 : 6;
        int topViewportMarginY = Screen.height > 640 ? 0 : 14;
        int bottomViewportMarginY = Screen.height > 640 ? 0 : 4;
        
        // The level list is built before the buttons that read levelScroll and levelEntries.
        buildLevelList();

        
        JiggleButton but_back = JiggleButton.create( ButtonsToolkit, "back.png", 0, 0 );
        but_back.pixelsFromTopLeft( 11 - viewportMarginX, 23 - topViewportMarginY );
        but_back.centerize();
        
        but_back.onActivate += delegate(JiggleButton sender)
        {
            // The parent object holds the UIBundleGroup that switches between menu screens.
            gameObject.transform.parent.GetComponent<UIBundleGroup>().SwitchTo("MainMenu");
        };
        
        but_back.activationSound = BackButtonSound;
        
        UIText but_back_text = buttonsRedFont.addTextInstance( Localization.Get("BACK"), 0, 0 );
        but_back_text.kerningScale = 0.8f;
        but_back_text.textScale = 0.6f;
        but_back_text.alignMode = UIText.AlignMode.Center;
        but_back_text.updateText();
        // The label is parented after updateText and then positioned relative to the button, so it
        // moves with the button.
        but_back_text.parent = but_back;
        but_back_text.pixelsFromCenter( 5, 3 );
        
        #region Coin balance sign
        UISprite sig_coin_balance = toolkit.addSprite( "moedas.png", 0, 0);
        sig_coin_balance.pixelsFromTopRight( 25 - viewportMarginX, 240 - bottomViewportMarginY );
        
        UIText coinBalanceText = buttonsRedFont.addTextInstance( StoreInfo.Get().coinBalance.ToString(), 0, 0 );
        coinBalanceText.textScale = 0.55f;
        coinBalanceText.kerningScale = 0.7f;
        coinBalanceText.updateText();
        
        coinBalanceText.pixelsFromTopRight( 37 - viewportMarginX, 237 - bottomViewportMarginY , UIyAnchor.Top, UIxAnchor.Left);
        // Kept so that Update and OnBecameVisible can rewrite the balance.
        text_coin_balance = coinBalanceText;
        #endregion
        
        #region Play button
        this.but_play = JiggleButton.create( ButtonsToolkit, "but_play.png", 0, 0 );
        but_play.pixelsFromBottomRight(6 - viewportMarginY, 22 - bottomViewportMarginY);
        but_play.centerize();
        
        but_play.onActivate += playSelectedLevel;
        
        but_play.activationSound = PlayButtonSound;
        
        UIText but_play_text = buttonsRedFont.addTextInstance( Localization.Get("PLAY"), 0, 0 );
        but_play_text.kerningScale = 0.7f;
        but_play_text.textScale = 0.9f;
        but_play_text.alignMode = UIText.AlignMode.Center;
        but_play_text.updateText();
        but_play_text.parent = but_play;
        but_play_text.pixelsFromCenter( 6, -14 );
        #endregion
        #region Missions button
        var but_missions = JiggleButton.create( ButtonsToolkit, "but_missions.png", 0, 0 );
        but_missions.pixelsFromBottomLeft(6 - viewportMarginY, 22 - bottomViewportMarginY);
        but_missions.centerize();
        
        but_missions.onActivate += (JiggleButton button) =>
        {
            StartCoroutine(this.openMissionScreen());
        };
        
        but_missions.activationSound = PlayButtonSound;
        
        UIText but_missions_text = buttonsRedFont.addTextInstance( Localization.Get("MISSIONS"), 0, 0 );
        but_missions_text.kerningScale = 0.7f;
        but_missions_text.textScale = 0.9f;
        but_missions_text.alignMode = UIText.AlignMode.Center;
        but_missions_text.updateText();
        but_missions_text.parent = but_missions;
        but_missions_text.pixelsFromCenter( 6, -4 );
        #endregion

        #region Daily missions button
        // Uses the same image as the missions button, told apart only by its label and position.
        var but_dailies = JiggleButton.create( ButtonsToolkit, "but_missions.png", 0, 0 );
        but_dailies.pixelsFromBottom(6 - viewportMarginY);
        but_dailies.centerize();
        
        but_dailies.onActivate += (JiggleButton button) =>
        {
            StartCoroutine(this.DailiesScreen.Show());
        };
        
        but_dailies.activationSound = PlayButtonSound;
        
        UIText but_dailies_text = buttonsRedFont.addTextInstance( Localization.Get("MISSIONS_DAILY_SHORT_NAME"), 0, 0 );
        but_dailies_text.kerningScale = 0.7f;
        but_dailies_text.textScale = 0.9f;
        but_dailies_text.alignMode = UIText.AlignMode.Center;
        but_dailies_text.updateText();
        but_dailies_text.parent = but_dailies;
        but_dailies_text.pixelsFromCenter( 6, -4 );
        #endregion
    }
    
    /// <summary>
    /// Waits until the missions screen's Show coroutine has finished, then brings each level
    /// entry's status up to date, since missions can change which levels are locked.
    /// </summary>
    IEnumerator openMissionScreen()
    {
        yield return StartCoroutine(this.MissionsScreen.Show(false));
        for ( int i = 0; i < levelEntries.Length; ++i )
        {
            // The item is replaced by the current one from StoreInfo, looked up by id.
            levelEntries[i].item = StoreInfo.Get().levelInfo.items[ levelEntries[i].item.id ];
            
            // entry is a struct copy, but its sprite and text fields point to the same UI objects,
            // so setting their properties changes what is on screen.
            var entry = levelEntries[i];
            BuyStatus status = levelEntries[i].item.status;
            
            if( status != BuyStatus.LOCKED )
            {
                entry.description_text.text = entry.item.description;
                entry.description_text.updateText();
            }
           
            entry.background.color = status == BuyStatus.LOCKED ? DarkTint : Color.white;
            // The background's children are shown at full scale while the level is locked and
            // shrunk to zero once it is unlocked.
            foreach( var child in entry.background.children )
            {
                child.scale = status == BuyStatus.LOCKED ? Vector2.one : Vector2.zero;
            }
            
            if( entry.but_early_unlock != null )
            {
                entry.but_early_unlock.visible = status == BuyStatus.LOCKED;
                entry.but_early_unlock.disabled = !(status == BuyStatus.LOCKED);
                entry.but_early_unlock.scale = status == BuyStatus.LOCKED ? Vector2.one : Vector2.zero;
                if( status != BuyStatus.LOCKED )
                    entry.but_early_unlock = null;
            }
        }
            levelScroll.clipToBounds(true);
    }
}
