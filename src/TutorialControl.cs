/*
 * Drives the first-play tutorial by moving the Tutorial interface between steps as gameplay events
 * arrive. Awake reads a PlayerPrefs flag and, if the tutorial has not been disabled, starts a
 * routine that waits for loading to finish, hides the HUD and opens the first step. Game code
 * calls the On* handlers. Each handler does nothing outside the tutorial and advances only from
 * specific current steps, so events that arrive at other steps are ignored. EndTutorial stores the
 * flag so later launches skip the tutorial, and it restores the HUD.
 */
using UnityEngine;
using System.Collections;

public class TutorialControl : MonoBehaviour
{
	public Tutorial tutorialInterface;
	private bool _tutorialOngoing;

	GameOptions options = GameOptions.Get();
	public static TutorialControl instance = null;

	void Awake()
	{
		instance = this;
		// The key defaults to 0, so the tutorial runs on every launch until EndTutorial stores 1.
		_tutorialOngoing = PlayerPrefs.GetInt("tutorialDisabled", 0) == 0;

		if(_tutorialOngoing)
		{
			StartCoroutine(TutorialRoutine());
		}
	}

	public bool IsInTutorial()
	{
		return _tutorialOngoing;
	}

	public bool CanRunCutsceneCamera()
	{
		// Outside the tutorial the cutscene camera is always allowed. Inside it, the camera is
		// blocked during the two opening steps and while no step is active.
		return !IsInTutorial() || (tutorialInterface.CurrentStep != Tutorial.TutorialStep.YouHaveToProtectTheBridge && tutorialInterface.CurrentStep != Tutorial.TutorialStep.DontLetAnyoneCrossIt && tutorialInterface.CurrentStep != Tutorial.TutorialStep.NoStep);
    }

	void Start ()
	{
		
	}

	
	void OnPauseGame()
	{
    }

	
	void OnUnpauseGame()
	{
	}

	public void OnCannonFired()
	{
		if(!IsInTutorial()) return;

		if(tutorialInterface.CurrentStep == Tutorial.TutorialStep.ClickHereToShoot)
		{
			tutorialInterface.DoStep(Tutorial.TutorialStep.ShootTheRunners, 2f);
		}
	}
	
	public void OnEnemyPastHalf()
	{
		if(!IsInTutorial()) return;
		
		if(tutorialInterface.CurrentStep == Tutorial.TutorialStep.ShootTheRunners)
		{
			tutorialInterface.DoStep(Tutorial.TutorialStep.DontLetThemCross);
		}
	}
	
	public void OnEnemyKilled()
	{
		if(!IsInTutorial()) return;
		
		// A kill during either of the first shooting steps moves on to SomeAreTougher. In
		// UsePowerUp it only spawns a replacement enemy (prefab 0 via SpawnEnemy) when
		// MostRecentStep also equals UsePowerUp.
		if((tutorialInterface.CurrentStep == Tutorial.TutorialStep.ShootTheRunners) || 
		   (tutorialInterface.CurrentStep == Tutorial.TutorialStep.DontLetThemCross))
		{
			tutorialInterface.DoStep(Tutorial.TutorialStep.SomeAreTougher);
		}
		else if(tutorialInterface.CurrentStep == Tutorial.TutorialStep.SomeAreTougher)
		{
			tutorialInterface.DoStep(Tutorial.TutorialStep.PowerUpsAndCrates);
		}
		else if(tutorialInterface.CurrentStep == Tutorial.TutorialStep.UsePowerUp && tutorialInterface.MostRecentStep == Tutorial.TutorialStep.UsePowerUp)
		{
			tutorialInterface.waveController.SpawnEnemy(tutorialInterface.CurrentStep);
		}
	}
	
	public void OnEnemyCrossed()
	{
		if(!IsInTutorial()) return;

		// An enemy crossing during a shooting step leads to the matching TryAgain step. In
		// UsePowerUp a replacement enemy is always spawned, without the MostRecentStep check used
		// on kills.
		if((tutorialInterface.CurrentStep == Tutorial.TutorialStep.ShootTheRunners) || 
		   (tutorialInterface.CurrentStep == Tutorial.TutorialStep.DontLetThemCross))
		{
			tutorialInterface.DoStep(Tutorial.TutorialStep.ShootTheRunnersTryAgain);
		}
		else if(tutorialInterface.CurrentStep == Tutorial.TutorialStep.SomeAreTougher)
		{
			tutorialInterface.DoStep(Tutorial.TutorialStep.SomeAreTougherTryAgain);
		}
		else if(tutorialInterface.CurrentStep == Tutorial.TutorialStep.UsePowerUp)
		{
			tutorialInterface.waveController.SpawnEnemy(tutorialInterface.CurrentStep);
		}
	}
	
	public void OnPowerUpPicked()
	{
		if(!IsInTutorial()) return;

		if(tutorialInterface.CurrentStep == Tutorial.TutorialStep.PowerUpsAndCrates)
		{
			tutorialInterface.DoStep(Tutorial.TutorialStep.UsePowerUp);
		}
	}
	
	public void OnPowerUpShot()
	{
		if(!IsInTutorial()) return;

		if(tutorialInterface.CurrentStep == Tutorial.TutorialStep.UsePowerUp)
		{
			tutorialInterface.DoStep(Tutorial.TutorialStep.Crates);
		}
	}
		
	public void OnCratePicked()
	{
		if(!IsInTutorial()) return;
		
		if(tutorialInterface.CurrentStep == Tutorial.TutorialStep.Crates)
		{
			tutorialInterface.DoStep(Tutorial.TutorialStep.Final);
		}
	}
	
	/// <summary>
	/// The guard means only the first call has any effect. The stored flag makes the next Awake
	/// skip the tutorial, and clearing StartGame stops gameplay from starting until the wave loop
	/// sets it again.
	/// </summary>
	public void EndTutorial()
	{
		if(!IsInTutorial()) return;
        PlayerPrefs.SetInt("tutorialDisabled", 1);
        _tutorialOngoing = false;
		GameControl.instance.tutorial = 1;
		GameControl.instance.ShowHud();
		options.StartGame = false;
	}
	
	/// <summary>
	/// Polls once per frame until loading ends, then waits 1 s, hides the HUD, waits 2 s more and
	/// opens the first step.
	/// </summary>
	IEnumerator TutorialRoutine()
	{
		while(GameLoader.IsLoading)
		{
			yield return new WaitForEndOfFrame();
		}
		
		yield return new WaitForSeconds(1f);
		GameControl.instance.HideHud();
		yield return new WaitForSeconds(2f);
		tutorialInterface.Show();
		tutorialInterface.DoStep(Tutorial.TutorialStep.YouHaveToProtectTheBridge);
	}
}
