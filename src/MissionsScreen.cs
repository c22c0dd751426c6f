using System;
using System.Collections;
using System.Globalization;
using UnityEngine;

public class MissionsScreen : MonoBehaviour
{
    public UIToolkit toolkit;
    public UIToolkit DimboToolkit;
    
    public UIToolkit ConfirmationToolkit;
    public UIToolkit ConfirmationDimboToolkit;
    /// <summary>
    /// Always exactly three entries, and UpdateObjectives hides any entry that has no matching
    /// objective.
    /// </summary>
    private readonly MissionsScreen.MissionEntry[] _missionEntries = new MissionsScreen.MissionEntry[3];
    public bool runDialog;
    private UISprite _background;
    private UIText text_wave_title;
    private UIText text_coin_balance;
    private UIText _levelText;
    private UISprite _levelBar;
    private UIText _dailyMissionDescription;
    private UISprite[] _dailyTokens;
    public AudioClip BackButtonSound;
    public AudioClip ButtonSound;
    private JiggleButton _backButton;
    private UIButton _pauseButton;
    readonly private JiggleButton[] _pauseMenuButtons = new JiggleButton[3];
    private bool needsInit = true;

    public static MissionsScreen instance = null;

    /// <summary>
    /// Only the last enabled screen is reachable through instance, and instance is null while that
    /// screen is disabled.
    /// </summary>
    void OnEnable()
    {
        instance = this;
    }

    void OnDisable()
    {
        instance = null;
    }

    public NotEnoughCoinsScreen NotEnoughCoinsScreen;
    
    private int _lastSecondTimerUpdated;

    /// <summary>
    /// Builds every widget once. Show calls it lazily and afterwards only refreshes the text and
    /// visibility.
    /// </summary>
    private void init()
    {
        UIFont redFont = new UIFont(DimboToolkit, "dimbo_red", "dimbo_red.png");
        UIFont whiteFont = new UIFont(DimboToolkit, "dimbo_white", "dimbo_white.png");
        UISprite screenOverlay = this.toolkit.addSprite("background.png", 0, 0);
        
        screenOverlay.pixelsFromTopLeft(-8, -8);
        screenOverlay.scale = new Vector2(Screen.width / 8f + 2f, Screen.height / 8f + 2f);

        this._background = this.toolkit.addSprite("getmorecoins_bg.png", 0, 0);
        this._background.positionCenter();

        this._backButton = JiggleButton.create(this.toolkit, "but_close.png", 0, 0);
        this._backButton.parent = this._background;
        this._backButton.pixelsFromCenter(-130, 190);

        this._backButton.onActivate += delegate (JiggleButton sender)
        {
            this.backButton();
        };

        this._backButton.activationSound = this.BackButtonSound;

        this._pauseButton = UIButton.create(this.toolkit, "but_pause.png", "but_pause.png", 0, 0);
        this._pauseButton.pixelsFromTopRight(32, 28, UIyAnchor.Center, UIxAnchor.Center);

        // In pause mode this button ends the wait loop in Show, which then unpauses the game.
        this._pauseButton.onTouchDown += delegate (UIButton sender) {
            this.runDialog = false;
        };

        // Builds a modal yes/no prompt on the separate confirmation toolkits. Each call creates
        // new widgets, which hideConfirmationMessage destroys.
        Action <string, Action<JiggleButton>> displayConfirmationMessage = (string message, Action<JiggleButton> action) => {
            UIFont confirmationRedFont = new UIFont(this.ConfirmationDimboToolkit, "dimbo_red", "dimbo_red.png");
            UIFont confirmationOrangeFont = new UIFont(this.ConfirmationDimboToolkit, "dimbo_orange", "dimbo_orange.png");
            // This block replaces the pause screen's touch block, and ReleaseTouches in the hide
            // step clears it without restoring the earlier one.
            UIToolkit.BlockTouches(this.ConfirmationToolkit);
            this.ConfirmationToolkit.renderer.enabled = ConfirmationDimboToolkit.renderer.enabled = true;

            UISprite confirmationOverlay = this.ConfirmationToolkit.addSprite("background.png", 0, 0);
            
            confirmationOverlay.pixelsFromTopLeft(-8, -8);
            confirmationOverlay.scale = new Vector2(Screen.width / 8f + 2f, Screen.height / 8f + 2f);

            UISprite confirmationBackground = this.ConfirmationToolkit.addSprite("getmorecoins_bg.png", 0, 0);
            confirmationBackground.scale = Vector2.one * 0.9f;

            confirmationBackground.pixelsFromCenter(0, 0);

            JiggleButton cancelButton = JiggleButton.create(this.ConfirmationToolkit, "but_options2.png");
            cancelButton.pixelsFromCenter(70, -80);
            
            UIText cancelText = confirmationRedFont.addTextInstance(Localization.Get( "CANCEL"), 0, 0);
            cancelText.parent = cancelButton;
            cancelText.textScale = 0.75f;
            cancelText.kerningScale = 0.85f;
            cancelText.updateText();
            cancelText.pixelsFromCenter(5, 0);
            
            JiggleButton okButton = JiggleButton.create(this.ConfirmationToolkit, "but_options2.png");
            okButton.pixelsFromCenter(70, 80);

            UIText okText = confirmationRedFont.addTextInstance(Localization.Get("OK"), 0, 0);
            okText.parent = okButton;
            okText.textScale = 0.75f;
            okText.kerningScale = 0.85f;
            okText.updateText();
            okText.pixelsFromCenter(5, 0);

            UIText confirmationMessageText = confirmationOrangeFont.addTextInstance(message, 0, 0);
            confirmationMessageText.lineWrapWidth = 370f;
            confirmationMessageText.alignMode = UIText.AlignMode.center;
            confirmationMessageText.wrapMode = UIText.LineWrapMode.anywhere;
            confirmationMessageText.pixelsFromCenter(-20, 3);
            confirmationMessageText.textScale = 0.65f;
            confirmationMessageText.kerningScale = 0.85f;
            confirmationMessageText.updateText();

            Action<JiggleButton> hideConfirmationMessage = (JiggleButton button) =>
            {
                UIToolkit.ReleaseTouches();

                confirmationOverlay.destroy();
                confirmationBackground.destroy();
                cancelButton.destroy();
                cancelText.destroy();
                okButton.destroy();
                okText.destroy();
                confirmationMessageText.destroy();

                ConfirmationToolkit.renderer.enabled = ConfirmationDimboToolkit.renderer.enabled = false;
            };

            cancelButton.onActivate += hideConfirmationMessage;
            // The prompt is torn down before the action runs, so a scene load never starts with
            // the overlay still holding touches.
            okButton.onActivate += (JiggleButton button) =>
            {
                hideConfirmationMessage(button);
                action(button);
            };
        };

        var pauseMenuTitles = new[] {"PAUSE_MAIN_MENU", "PAUSE_RESTART", "PAUSE_OPTIONS"};
        // The order must match pauseMenuTitles, because button j uses the title and the action at
        // the same index.
        var pauseMenuActions = new Action<JiggleButton>[] {
            sender => {
                displayConfirmationMessage(Localization.Get("MISSIONS_CONFIRMATION"), confirmButton => GameLoader.LoadSceneWithLoadingScreen("MainMenu"));
            },

            delegate 
            {
                displayConfirmationMessage(Localization.Get("MISSIONS_CONFIRMATION"), confirmButton => GameLoader.LoadSceneWithLoadingScreen(StoreInfo.Get().equippedLevel));
            },

            delegate 
            {
                Application.LoadLevelAdditive("Options");
            }
        };

        for (int j = 0; j < 3; ++j)
        { 
            this._pauseMenuButtons[j] = JiggleButton.create(this.toolkit, "but_options2.png", 0, 0);
            // The buttons sit 160 pixels apart from the bottom, at y offsets -160, 0 and 160.
            this._pauseMenuButtons[j].pixelsFromBottom(1, -160 + 160 * j);
            this._pauseMenuButtons[j].activationSound = this.ButtonSound;
            this._pauseMenuButtons[j].onActivate += pauseMenuActions[j];

            UIText pauseMenuButtonText = redFont.addTextInstance(Localization.Get(pauseMenuTitles[j]), 0, 0);
            pauseMenuButtonText.textScale = 0.6f;
            pauseMenuButtonText.kerningScale = 0.75f;
            pauseMenuButtonText.updateText();
            pauseMenuButtonText.parent = this._pauseMenuButtons[j];
            pauseMenuButtonText.pixelsFromCenter(4, 0);
        }
        
        UIText titleText = redFont.addTextInstance(Localization.Get("MISSIONS"), 0, 0);
        titleText.kerningScale = 0.75f;
        titleText.textScale = 0.75f;
        titleText.alignMode = UIText.AlignMode.center;
        titleText.updateText();
        titleText.parent = this._background;
        titleText.pixelsFromCenter(-106, 0);
        UISprite levelBarBackground = this.toolkit.addSprite("levelbar_bg.png", 0, 0);
        levelBarBackground.parent = this._background;
        levelBarBackground.pixelsFromCenter(-88, 0);
        this._levelBar = this.toolkit.addSprite("levelbar_front.png", 0, 0);
        this._levelBar.parent = this._background;
        this._levelBar.pixelsFromCenter(-88, 0);
        this._levelText = whiteFont.addTextInstance(string.Empty, 0, 0);
        this._levelText.textScale = 0.75f;
        this._levelText.kerningScale = 0.95f;
        this._levelText.parent = this._background;
        this._levelText.updateText();
        this._levelText.pixelsFromCenter(-88, 0);
        UISprite dailyMissionBackground = this.toolkit.addSprite("background_missions.png", 0, 0);
        dailyMissionBackground.parent = this._background;
        dailyMissionBackground.pixelsFromCenter(-53, 0);
        UISprite secondDailyMissionBackground = this.toolkit.addSprite("background_missions.png", 0, 0);
        secondDailyMissionBackground.parent = this._background;
        secondDailyMissionBackground.pixelsFromCenter(-53, 0);
        UIText dailyTitleText = redFont.addTextInstance(Localization.Get("MISSIONS_DAILY"), 0, 0);
        dailyTitleText.alignMode = UIText.AlignMode.center;
        dailyTitleText.lineSpacing = 0.75f;
        dailyTitleText.textScale = 0.5f;
        dailyTitleText.kerningScale = 0.75f;
        dailyTitleText.updateText();
        dailyTitleText.parent = dailyMissionBackground;
        dailyTitleText.pixelsFromLeft(2, 5);
        this._dailyMissionDescription = whiteFont.addTextInstance(string.Empty, 0, 0);
        this._dailyMissionDescription.textScale = 0.8f;
        this._dailyMissionDescription.wrapMode = UIText.LineWrapMode.anywhere;
        this._dailyMissionDescription.lineWrapWidth = 180f;
        this._dailyMissionDescription.updateText();
        this._dailyMissionDescription.parent = dailyMissionBackground;
        this._dailyMissionDescription.pixelsFromLeft(54);
        this._dailyTokens = new UISprite[3];
        for (int k = 0; k < 3; k++)
        {
            UISprite tokenSlot = this.toolkit.addSprite("dailyToken_off.png", 0, 0);
            tokenSlot.parent = dailyMissionBackground;
            // Token k sits (2 - k) * 34 pixels from the right, so token 0 is leftmost and token 2
            // is nearest the right edge.
            tokenSlot.pixelsFromRight(2 + (2 - k) * 34);
            this._dailyTokens[k] = this.toolkit.addSprite("dailyToken" + (k + 1) + ".png", 0, 0);
            this._dailyTokens[k].parent = tokenSlot;
            this._dailyTokens[k].pixelsFromCenter(0, 0);
        }
        for (int l = 0; l < 3; l++)
        {
            MissionsScreen.MissionEntry missionEntry = new MissionsScreen.MissionEntry();
            missionEntry.ObjectiveIndex = l;
            missionEntry.Background = this.toolkit.addSprite("background_missions.png", 0, 0);
            missionEntry.Background.parent = this._background;
            missionEntry.Background.pixelsFromCenter(-3 + l * 50, 0);
            missionEntry.Indicator = this.toolkit.addSprite("indicador_missions.png", 0, 0);
            missionEntry.Indicator.parent = missionEntry.Background;
            missionEntry.Indicator.pixelsFromLeft(0, 8);
            missionEntry.IndicatorNumber = redFont.addTextInstance((l + 1).ToString(CultureInfo.InvariantCulture), 0, 0);
            missionEntry.IndicatorNumber.textScale = 0.8f;
            missionEntry.IndicatorNumber.updateText();
            missionEntry.IndicatorNumber.parent = missionEntry.Indicator;
            missionEntry.IndicatorNumber.pixelsFromCenter(7, 1);
            missionEntry.IndicatorComplete = this.toolkit.addSprite("objective_complete.png", 0, 0);
            missionEntry.IndicatorComplete.parent = missionEntry.Indicator;
            missionEntry.IndicatorComplete.pixelsFromCenter(0, 0);
            missionEntry.Description = whiteFont.addTextInstance(string.Empty, 0, 0);
            missionEntry.Description.textScale = 0.8f;
            missionEntry.Description.wrapMode = UIText.LineWrapMode.anywhere;
            missionEntry.Description.lineWrapWidth = 210f;
            missionEntry.Description.updateText();
            missionEntry.Description.parent = missionEntry.Background;
            missionEntry.Description.pixelsFromLeft(54);
            missionEntry.SkipButton = JiggleButton.create(this.toolkit, "but_price_powerup.png", 0, 0);
            missionEntry.SkipButton.parent = missionEntry.Background;
            missionEntry.SkipButton.pixelsFromBottomRight(1, 8);
            // The entry is stored on the button so that the one shared handler can tell which
            // objective was tapped.
            missionEntry.SkipButton.userData = missionEntry;
            missionEntry.SkipButton.activationSound = this.ButtonSound;
            missionEntry.SkipButton.onActivate += SkipButtonOnOnActivate;
            missionEntry.Price = redFont.addTextInstance(string.Empty, 0, 0);
            missionEntry.Price.textScale = 0.5f;
            missionEntry.Price.kerningScale = 0.75f;
            missionEntry.Price.updateText();

            missionEntry.Price.parent = missionEntry.SkipButton;
            missionEntry.Price.pixelsFromCenter(4, 9);
            missionEntry.SkipText = whiteFont.addTextInstance(Localization.Get("MISSIONS_SKIP"), 0, 0);
            missionEntry.SkipText.textScale = 0.6f;
            missionEntry.SkipText.kerningScale = 1f;
            missionEntry.SkipText.updateText();
            missionEntry.SkipText.parent = missionEntry.Background;
            missionEntry.SkipText.pixelsFromTopRight(1, 45, UIyAnchor.Top, UIxAnchor.Center);
            this._missionEntries[l] = missionEntry;
        }
        this.DimboToolkit.gameObject.SetActive(true);
        this.UpdateObjectives();
        this.needsInit = false;
    }

    private void backButton()
    {
        this.runDialog = false;

        if (GameOverScreen.instance != null)
        {
            GameOverScreen.instance.showTournament = true;
        }
    }

    private void SkipButtonOnOnActivate(JiggleButton jiggleButton)
    {
        var entry = (MissionsScreen.MissionEntry)jiggleButton.userData;

        // Tapping an entry beyond the current mission's objective count does nothing, which can
        // happen when the mission has changed since the screen was built.
        if (MissionsControl.Instance.CurrentMission.Objectives.Length <= entry.ObjectiveIndex)
            return;

        var objective = MissionsControl.Instance.CurrentMission.Objectives[entry.ObjectiveIndex];

        if (objective.IsComplete)
            return;

        // The skip cost is 100 per mission level with a cap of 2000, the same formula
        // UpdateObjectives shows as the price.
        var cost = Mathf.Min(MissionsControl.Instance.Level * 100, 2000);
        if (StoreInfo.Get().coinBalance < cost)
        {
            // Shows how many coins are missing and hides the text toolkit. The ativa call below
            // turns that toolkit back on from Update on a later frame.
            this.StartCoroutine(NotEnoughCoinsScreen.Show(cost - StoreInfo.Get().coinBalance));
            this.DimboToolkit.gameObject.SetActive(false);
            this.ativa();
        }
        else
        {
            Kongregate.instance.salvaDados();
            // The coins are taken before the objective is forced complete, and the view is then
            // refreshed from the new state.
            StoreInfo.Get().coinBalance -= cost;
            objective.ForceCompletion();
            this.UpdateObjectives();
        }
    }
    
    /// <summary>
    /// In pause mode the game is paused instead of touches being blocked, and the matching undo
    /// step runs after the wait loop ends.
    /// </summary>
    public IEnumerator Show (bool behaveAsPauseScreen = false)
    {
        if (behaveAsPauseScreen)
        {
            PauseControl.instance.PauseGame();
        }
        else
        {
            UIToolkit.BlockTouches(this.toolkit, this.DimboToolkit);
        }

        if (this.needsInit)
            this.init ();

        this.UpdateObjectives();
    
        this.toolkit.gameObject.SetActive (true);
        
        if (behaveAsPauseScreen)
        {
            // In pause mode the panel is placed below the first pause button but never above y
            // equals 1.
            this._background.position = new Vector2(_background.position.x, Mathf.Max(1f, _pauseMenuButtons[0].position.y - _pauseMenuButtons[0].height - _background.height));
        }
        else
        {
            this._background.pixelsFromCenter(0, 0);
        }
        // Each button's disabled flag is set and its opposite becomes visibility, so only one of
        // back and pause is active, and the pause menu buttons follow the pause button.
        this._backButton.visible = !(this._backButton.disabled = behaveAsPauseScreen);
        this._pauseButton.visible = !(this._pauseButton.disabled = !behaveAsPauseScreen);

        foreach (var button in _pauseMenuButtons)
        {
            button.visible = !(button.disabled = !behaveAsPauseScreen);
        }
        
        this.runDialog = true;
        
        while (this.runDialog)
            yield return 0;

        this.toolkit.gameObject.SetActive(false);

        if (behaveAsPauseScreen)
        {
            PauseControl.instance.UnpauseGame();
        }
        else
        {
            UIToolkit.ReleaseTouches ();
        }
    }

    bool ativaDialog = false;

    float tempoAtual, tempo;
    private void ativa()
    {
        this.ativaDialog = true;
    }

    public void Update()
    {
        // P or Escape closes the screen in either mode, even while it is not shown.
        if (Input.GetKeyDown(KeyCode.P) || Input.GetKeyDown(KeyCode.Escape))
        {
            this.runDialog = false;
        }
        
        if ( ativaDialog )
        {
            tempoAtual = Time.time;
            
            // tempo equal to zero marks the start of a new wait, so the toolkit comes back on the
            // first frame whose time is past the start.
            if ( tempo == 0 )
                tempo = Time.time;
            
            if ( (tempoAtual - tempo) > .001 )
            {
                this.DimboToolkit.gameObject.SetActive(true);
                
                tempo = 0;
                ativaDialog = false;
            }
        }

        if (!runDialog)
            return;

        // Realtime is used because the daily countdown must keep ticking while the game is paused,
        // and it is redrawn once per whole second.
        int secondsSinceStart = Mathf.FloorToInt(Time.realtimeSinceStartup);
        if (secondsSinceStart != this._lastSecondTimerUpdated)
        {
            this._lastSecondTimerUpdated = secondsSinceStart;
            this.UpdateDaily();
        }
    }

    public void UpdateObjectives()
    {
        MissionsControl.Mission currentMission = MissionsControl.Instance.CurrentMission;
        for (int i = 0; i < 3; i++)
        {
            if (i >= currentMission.Objectives.Length)
            {
                this._missionEntries[i].Background.visible = false;
            }
            else
            {
                this._missionEntries[i].Background.visible = true;
                MissionsControl.ObjectiveDefinition objective = currentMission.Objectives[i];
                bool isComplete = objective.IsComplete;
                this._missionEntries[i].Description.text = objective.DescriptiveString;
                this._missionEntries[i].Description.updateText();
                this._missionEntries[i].IndicatorNumber.visible = !isComplete;
                this._missionEntries[i].IndicatorComplete.visible = isComplete;
                this._missionEntries[i].Description.color = (isComplete ? Color.gray : Color.white);
                this._missionEntries[i].SkipText.visible = !isComplete;
                this._missionEntries[i].SkipButton.visible = !isComplete;
                this._missionEntries[i].SkipButton.disabled = isComplete;
                this._missionEntries[i].Price.text = Mathf.Min(MissionsControl.Instance.Level * 100, 2000).ToString();
                this._missionEntries[i].Price.updateText();
            }
        }
        this._levelText.text = Localization.Get("MISSIONS_LEVEL").Replace("{level}", MissionsControl.Instance.Level.ToString());
        this._levelText.updateText();
        this._levelBar.clipToRect(new Rect(this._levelBar.globalPosition.x, this._levelBar.globalPosition.y, this._levelBar.width * MissionsControl.Instance.CurrentLevelProgress, this._levelBar.height), true);
        this.UpdateDaily();
    }

    public void UpdateDaily()
    {
        this._dailyMissionDescription.text = (MissionsControl.Instance.HasDailyMissionAvailable ?
            "Get the three tokens to complete the daily mission. You got 2 of 3." :
            "Daily Mission complete! Next daily mission available in " + MissionsControl.Instance.TimeUntilNextDailyMission);
        // This overwrites the line above, so only the localized text is shown.
        this._dailyMissionDescription.text = (MissionsControl.Instance.HasDailyMissionAvailable ?
            Localization.Get("MISSIONS_DAILY_ONGOING").Replace("{tokens}", MissionsControl.Instance.DailyTokens.ToString()) :
            Localization.Get("MISSIONS_DAILY_DONE").Replace("{time}", MissionsControl.Instance.TimeUntilNextDailyMission));
        this._dailyMissionDescription.updateText();
        for (int i = 0; i < 3; i++)
        {
            // All tokens show once the daily mission is done. Otherwise token i shows only if more
            // than i tokens have been collected.
            this._dailyTokens[i].visible = (!MissionsControl.Instance.HasDailyMissionAvailable || MissionsControl.Instance.DailyTokens > i);
        }
    }

    public class MissionEntry
    {
        public int ObjectiveIndex;
        public UISprite Background;
        public UISprite Indicator;
        public UIText IndicatorNumber;
        public UISprite IndicatorComplete;
        public UIText Description;
        public JiggleButton SkipButton;
        public UIText SkipText;
        public UIText Price;
    }
}
