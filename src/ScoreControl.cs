/*
 * Keeps the run's score and coin count, plus a kill combo that raises a score multiplier. Kills
 * and powerups go through addMultipliedScore, which scales the base value by wave, cannon upgrade,
 * mission level and multiplier. AddScore then updates the HUD and missions. The combo decays on a
 * timer measured on PauseControl's unpaused clock, so pausing does not drain it.
 */
using UnityEngine;


//This class is to track the user score info, coins collected and combo count and multiplier.
public class ScoreControl : MonoBehaviour {

	public static ScoreControl instance = null;	
	
	public int maximumCombo;
	public int powerupScoreBonus;
	
	[System.NonSerialized]
	public int score;
	
	public int scorePerCoin = 1000;
	
	[System.NonSerialized]
	public int coinsCollected;
	[System.NonSerialized]
	public int coinsSpent;
	
	/// <summary>
	/// The multiplier in tenths, where 10 means 1.0x, kept alongside its float form.
	/// </summary>
	private int currentMultiplier = 10;
	private float currentMultiplierFloat = 1.0f;
	private float enemiesCombo;
	private float lastScoreTime = float.MinValue;
	
	private HudScript hud;

	public int GetCurrentCoinBonus()
	{
		return Mathf.FloorToInt( Mathf.Sqrt(score) );
	}

	public void Awake() {
		instance = this;
		// HudScript must be on this same GameObject.
		hud = GetComponent<HudScript> ();
	}

	public void AddScore(int amount, Vector3 pos)
	{
		if(TutorialControl.instance.IsInTutorial()) return;
		
		score += amount;
		hud.UpdateScore (score);
		hud.DisplayScoreGet (amount, pos);
		RefreshMultiplierTimer ();

        MissionsControl.Instance.OnScoringPoints(amount);
    }
	
	public void RefreshMultiplierTimer()
	{
		lastScoreTime = PauseControl.instance.UnpausedTime;
	}

    public void EnemyKilled(int score_value, Vector3 pos)
    {
		if(TutorialControl.instance.IsInTutorial()) return;
		
        enemiesCombo++;
        updateComboMultiplier();
        addMultipliedScore(score_value, pos);
    }
	
	private void addMultipliedScore(int amount, Vector3 pos)
	{
        // Example: a base of 100 at wave 0, mission level 1, no cannon upgrades and multiplier 1.4
        // gives 5 × 1 × 1 × 1.4 × 1 = 7 points. The wave factor rises to 2.75 at wave 50.
        float distanceCurve = 1 + Mathf.Sin(GameControl.instance.waveController.currentWave / 50f * Mathf.PI / 2f) * 1.75f;
        int cannonLevels = StoreInfo.Get().GetCannonUpgradeLevel(StoreInfo.Get().equippedCannon) + 1;
        float scoreOverOne = amount / 20f;
        float missionLevelCurve = 1 + 0.5f * (MissionsControl.Instance.Level - 1);
        AddScore(Mathf.RoundToInt(scoreOverOne * missionLevelCurve * distanceCurve * currentMultiplierFloat * cannonLevels), pos);
	}
	
    public void CoinCollected() { CoinCollected(50); }
    
	public void CoinCollected(int coin_value)
	{
		// The doubled value is what counts toward coinsCollected, even if the balance takes less
		// because it reached its cap.
		if(GameControl.instance.doubleCoinsPowerup)
			coin_value *= 2;
		
		
		StoreInfo.Get().AddCoins(coin_value, true);
		coinsCollected += coin_value;
		hud.UpdateCoins();
	}
	
	public void PowerupCollected(Vector3 pos)
	{
		addMultipliedScore(powerupScoreBonus, pos);
	}

	public void ResetMultiplier()
	{
		enemiesCombo = 0;
		lastScoreTime = float.MinValue;
		updateComboMultiplier ();
	}
	
	public void MissPenalty()
	{
	}
	
	private void updateComboMultiplier()
	{
		if(enemiesCombo > maximumCombo)
			enemiesCombo = maximumCombo;
		if(enemiesCombo < 0)
			enemiesCombo = 0;
		
		currentMultiplier = calcComboMultiplier(enemiesCombo);
		currentMultiplierFloat = currentMultiplier * 0.1f;
		
		hud.UpdateMultiplier(currentMultiplierFloat);
	}
	
	
	private int calcComboMultiplier(float combo_len)
	{
		if(combo_len > maximumCombo)
			combo_len = maximumCombo;
		if(combo_len < 1)
			combo_len = 1;
		
		// Combo 1 gives 10 (1.0x) and combo 2 gives 14 (1.4x). Combo 3 gives 4 × 2^1.3 + 10 ≈
		// 19.85, rounded to 20 (2.0x). The result stays within 10 to 100.
		float multiplier = 4f * Mathf.Pow(combo_len - 1, 1.3f) + 10f;
		
		return(Mathf.Clamp( Mathf.RoundToInt(multiplier), 10, 100 ));
	}
	
	void Update()
	{		
        if( PauseControl.instance.gamePaused )
            return;

        // A combo of 1 or less is left alone because it already yields the base multiplier.
        if(GetTimeLeft() <= 0.0f && enemiesCombo > 1)
			ResetMultiplier();

    }
    
	public float GetTimeLeft()
	{
		const float maximumDuration = 10f;
		const float minimumDuration = 0.5f;
		float elapsed = PauseControl.instance.UnpausedTime - lastScoreTime;
		
		// The window shrinks from 10 s at no combo to 0.5 s at maximumCombo. With maximumCombo 20
		// and combo 10, it is 5.25 s, so 2.625 s after the last score half remains. After
		// ResetMultiplier, lastScoreTime is float.MinValue, so the result is 0.
		float adjustedMaximumDuration = Mathf.Lerp(maximumDuration, minimumDuration, enemiesCombo / maximumCombo);
        
        return Mathf.Clamp01(1 - (elapsed / adjustedMaximumDuration));
	}

    public void AwardRoundEndBonuses()
    {
        // Bonus coins based on total score earned over the course of this run.
        StoreInfo.Get().AddCoins(GetCurrentCoinBonus());
    }
}
