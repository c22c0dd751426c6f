/*
 * Shows queued achievement notifications one at a time in a tray that pops in, holds and pops out.
 * DisplayAchievements switches the toolkit on and starts Show. Show builds the sprites and texts
 * on its first run, then empties AchievementControl's queue, setting both texts, playing a sound
 * and animating the background's scale for each message. When the queue is empty it switches the
 * toolkit off again. The toolkit's active state therefore doubles as the "already showing" flag
 * that keeps a second run from starting.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AchievementTray : MonoBehaviour
{
	public const int TrayWidth = 315;
	public const int TrayHeight = 70;

	public UIToolkit toolkit;
	public UIToolkit DimboToolkit;

	private UISprite background;
	private UIText achievementHeadline;
	private UIText achievementMessageText;
	
	public AudioClip achievementSound;
	
	private void init()
	{
		// Text offsets below are given in base pixels and multiplied by this factor; with a
		// multiplier of 2 the message text sits at (112, 78).
		int pixelDensityMultiplier = UIRelative.pixelDensityMultiplier();

		background = toolkit.addSprite("notificador_bg.png");
		background.pixelsFromBottom(10);

		UISprite icon = toolkit.addSprite("achievements_icon.png");
		icon.parent = background;
		icon.pixelsFromLeft(10);

		UIFont redFont = new UIFont(DimboToolkit, "dimbo_red", "dimbo_red.png");
		achievementMessageText = redFont.addTextInstance(string.Empty, 0, 0);
		achievementMessageText.textScale = 0.5f;
		achievementMessageText.kerningScale = 0.8f;
		achievementMessageText.parent = background;
		achievementMessageText.position = new Vector2(56 * pixelDensityMultiplier, 39 * pixelDensityMultiplier);

		UIFont whiteFont = new UIFont(DimboToolkit, "dimbo_white", "dimbo_white.png");
		achievementHeadline = whiteFont.addTextInstance(string.Empty, 0, 0);
		achievementHeadline.parent = background;
		achievementHeadline.position = new Vector2(56 * pixelDensityMultiplier, 10 * pixelDensityMultiplier);
		
		// Cleared so that later runs of Show reuse these sprites and texts instead of adding new
		// ones to the toolkit.
		needsInit = false;
	}

	void Start()
	{
		// The tray stays hidden until DisplayAchievements turns it on.
		toolkit.gameObject.SetActive(false);
	}

	bool needsInit = true;
	public void DisplayAchievements()
	{
		// While a run is active this returns early; messages queued in the meantime are still
		// picked up by the running loop, which checks the queue again after each message.
		if(toolkit.gameObject.activeInHierarchy) return;
		toolkit.gameObject.SetActive(true);
		StartCoroutine(Show());
	}

	public IEnumerator Show()
	{
		if(needsInit)
		{
			init();
		}

		// HD screens settle at scale 1 after overshooting to 1.5; other screens settle at 0.8
		// after overshooting to 1.
		float targetScale = UI.instance.isHD ? 1f : 0.8f;
		float maxScale = UI.instance.isHD ? 1.5f : 1f;

		while(AchievementControl.instance.HasAchievementMessage())
		{
			KeyValuePair<string, string> achievementToDisplay = AchievementControl.instance.GetNextAchievementMessage();
			
			achievementHeadline.text = achievementToDisplay.Key;
			achievementHeadline.updateText();
			
			achievementMessageText.text = achievementToDisplay.Value;
			achievementMessageText.updateText();
			
			// Camera.main can be null, in which case the sound plays at the world origin.
			AudioSource.PlayClipAtPoint(achievementSound, Camera.main != null ? Camera.main.transform.position : Vector3.zero);
			
			// Each message takes about 3.6 seconds: 0.2 s growing from zero to max, 0.1 s settling
			// to target, a 3 s hold, 0.1 s back to max, then 0.2 s shrinking to zero.
			UIAnimation anim = background.scaleFromTo(0.2f, Vector3.zero, Vector3.one * maxScale, Easing.Sinusoidal.easeOut);
			yield return anim.chain();


			anim = background.scaleFromTo(0.1f, Vector3.one * maxScale, Vector3.one * targetScale, Easing.Sinusoidal.easeIn);
			yield return anim.chain();

			yield return new WaitForSeconds(3f);

			anim = background.scaleFromTo(0.1f, Vector3.one * targetScale, Vector3.one * maxScale, Easing.Sinusoidal.easeOut);
			yield return anim.chain();

			anim = background.scaleFromTo(0.2f, Vector3.one * maxScale, Vector3.zero, Easing.Sinusoidal.easeIn);
			yield return anim.chain();
		}
		
		toolkit.gameObject.SetActive(false);
	}
}
