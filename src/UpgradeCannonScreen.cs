/*
 * Shows a modal cannon-upgrade dialog. The Show coroutine switches off the toolkits under
 * ToolkitToDisable, then builds the dialog on first use or reactivates it. It fills in the
 * cannon's name, upgrade stars, price and next-level description, then waits until Cancel or the
 * buy button clears runDialog before hiding itself and switching those toolkits back on. Buying
 * goes through StoreInfo.BuyCannonUpgrade with the cannon id saved by Show.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UpgradeCannonScreen : MonoBehaviour
{
	public enum UpgradeType
	{
		Power,
		Ammo,
		Speed,
		Reload
	}
	
	public UIToolkit toolkit;
	public UIToolkit DimboToolkit;
	
	/// <summary>
	/// runDialog keeps Show's wait loop running; each button handler sets it to false to close the
	/// dialog.
	/// </summary>
	private bool needsInit = true,
				runDialog = false;
	
	private UIFont
		font_item_title;
	private UISprite dialogBackground;
	private UIText text_wave_title,
					text_coin_balance;
	
	public UIToolkit ToolkitToDisable;
	
	public AudioClip
		BackButtonSound,
		ButtonSound;
			
	private string _cannonId;
	private JiggleButton _backButton;
	private UISprite[] _starsOff;
	private UISprite[] _starsOn;
	private UIText _cannonName;
	private UIText _priceText;
	private UIText _upgradeDescription;
	
	/// <summary>
	/// Builds the buttons, texts and both star rows once; Show fills in the values for each cannon
	/// every time it runs.
	/// </summary>
	private void init()
	{
		UIFont redFont = new UIFont(DimboToolkit, "dimbo_red", "dimbo_red.png");
		UIFont whiteFont = new UIFont(DimboToolkit, "dimbo_white", "dimbo_white.png");
		
		font_item_title = new UIFont(DimboToolkit, "dimbo_orange", "dimbo_orange.png");

		_backButton = JiggleButton.create(toolkit, "but_price.png", 0, 0);
		_backButton.pixelsFromCenter(70, -90);
		_backButton.onActivate += sender =>
		{
			runDialog = false;
		};
		_backButton.activationSound = BackButtonSound;
		
		UIText text_exit = redFont.addTextInstance("Cancel", 0, 0);
		text_exit.kerningScale = 0.8f;
		text_exit.textScale = 0.5f;
		text_exit.alignMode = UIText.AlignMode.Center;
		text_exit.updateText();
		text_exit.parent = _backButton;
		text_exit.pixelsFromCenter(5, 0);

		JiggleButton _buyWeaponButton = JiggleButton.create(toolkit, "but_price_powerup.png", 0, 0);
		_buyWeaponButton.activationSound = ButtonSound;
		_buyWeaponButton.onActivate += buyUpgrade;
		_buyWeaponButton.pixelsFromCenter(70, 90);
		
		// Show overwrites this text with the cost from StoreInfo before the dialog is used.
		_priceText = font_item_title.addTextInstance("5000", 0, 0);
		_priceText.textScale = 0.6f;
		_priceText.kerningScale = 0.9f;
		_priceText.parent = _buyWeaponButton;
		_priceText.pixelsFromCenter(5, 8);
		_priceText.updateText();

		UIText text_upgradeString = font_item_title.addTextInstance(Localization.Get("INGAME_STORE_CANNON_UPGRADE"), 0, 0);
		text_upgradeString.kerningScale = 0.75f;
		text_upgradeString.textScale = 1f;
		text_upgradeString.alignMode = UIText.AlignMode.Center;
		text_upgradeString.updateText();
		
		text_upgradeString.pixelsFromCenter(-70, 0);
		
		_cannonName = whiteFont.addTextInstance(string.Empty, 0, 0);
		_cannonName.kerningScale = 1f;
		_cannonName.textScale = 1f;
		_cannonName.alignMode = UIText.AlignMode.Center;
		_cannonName.updateText();
		_cannonName.pixelsFromCenter(-40, 0);

		_starsOff = new UISprite[3];
		_starsOn = new UISprite[3];
		for (int i = 0; i < 3; i++)
		{
			_starsOff[i] = toolkit.addSprite("star_off.png", 0, 0);
			// Stars sit at offsets -25, 0 and 25; each slot has an off and an on sprite, and Show
			// makes exactly one of them visible.
			_starsOff[i].pixelsFromCenter(-20, (i - 1) * 25);
			
			_starsOn[i] = toolkit.addSprite("star_on.png", 0, 0);
			_starsOn[i].pixelsFromCenter(-20, (i - 1) * 25);
		}
		
		_upgradeDescription = whiteFont.addTextInstance(string.Empty, 0, 0);
		_upgradeDescription.lineWrapWidth = 250;
		_upgradeDescription.wrapMode = UIText.LineWrapMode.Wrap;
		_upgradeDescription.alignMode = UIText.AlignMode.Center;
		_upgradeDescription.textScale = 0.8f;
		_upgradeDescription.kerningScale = 0.9f;
		_upgradeDescription.pixelsFromCenter(20, 0);
		
		needsInit = false;
	}
	
	/// <summary>
	/// The dialog closes right after the purchase call, whatever that call does.
	/// </summary>
	private void buyUpgrade(JiggleButton jiggleButton)
	{
		StoreInfo.Get().BuyCannonUpgrade(_cannonId);

		runDialog = false;
	}
	
	/// <summary>
	/// Must run as a coroutine and only finishes once the dialog is closed, so a caller yielding on
	/// it resumes after the player's choice.
	/// </summary>
	public IEnumerator Show(ItemInfo cannonInfo)
	{
		if (ToolkitToDisable == null)
			ToolkitToDisable = GameControl.instance.IngameStoreScreen.toolkit;
		
		// GetComponentsInChildren without true skips inactive objects, so only toolkits active at
		// this moment are switched off and later back on.
		foreach (UIToolkit t in ToolkitToDisable.GetComponentsInChildren<UIToolkit>())
		{
			t.enabled = false;
			t.renderer.enabled = false;
		}
		
		if (needsInit)
		{
			init();
		}
		else
		{
			toolkit.gameObject.SetActive(true);
		}
		
		_cannonId = cannonInfo.id;
		_cannonName.text = cannonInfo.name;
		_cannonName.updateText();

		for (int i = 0; i < 3; i++)
		{
			// A star is lit when upgradeLevel is greater than its index, so level 2 lights stars 0
			// and 1 and leaves the third off.
			_starsOn[i].visible = cannonInfo.upgradeLevel > i;
			_starsOff[i].visible = !_starsOn[i].visible;
		}
		
		_priceText.text = StoreInfo.Get().GetCannonUpgradeCost(_cannonId).ToString();
		_priceText.updateText();

		// The level shown is the next one, upgradeLevel + 1, and the description is looked up by
		// the cannon id.
		_upgradeDescription.text = string.Format("Level {0}: ", cannonInfo.upgradeLevel + 1) + Localization.Get("UPGRADE_DESCRIPTION_" + cannonInfo.id);
		_upgradeDescription.updateText();

		runDialog = true;
		// Polls once per frame until a button handler clears runDialog.
		while (runDialog)
		{
	    	yield return null;
		}
		
		toolkit.gameObject.SetActive(false);
		foreach (UIToolkit t in ToolkitToDisable.GetComponentsInChildren<UIToolkit>())
		{
			t.enabled = true;
			t.renderer.enabled = true;
		}
	}
}
