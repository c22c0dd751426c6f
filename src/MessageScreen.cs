using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Parse;

public class MessageScreen : MonoBehaviour
{
	public UIToolkit toolkit;
	public UIToolkit DimboToolkit;

	bool needsInit = true;

	bool runDialog = false;

	UISprite dialogBackground;

	UIText text_wave_title, text_coin_balance, _descriptionText;

	public UIToolkit uitoolkitToDisable;
	public AudioClip BackButtonSound;

	void init ()
	{
		UIFont font = new UIFont ( DimboToolkit, "dimbo_white", "dimbo_white.png" );
		UISprite bg = toolkit.addSprite ("background.png", 0, 0);
		
		bg.pixelsFromTopLeft (-8, -8);
		bg.scale = new Vector2 (Screen.width / 8f + 2f, Screen.height / 8f + 2f);	

		UISprite cBg = toolkit.addSprite ("cannons_bg.png", 0, 0);
		cBg.pixelsFromCenter (0, 0);
		cBg.centerize ();
		cBg.scale = new Vector2 (1.2f, 0.8f);
	
		JiggleButton closeButton = JiggleButton.create (this.toolkit, "close_upgrade.png", 0, 0);
		
		closeButton.pixelsFromCenter (-80, -112);
		closeButton.onActivate += delegate(JiggleButton sender) {			
			this.runDialog = false;
		};
		
		closeButton.activationSound = BackButtonSound;

		string msg =  string.Empty;
		_descriptionText = font.addTextInstance ( msg, 0, 0); 
			
		_descriptionText.lineWrapWidth = 200;
		_descriptionText.wrapMode = UIText.LineWrapMode.anywhere;
		_descriptionText.alignMode = UIText.AlignMode.center;
		_descriptionText.updateText();	
		_descriptionText.pixelsFromCenter ( 0, 0);
	
		needsInit = false;
		
		DimboToolkit.gameObject.SetActive(true);
	}

	/// <summary>
	/// Reads the dropped digits left to right: the first digit under '5' rounds down, the first
	/// over '5' rounds up, and a '5' moves on to the next digit. All fives or an empty string round
	/// down.
	/// </summary>
	static int determineRounding ( string decimals )
	{
		for (int i = 0; i < decimals.Length; i++)
		{
			char c = decimals[i];
			if (c < '5')
				return 0;
			if (c > '5')
				return 1;
		}
		return 0;
		
	}
	/// <summary>
	/// Shortens a balance to about three significant digits with a k or m suffix. 12345 gives
	/// "12.3k", 9999 gives "10k", 500 gives "500" and 0 gives "0".
	/// </summary>
	static string formatNumberUnits ( int balance )
	{
		if ( balance == 0 )
			return "0";
		
		int powMoney = 0;		
		string sufix = string.Empty;		
		// The k suffix starts at 9999, not 10000, and the m suffix starts at 9999999.
		if ( balance >= 9999 )
		{
			powMoney = 3;
			sufix = "k";
		}
		if ( balance >= 9999999 )
		{
			powMoney = 6;
			sufix = "m";
		}
		
		string resto = balance.ToString();                        
		// l is the number of digits left of the decimal point once scaled, and fractionDigits is how many
		// fractional digits are needed to reach three digits.
		int l = resto.Length - powMoney;
		int fractionDigits = Mathf.Max (3 - l, 0);
	
		// With three or more whole digits there is no fraction, so 123456 gives "123" plus "456"
		// and rounds to "123k".
		if (fractionDigits == 0)
		{
			string n = resto.Substring(0, l);
			string n2 = resto.Substring(l, powMoney);
			int rounding = determineRounding( n2 );
			if (rounding == 1)
				n = (int.Parse(n) + 1).ToString();
			
			return (n + sufix);
		}
		int index = Mathf.Min (l + fractionDigits, resto.Length);
		string f = resto.Substring(0, index);
		string g = resto.Substring(index, resto.Length - index);
		// keptFractionDigits is the count of fractional digits kept in f.
		int keptFractionDigits = f.Length - l;
		if (g.Length > 0)
		{
			int fractionRounding = determineRounding( g );
			// Rounding adds one to the joined digits, so 99999 gives "99" plus "999" and becomes
			// "100", which the split below shows as "10.0" and trims to "10k".
			if (fractionRounding == 1)
				f = (int.Parse(f) + 1).ToString();
		}
		string a = f.Substring(0, f.Length - keptFractionDigits);
		string b = f.Substring(f.Length - keptFractionDigits);
		// A fraction of all zeros is dropped, so "10.0k" is shown as "10k".
		if (b.Length == 0 || int.Parse(b) == 0)
		{
			return a + sufix;
		}
		return a + "." + b + sufix;	
	}

	
	/// <summary>
	/// Coroutine that shows the message and waits until the close button clears runDialog. The
	/// caller must run it with StartCoroutine to wait on the result.
	/// </summary>
	public IEnumerator Show ( string message )
	{
		if ( needsInit )
			this.init();
				
		this.toolkit.gameObject.SetActive(true);										
		DimboToolkit.gameObject.SetActive(true);
		// Touches are blocked outside this toolkit while the dialog is up, and released only after
		// the close button ends the wait loop.
		UIToolkit.BlockTouches (toolkit);
		
		_descriptionText.text = message;
		_descriptionText.updateText();
		
		runDialog = true;
				
		while ( runDialog )
			yield return 0;
	
		this.toolkit.gameObject.SetActive(false);							
		DimboToolkit.gameObject.SetActive(false);
		UIToolkit.ReleaseTouches ();
	}
}
