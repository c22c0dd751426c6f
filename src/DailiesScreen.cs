/*
 * Runs a modal daily-missions dialog. A coroutine blocks touches, shows the panel and waits until
 * the close button clears runDialog, then hides both toolkits and releases touches. The panel is
 * built once and shows three star sprites, one prize box per entry of MissionsControl.DailyRewards
 * and a countdown line. In the prize row, the current reward level glows and earlier days are
 * checked. While the dialog runs, Update refreshes the countdown once per real-time second.
 */
using UnityEngine;
using System;
using System.Collections;

public class DailiesScreen : MonoBehaviour {
	
	public UIToolkit toolkit, DimboToolkit;
	private bool runDialog;
	
	private UISprite _background;
	private UIText text_wave_title,text_coin_balance;
	
	public AudioClip BackButtonSound;
	public AudioClip ButtonSound;
	private JiggleButton _backButton;
	/// <summary>
	/// The whole second of realtimeSinceStartup last used to refresh the countdown, starting at 0.
	/// </summary>
	private int _lastSecondTimerUpdated = 0;
	private UIText _nextDailyMissionIn;
	
	
	private bool needsInit = true;

	private void init() {
		UIFont title_font = new UIFont(DimboToolkit,"dimbo_red","dimbo_red.png");
		UIFont editable_font = new UIFont(DimboToolkit,"dimbo_orange","dimbo_orange.png");
		UIFont white_font = new UIFont(DimboToolkit,"dimbo_white","dimbo_white.png");
	
		UISprite bg = toolkit.addSprite("background.png");
		bg.pixelsFromTopLeft(-8, -8);
		bg.scale = new Vector2(Screen.width / 8.0f + 2.0f, Screen.height / 8.0f + 2.0f);
		
		
		_background = toolkit.addSprite("getmorecoins_bg.png");
		_background.positionCenter();
		
		_backButton = JiggleButton.create(toolkit, "but_close.png");
		_backButton.parent = _background;
		_backButton.pixelsFromCenter(-130, +190);

		// Clearing the flag ends the wait loop in Show on its next frame.
		_backButton.onActivate += (JiggleButton sender) => {
			runDialog = false;
		};
		_backButton.activationSound = BackButtonSound;

		UIText daily_missions_title = title_font.addTextInstance(Localization.Get("MISSIONS_DAILY_LONG_NAME"), 0, 0);
		daily_missions_title.kerningScale = 0.75f;
		daily_missions_title.textScale = 0.75f;
		daily_missions_title.alignMode = UIText.AlignMode.Center;
		daily_missions_title.updateText();
		daily_missions_title.parent = _background;
		daily_missions_title.pixelsFromCenter(-106, 0);
		
		UIText daily_missions_description = white_font.addTextInstance(Localization.Get("MISSIONS_DAILY_GENERIC_DESCRIPTION"), 0, 0);
		daily_missions_description.parent = _background;
		daily_missions_description.pixelsFromCenter(-70, 0);
		daily_missions_description.alignMode = UIText.AlignMode.Center;
		daily_missions_description.updateText();
	
		for(int i = 0; i < 3; i++)
		{
			UISprite dailyProgress = toolkit.addSprite("dailyStar" + (i +1) + ".png");
			dailyProgress.parent = _background;
			// Offsets of (i - 1) * 60 place the three stars at -60, 0 and 60 pixels around the
			// centre.
			dailyProgress.pixelsFromCenter(-20, (i - 1) * 60);
		}
			
		_nextDailyMissionIn = white_font.addTextInstance(string.Empty, 0, 0);
		_nextDailyMissionIn.parent = _background;
		_nextDailyMissionIn.pixelsFromCenter(16, 0, UIyAnchor.Center, UIxAnchor.Center);
		
		for(int i = 0; i < MissionsControl.DailyRewards.Length; i++) {
			// The box at the current reward level glows; for example, level 2 makes the third box
			// glow.
			UISprite prize = toolkit.addSprite((i == MissionsControl.Instance.DailyRewardLevel)? "prizesBgGlow.png": "prizesBg.png");
			prize.parent = _background;
			// Boxes step 70 pixels apart with index 2 at offset 0, so index 0 sits at -140 and
			// index 4 at +140.
			prize.pixelsFromBottom(14, (i-2) * 70);
			
			// Day labels count from 1, so index 0 reads as day 1.
			UIText dayLabel = editable_font.addTextInstance(Localization.Get("MISSIONS_DAILY_DAY_NUMBER").Replace("{day}", (i + 1).ToString()), 0, 0);
			dayLabel.parent = prize;
			dayLabel.pixelsFromTop(10, 0);
			dayLabel.textScale = .5f;
			dayLabel.kerningScale = .85f;
			dayLabel.updateText();
			
			UISprite prize_medal = null;
			
			MissionsControl.MissionReward dailyReward = MissionsControl.DailyRewards[i];
			// A reward type other than these two gets no medal sprite, which is why prize_medal is
			// checked for null below.
			switch(dailyReward.Type) {
				case MissionsControl.MissionReward.RewardType.Coins:
					prize_medal = toolkit.addSprite("prizeCoin.png");
					
					UISprite dailyCoin = toolkit.addSprite("coin.png");
					dailyCoin.parent = prize;
					dailyCoin.pixelsFromBottomLeft(9, 7);

					UIText dailyCoinQuantity = white_font.addTextInstance(dailyReward.Quantity.ToString(), 0, 0);
					dailyCoinQuantity.updateText();
					dailyCoinQuantity.parent = dailyCoin;
					dailyCoinQuantity.pixelsFromRight(2, -4, UIyAnchor.Center, UIxAnchor.Left);
					break;
				case MissionsControl.MissionReward.RewardType.LastResortPowerup:
					prize_medal = toolkit.addSprite("prizeLastResort.png");
					
					UIText quantity_label = white_font.addTextInstance(Localization.Get("MISSIONS_REWARD_NOTIFIER_DESCRIPTION_LASTRESORTPOWERUP").Replace("{quantity}", dailyReward.Quantity.ToString()), 0, 0);
					quantity_label.textScale = 0.85f;
					quantity_label.parent = prize;
					quantity_label.wrapMode = UIText.LineWrapMode.WrapContent;
					quantity_label.lineSpacing = 0.8f;
					quantity_label.lineWrapWidth = 60;
					quantity_label.pixelsFromBottom(10, 0);
					quantity_label.alignMode = UIText.AlignMode.Center;
					quantity_label.updateText();
					break;
			}

			// Days before the current level get a check mark; with level 2, days 1 and 2 are
			// checked.
			if (MissionsControl.Instance.DailyRewardLevel > i) {
				UISprite daily_progress_check = toolkit.addSprite("objective_complete.png");
				daily_progress_check.parent = prize;
				daily_progress_check.pixelsFromTopRight(-5, -5);
			}	
		
			if(prize_medal != null) {
				prize_medal.parent = prize;
				prize_medal.pixelsFromCenter(0, 0);
			}
			
		}
		
		DimboToolkit.gameObject.SetActive(true);
		UpdateDailyPrizes();
		needsInit = false;
		
	}
	
	/// <summary>
	/// Callers run this as a coroutine and can yield on it to wait until the dialog closes.
	/// </summary>
	public IEnumerator Show() {
		UIToolkit.BlockTouches(toolkit, DimboToolkit);
		
		if (needsInit)
		{
			init();
		}
		
		UpdateDailyPrizes();
		
		toolkit.gameObject.SetActive(true);
		DimboToolkit.gameObject.SetActive(true);
		// The panel is re-centred each time the dialog opens.
		_background.pixelsFromCenter(0, 0);

        runDialog = true;
        // Yields one frame at a time until the close button's handler sets runDialog to false.
        while (runDialog) {
            yield return null;
        }
		
		toolkit.gameObject.SetActive(false);
		DimboToolkit.gameObject.SetActive(false);
		UIToolkit.ReleaseTouches();
    }
	
	public void Update()
	{
		if (!runDialog)
		{
			return;
		}
		
		// realtimeSinceStartup keeps counting when Time.timeScale is zero, so the countdown still
		// ticks while the game is paused.
		int secondsTimer = Mathf.FloorToInt(Time.realtimeSinceStartup);
		if (secondsTimer != _lastSecondTimerUpdated)
		{
			_lastSecondTimerUpdated = secondsTimer;
			UpdateDaily();
		}
	}
	
	public void UpdateDailyPrizes()
	{
		UpdateDaily();
	}
	
	/// <summary>
	/// Writes the countdown only when no daily mission is available; otherwise the text keeps
	/// whatever it last showed.
	/// </summary>
	public void UpdateDaily()
	{
		if (!MissionsControl.Instance.HasDailyMissionAvailable)
		{
			_nextDailyMissionIn.text = Localization.Get("MISSIONS_DAILY_AVAILABLE_IN").Replace("{time}", MissionsControl.Instance.TimeUntilNextDailyMission);
			_nextDailyMissionIn.updateText();
		}
	}
}
