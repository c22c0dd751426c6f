/*
 * Runs a scripted tutorial one step at a time. init builds a UI object for each TutorialStep and
 * fades it out. DoStep starts StepCoroutine, which fades the current step's object out, spawns any
 * enemy, powerup or crate the new step needs, then fades the new object in and, for timed steps,
 * schedules the next one. Update lets P or Escape end the tutorial and keeps some step objects
 * pinned above a spawned game object on screen. MostRecentStep, _currentStep and _tutorialSkipped
 * are shared by all running step coroutines and decide which of them may still act, and Show must
 * run before any step so that _stepSprites is filled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Easing;

public class Tutorial : MonoBehaviour
{
	/// <summary>
	/// NoStep is the first member, so it is the default of _currentStep and MostRecentStep; it
	/// means nothing is shown, and moving to it ends the tutorial.
	/// </summary>
	public enum TutorialStep
	{
		NoStep,
		YouHaveToProtectTheBridge,
		DontLetAnyoneCrossIt,
		CutsceneCameraDelay,
		Movement,
		ClickHereToShoot,
		DontLetThemCross,
		ShootTheRunners,
		ShootTheRunnersTryAgain,
		SomeAreTougher,
		SomeAreTougherTryAgain,
		PowerUpsAndCrates,
		UsePowerUp,
		Crates,
		Final,
	}
	
	/// <summary>
	/// Cleared at the end of init, so Show builds the UI only on its first call.
	/// </summary>
	private bool needsInit = true;
	
	public UIToolkit toolkit;
	public UIToolkit DimboToolkit;
	public WaveController waveController;
	/// <summary>
	/// UI object faded in for each step; NoStep has no entry, CutsceneCameraDelay maps to an empty
	/// object, and both TryAgain steps map to the same text.
	/// </summary>
	private readonly Dictionary<TutorialStep, UIObject> _stepSprites = new Dictionary<TutorialStep, UIObject>();
	private GameOptions options = GameOptions.Get();
	private TutorialStep _currentStep;
	/// <summary>
	/// Object that Update keeps the current arrow positioned over; set by the steps that spawn
	/// something and kept until another spawn replaces it.
	/// </summary>
	private GameObject _gameObjectToPointTo;
	private List<UISprite> _spritesToGlow = new List<UISprite>();
	private UIButton _skipButton;
	private UIText _tutorialTitle;
	/// <summary>
	/// Once true, every pending or later step coroutine stops at its next check.
	/// </summary>
	private bool _tutorialSkipped;
	
	public AudioClip ButtonSound;

	public TutorialStep CurrentStep
	{
		get { return _currentStep; }
	}

	/// <summary>
	/// Creates every step's UI already transparent (Fade with duration 0), so StepCoroutine only
	/// ever fades objects in and out; the skip button stays disabled until the first step has faded
	/// in.
	/// </summary>
	private void init() {
		// Label widths below are divided by this multiplier before being used as pixel offsets.
		int p = UIRelative.pixelDensityMultiplier();
		UIFont redFont = new UIFont(DimboToolkit, "dimbo_red", "dimbo_red.png");
		UIFont orangeFont = new UIFont(DimboToolkit, "dimbo_orange", "dimbo_orange.png");
		
		_skipButton = UIButton.create(toolkit, "skip.png", "skip.png", 0, 0);
		_skipButton.pixelsFromTopRight(78, 42);
		_skipButton.onTouchDown +=  skipCallback;
		_skipButton.touchDownSound = ButtonSound;
		_skipButton.disabled = true;
		
		UIText text_skip = redFont.addTextInstance(Localization.Get("TUTORIAL_SKIP"), 0, 0);
		text_skip.kerningScale = 0.73f; 
		text_skip.textScale = 0.67f;
		text_skip.updateText();
		
		text_skip.parent = _skipButton;
		text_skip.pixelsFromCenter(5, -5);
		
		
		_tutorialTitle = redFont.addTextInstance(Localization.Get("TUTORIAL"), 0, 0);
		_tutorialTitle.textScale = 0.82f;
		_tutorialTitle.kerningScale = 0.72f;
		_tutorialTitle.updateText();
		_tutorialTitle.pixelsFromTop(44);
		
		UIText protectBridgeText = orangeFont.addTextInstance(Localization.Get("TUTORIAL_PROTECT_THE_BRIDGE"), 0, 0);
		protectBridgeText.alignMode = UIText.AlignMode.Center;
		protectBridgeText.textScale = 0.5f;
		protectBridgeText.kerningScale = 0.8f;
		protectBridgeText.updateText();
		protectBridgeText.pixelsFromTop(80);
		Fade(protectBridgeText, false, 0.0f);
		_stepSprites[TutorialStep.YouHaveToProtectTheBridge] = protectBridgeText;
		
		UISprite tutSeta2 = toolkit.addSprite("seta_2.png", 0, 0);
		tutSeta2.centerize();
		tutSeta2.pixelsFromCenter(-4, 0);	
		
		UIText dontCrossText = orangeFont.addTextInstance(Localization.Get("TUTORIAL_DONT_CROSS_IT"), 0, 0);
		dontCrossText.alignMode = UIText.AlignMode.Center;
		dontCrossText.textScale = 0.5f;
		dontCrossText.kerningScale = 0.8f;
		dontCrossText.updateText();
		dontCrossText.parent = tutSeta2;
		dontCrossText.pixelsFromTop(-40);
		Fade(tutSeta2, false, 0.0f);
		_stepSprites[TutorialStep.DontLetAnyoneCrossIt] = tutSeta2;
		
		// Shows nothing, but StepCoroutine looks up and fades _stepSprites[_currentStep] for every
		// step except NoStep, so the entry must exist.
		_stepSprites[TutorialStep.CutsceneCameraDelay] = new UIObject();
		
		
		UIText movement = orangeFont.addTextInstance(Localization.Get("TUTORIAL_MOVEMENT"), 0, 0);
		movement.textScale = 0.6f;
		movement.kerningScale = 0.85f;
		movement.alignMode = UIText.AlignMode.Center;
		movement.updateText();
		movement.pixelsFromCenter(0, 0);
		Fade(movement, false, 0.0f);
		_stepSprites[TutorialStep.Movement] = movement;
		
		
		UIText _clickHereToShoot = orangeFont.addTextInstance(Localization.Get("TUTORIAL_CLICK_TO_SHOOT"), 0, 0);
		_clickHereToShoot.textScale = 0.6f;
		_clickHereToShoot.kerningScale = 0.85f;
		_clickHereToShoot.alignMode = UIText.AlignMode.Center;
		_clickHereToShoot.updateText();
		_clickHereToShoot.pixelsFromCenter(0, 0);
		Fade(_clickHereToShoot, false, 0.0f);
		_stepSprites[TutorialStep.ClickHereToShoot] = _clickHereToShoot;
		
	
		// Arrow sprites like this are what Update moves over a spawned target; their labels are
		// children, so fading or moving the arrow carries the label with it.
		UISprite tutSeta1 = toolkit.addSprite("seta_glow.png", 0, 0);
		tutSeta1.centerize();
		
		UIText shootRunnersText = orangeFont.addTextInstance(Localization.Get("TUTORIAL_SHOOT_THE_RUNNERS"), 0, 0);
		shootRunnersText.textScale = 0.5f;
		shootRunnersText.kerningScale = 0.8f;
		shootRunnersText.alignMode = UIText.AlignMode.Center;
		shootRunnersText.updateText();
		
		shootRunnersText.parent = tutSeta1;
		// Shifts the label by its own width divided by p, placing it beside the arrow.
		shootRunnersText.pixelsFromLeft(-(int)(((UIObject)shootRunnersText).width / p));
		
		Fade(tutSeta1, false, 0.0f);
		_stepSprites[TutorialStep.ShootTheRunners] = tutSeta1;
		
		UISprite tutSeta2a = toolkit.addSprite("seta_glow.png", 0, 0);
		tutSeta2a.centerize();
		
		UIText dontLetThemCrossText = orangeFont.addTextInstance(Localization.Get("TUTORIAL_DONT_LET_THEM_CROSS"), 0, 0);
		dontLetThemCrossText.textScale = 0.5f;
		dontLetThemCrossText.kerningScale = 0.8f;
		dontLetThemCrossText.alignMode = UIText.AlignMode.Center;
		dontLetThemCrossText.updateText();
		
		dontLetThemCrossText.parent = tutSeta2a;
		dontLetThemCrossText.pixelsFromRight(-(int)(((UIObject)dontLetThemCrossText).width / p));
		
		Fade(tutSeta2a, false, 0.0f);
		_stepSprites[TutorialStep.DontLetThemCross] = tutSeta2a;
		
		UIText tutTryAgain = orangeFont.addTextInstance(Localization.Get("TUTORIAL_TRY_AGAIN"), 0, 0);
		tutTryAgain.textScale = 0.5f;
		tutTryAgain.kerningScale = 0.8f;
		tutTryAgain.alignMode = UIText.AlignMode.Center;
		tutTryAgain.updateText();
		
		tutTryAgain.pixelsFromCenter(0, 0);

		Fade(tutTryAgain, false, 0.0f);
		// Both retry steps fade the same text object in and out.
		_stepSprites[TutorialStep.ShootTheRunnersTryAgain] = tutTryAgain;
		_stepSprites[TutorialStep.SomeAreTougherTryAgain] = tutTryAgain;

		UISprite tutSeta2b = toolkit.addSprite("seta_glow.png", 0, 0);
		tutSeta2b.centerize();
		
		UIText someAreTougher = orangeFont.addTextInstance(Localization.Get("TUTORIAL_SOME_ARE_TOUGHER"), 0, 0);
		someAreTougher.textScale = 0.5f;
		someAreTougher.kerningScale = 0.8f;
		someAreTougher.alignMode = UIText.AlignMode.Center;

		someAreTougher.updateText();
		someAreTougher.parent = tutSeta2b;
		someAreTougher.pixelsFromLeft(-(int)(((UIObject)someAreTougher).width / p));
		
		Fade(tutSeta2b, false, 0.0f);
		_stepSprites[TutorialStep.SomeAreTougher] = tutSeta2b;
		
		UIText UpgradesAndCrates = orangeFont.addTextInstance(Localization.Get("TUTORIAL_POWERUPS"), 0, 0);
		UpgradesAndCrates.textScale = 0.6f;
		UpgradesAndCrates.kerningScale = 0.85f;
		UpgradesAndCrates.alignMode = UIText.AlignMode.Center;
		UpgradesAndCrates.updateText();
		UpgradesAndCrates.pixelsFromCenter(0, 0);
		
		Fade(UpgradesAndCrates, false, 0.0f);
		_stepSprites[TutorialStep.PowerUpsAndCrates] = UpgradesAndCrates;
		
		UIText UsePowerUp = orangeFont.addTextInstance(Localization.Get("TUTORIAL_USE_POWERUP"), 0, 0);
		UsePowerUp.textScale = 0.6f;
		UsePowerUp.kerningScale = 0.85f;
		UsePowerUp.alignMode = UIText.AlignMode.Center;
		UsePowerUp.updateText();
		UsePowerUp.pixelsFromCenter(0, 0);
		
		Fade(UsePowerUp, false, 0.0f);
		_stepSprites[TutorialStep.UsePowerUp] = UsePowerUp;
		
		UISprite crateGlow = toolkit.addSprite("seta_glow.png", 0, 0);
		crateGlow.centerize();
		// A y scale of -1 flips the arrow vertically for the crate step; its label is given the
		// same flip below.
		crateGlow.scale = new Vector2(1, -1);
			
		UIText crate = orangeFont.addTextInstance(Localization.Get("TUTORIAL_CRATES"), 0, 0);
		crate.textScale = 0.5f;
		crate.kerningScale = 0.8f;
		crate.alignMode = UIText.AlignMode.Center;
		
		crate.updateText();
		crate.parent = crateGlow;
		crate.pixelsFromBottomLeft(-140, 10 - (int)(((UIObject)crate).width / p));
		crate.scale = new Vector2(1, -1);
		
		Fade(crateGlow, false, 0.0f);
		_stepSprites[TutorialStep.Crates] = crateGlow;
		
		UIText FinalStuff = orangeFont.addTextInstance(Localization.Get("TUTORIAL_FINAL"), 0, 0);
		FinalStuff.textScale = 0.5f;
		FinalStuff.kerningScale = 0.8f;
		FinalStuff.alignMode = UIText.AlignMode.Center;
		FinalStuff.updateText();
		FinalStuff.pixelsFromCenter(0, 0);
		
		Fade(FinalStuff, false, 0.0f);
		_stepSprites[TutorialStep.Final] = FinalStuff;
		
		needsInit = false;
		
		DimboToolkit.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Loops forever, checking each frame whether the sprite's parent is the current step's object;
	/// once it is, it pulses the alpha over 0.5 seconds with autoreverse and waits for that chain
	/// before checking again.
	/// </summary>
	private IEnumerator GlowSprite(UISprite sprite)
	{
		while (true)
		{
			if (!_stepSprites.ContainsKey(_currentStep) || sprite.parent != _stepSprites[_currentStep])
			{
				yield return null;
				continue;
			}
			
			UIAnimation anim = sprite.alphaFromTo(0.5f, 0, 1, Sinusoidal.easeInOut);
			anim.autoreverse = true;
			yield return anim.chain();
		}
	}



	// Use this for initialization
	void Start ()
	{
		
	}
	

	
	// Update is called once per frame
	void Update () {
		// Requesting NoStep is ignored while MostRecentStep is still NoStep, that is before any
		// other step has been requested.
		if (Input.GetKeyDown(KeyCode.P) || Input.GetKeyDown(KeyCode.Escape))
		{
			DoStep(TutorialStep.NoStep);
			
		}
		
		if (_gameObjectToPointTo != null)
		{
			// Only these steps keep their object attached to _gameObjectToPointTo;
			// DontLetThemCross sets no target itself, so it follows whatever the last spawning
			// step set.
			if (_currentStep == TutorialStep.ShootTheRunners || _currentStep == TutorialStep.DontLetThemCross || _currentStep == TutorialStep.SomeAreTougher || _currentStep == TutorialStep.PowerUpsAndCrates || _currentStep == TutorialStep.Crates)
			{
				int ydelta = 6;
				if (_currentStep == TutorialStep.PowerUpsAndCrates)
				{
					ydelta = 3;
				}
				
				
				// The point is 6 world units above the target, 3 above for the powerup, and 3
				// below for crates, whose arrow is flipped.
				Vector2 screenPosition = Camera.main.WorldToScreenPoint(_gameObjectToPointTo.transform.position + new Vector3(0, _currentStep == TutorialStep.Crates ? -3 : ydelta, 0));
				
				// WorldToScreenPoint counts y from the bottom of the screen, while this UI
				// position is set with y from the top, so y is mirrored.
				screenPosition.y = (Screen.height - screenPosition.y);
				
				if (_currentStep == TutorialStep.PowerUpsAndCrates)
				{
					// Only y is eased for the powerup: each frame closes Time.deltaTime * 3 of the
					// gap, about 5% at 60 frames per second, while x snaps.
					screenPosition.y = Mathf.Lerp(_stepSprites[_currentStep].position.y, screenPosition.y, Mathf.Clamp01(Time.deltaTime * 3));
				}
				
				_stepSprites[_currentStep].position = screenPosition;
			}
		}
	}
	
	/// <summary>
	/// Activates this object if needed, builds the UI on the first call, then starts a GlowSprite
	/// coroutine for each sprite in _spritesToGlow.
	/// </summary>
	public void Show()
	{
		if (!this.gameObject.activeInHierarchy) 
		{
			this.gameObject.SetActive(true);
		}
	
		if (needsInit)
		{
			init();
		}
		
		foreach(UISprite glowingSprite in _spritesToGlow)
		{
			StartCoroutine(GlowSprite(glowingSprite));
		}
	}
	
	/// <summary>
	/// Only the main toolkit is deactivated; DimboToolkit, which holds the text, is left as it is.
	/// </summary>
	public void Hide()
	{

		toolkit.gameObject.SetActive(false);
	}
	
	public void DoStep(TutorialStep step)
	{
		DoStep(step, 0f);
	}
	
	/// <summary>
	/// Each call starts its own coroutine, so several can be waiting at once; MostRecentStep
	/// decides which of them still applies its step.
	/// </summary>
	public void DoStep(TutorialStep step, float delay)
	{
		StartCoroutine(StepCoroutine(step, delay));
	}
	
	/// <summary>
	/// Last step requested, set before the delay; StepCoroutine compares against it to drop repeats
	/// and superseded requests.
	/// </summary>
	public TutorialStep MostRecentStep;
	private IEnumerator StepCoroutine(TutorialStep step, float delay)
	{
		// A request for the step requested last does nothing, even if that step has not been
		// applied yet.
		if (MostRecentStep == step) yield break;
		
		MostRecentStep = step;

		// While this waits, a later DoStep can replace MostRecentStep, and the check further down
		// then stops this coroutine before it changes the step.
		yield return new WaitForSeconds(delay);
		
		if (_tutorialSkipped) yield break;
		
		if (_currentStep != TutorialStep.NoStep)
		{
			// Fade out current sprite if any
			Fade(_stepSprites[_currentStep], false, 0.7f);
			
			// Moving to NoStep also hides the skip button and title and marks the tutorial skipped
			// at once, so waiting coroutines stop; any other step waits for the 0.7 second
			// fade-out first.
			if (step == TutorialStep.NoStep)
			{
				Fade(_skipButton, false, 0.7f);
				Fade(_tutorialTitle, false, 0.7f);
				_tutorialSkipped = true;
			}
			else
			{
				yield return new WaitForSeconds(0.7f);
				
				if (_tutorialSkipped)
				{
					yield break;
				}
			}
		}
		
		// A newer request made during the waits wins; this coroutine stops before touching
		// _currentStep.
		if (MostRecentStep != step) yield break;
		
		_currentStep = step;
		
		// The spawned object becomes the target Update points the arrow at; UsePowerUp below
		// spawns an enemy without setting a target.
		if (_currentStep == TutorialStep.ShootTheRunners || _currentStep == TutorialStep.SomeAreTougher)
		{
			_gameObjectToPointTo = WaveController.instance.SpawnEnemy(step);
		}
		
		if (_currentStep == TutorialStep.PowerUpsAndCrates)
		{
			_gameObjectToPointTo = (PowerupSpawnerScript.instance.spawnTutorialPowerup());
		}
		
		if (_currentStep == TutorialStep.UsePowerUp)
		{
			WaveController.instance.SpawnEnemy(step);
		}
		
		if (_currentStep == TutorialStep.Crates)
		{
			// The crate spawner is looked up by its tag each time this step runs.
			_gameObjectToPointTo = GameObject.FindGameObjectWithTag("crateSpawner").GetComponent<CrateSpawnerScript>().SpawnCrate();
		}
		
		// The skip button is enabled only after a step has fully faded in.
		if (_currentStep != TutorialStep.NoStep) 
		{
			Fade(_stepSprites[_currentStep], true, 0.7f);
		
			yield return new WaitForSeconds(0.7f);
			
			if (_tutorialSkipped)
			{
				yield break;
			}
			
		
			if (_skipButton.disabled)
			{
				_skipButton.disabled = false;
			}
		}
		else
		{
			// Marks the tutorial finished so any pending step coroutine stops, then calls
			// EndTutorial.
			_tutorialSkipped = true;
			TutorialControl.instance.EndTutorial();
		}
		
		// These steps move on by themselves after a delay; steps not listed, such as
		// ClickHereToShoot, only change on another DoStep call.
		if (_currentStep == TutorialStep.YouHaveToProtectTheBridge)
		{
			DoStep(TutorialStep.DontLetAnyoneCrossIt, 4);
		}
		
		if (_currentStep == TutorialStep.DontLetAnyoneCrossIt)
		{
			DoStep(TutorialStep.CutsceneCameraDelay, 3);
		}
		
		if (_currentStep == TutorialStep.CutsceneCameraDelay)
		{
			DoStep(TutorialStep.Movement, 5);
		}
		
		// Movement is where the HUD appears and options.StartGame is set, before the shooting
		// steps.
		if (_currentStep == TutorialStep.Movement)
		{
			GameControl.instance.ShowHud();
			options.StartGame = true;
			
			DoStep(TutorialStep.ClickHereToShoot, 3);
		}
		
		if (_currentStep == TutorialStep.ShootTheRunnersTryAgain)
		{
			DoStep(TutorialStep.ShootTheRunners, 3);
		}
		
		if (_currentStep == TutorialStep.SomeAreTougherTryAgain)
		{
			DoStep(TutorialStep.SomeAreTougher, 3);
		}
		
		// Final ends the tutorial 5 seconds after its text has faded in.
		if (_currentStep == TutorialStep.Final)
		{
			DoStep(TutorialStep.NoStep, 5);
		}
	}
	
	/// <summary>
	/// Tweens obj and, recursively, each child to opaque white or transparent black over duration.
	/// JiggleButtons reached by VisitChildren are disabled when hiding and enabled when showing, so
	/// hidden buttons can't be pressed.
	/// </summary>
	public static void Fade(UIObject obj, bool finishVisible, float duration)
	{
		obj.VisitChildren(o =>
		                  {
			if (o is JiggleButton)
			{
				((JiggleButton)o).disabled = !finishVisible;
			}
		});
		
		int i = finishVisible ? 1 : 0;
		
		if (finishVisible)
		{
			// Showing starts from full transparency, so the fade-in is seen even if the object was
			// still partly visible.
			obj.color = new Color(0, 0, 0, 0);
		}
		
		obj.colorTo(duration, new Color(i, i, i, i), Linear.easeIn);

		foreach(UIObject child in obj.children)
		{
			Fade(child, finishVisible, duration);
		}
	}

	/// <summary>
	/// Disables the button so it can't fire again, then ends the tutorial through the normal step
	/// path.
	/// </summary>
	public void skipCallback(UIButton sender)
	{
		sender.disabled = true;
		
		DoStep(TutorialStep.NoStep);
	}
}
