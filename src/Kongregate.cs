/*
 * Links local PlayerPrefs progress to a Kongregate user and to a Parse record of class BootCamp
 * keyed by that user's id. Start asks the hosting page's Kongregate script to load its API and
 * call OnKongregateAPILoaded with the user info. That method parses the id, and OnLogged loads
 * three item catalogues and queries the record. The waitLoad coroutine then copies the record into
 * PlayerPrefs, uploads PlayerPrefs into a new record, or resets both. After that, salvaDados can
 * write PlayerPrefs back to the record.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Parse;
using System;

public class Kongregate:MonoBehaviour
{
    public static Kongregate instance;
	
	/// <summary>
	/// This is the Parse record for userId. It stays null until the query finds one or waitLoad
	/// builds a new one.
	/// </summary>
	ParseObject user;
	BuyableItemsInfo cannonInfo;
	BuyableItemsInfo levelInfo;
	BuyableItemsInfo powerupInfo;
	/// <summary>
	/// waitLoad sets this to 1 when a record was found, 2 when there is no record but this device's
	/// saved BootCamp id is this user, and 3 otherwise.
	/// </summary>
	private int opcao = 0;
	
	/// <summary>
	/// isKongregate becomes true once the page reports the user. Until then SubmitStatistic sends
	/// nothing.
	/// </summary>
	private static bool isKongregate = false;
    /// <summary>
    /// userId is the Kongregate id parsed from the page's reply and the value matched against the
    /// record's userId field. It stays 0 until the reply arrives.
    /// </summary>
    private static uint userId = 0;

	/// <summary>
	/// podeSalvar is set only at the end of waitLoad, after a branch has run. waitSave writes
	/// nothing while it is false, so a load that fails never leads to the record being overwritten.
	/// </summary>
	bool podeSalvar;
	// Done once the record query has answered; false where it failed for another reason than
	// there being no record (the network), so this device's progress is neither reset nor saved.
	System.Threading.Tasks.Task<bool> userLoaded;
    public Kongregate()
    {
		
    }
	#region Conquistas
	/// <summary>
	/// Each achievement name yields three keys: achievementCompleted_, achievementReported_ and
	/// achievementTick_ followed by the name. The same names are used for PlayerPrefs and for the
	/// record, and only the lists are read, not the "medieval" key.
	/// </summary>
	static readonly List<KeyValuePair<string, List<string>>> Proezas = new List<KeyValuePair<string, List<string>>>()
	{ 
		new KeyValuePair<string, List<string>>("medieval", new List<string>()
		{
			"WhatTheHeckWasThat", 
			"AmateurCannoneer",
			"JuniorCannoneer",
			"TrainedCannoneer",
			"DoubleOrNothing",
			"HeadKnocker",    
			"ItsRainingCrates",
			"HoneyIShrunkTherunners",
			"LeftysRevenge",
			"TheBBGunFiesta",
			"HatTrick",
			"UseWhatYouGet",
			"HomeRun",
			"DuckHunting",
			"CannonCollector",
			"IBelieveYouCantFly",
			"WithALittleHelpOfMyTanks",
			"IWasBored",
			"FightFireWithFire",
			"AtomSplitParty",
			"DesperateMeasures",	
			"JustLikePinball"
		}), 
	};
	#endregion
	
	#region Runners
	/// <summary>
	/// Each enemy name yields one shownEnemyTip_ key that is synced like the achievements. Adding a
	/// name adds a field to the record on the next save.
	/// </summary>
	static readonly List<KeyValuePair<string, List<string>>> _runners = new List<KeyValuePair<string, List<string>>>()
    {
        new KeyValuePair<string, List<string>>("default", new List<string>()
        {
            "NormalEnemy",
            "FatEnemy",
            "TallEnemy",
            "ToughGuy",
			"TreasureGuy",
			"ScubaGuy",
			"SpyGuy",
            "ToughParachuteGuy",
            "ToughBalloonsGuy",
            "SleepyGuy",
            "JetpackEnemy"
        }),
    };
	#endregion
	
    void Start()
    {
        // Only the first component to run Start claims instance and asks for the API. Later copies
        // do nothing.
        if (instance == null)
        {
			// initAPI receives this object's name and the callback method name so the page can
			// call OnKongregateAPILoaded back. Outside a page that defines kongregateUnitySupport,
			// nothing happens and isKongregate stays false.
			Application.ExternalEval("if(typeof(kongregateUnitySupport) != 'undefined'){" +
			                          "kongregateUnitySupport.initAPI('" +
			                          gameObject.name + "', 'OnKongregateAPILoaded');" +
			                          "};");
            instance = this;
        }
    }
	
    // Called when we get back our login credentials; note that we pass them back in a single string
    void OnKongregateAPILoaded(string userInfoString)
    {
        isKongregate = true;

        // Split up the string; the values are separated by '|'
		string[] parameters = new string[3];
        // Only field 0 is read. A string starting "12345|" gives userId 12345, while a first field
        // that is not a number makes uint.Parse throw, so OnLogged never runs.
        parameters = userInfoString.Split("|"[0]);
        // Read out the user id (array index 0)
        userId = uint.Parse(parameters[0]);
		OnLogged();
    }
	
    // Function to submit the current user's stat to Kongregate; called only from other scripts in your game
    public void SubmitStatistic(string stat, int val)
    {
		if (isKongregate == true)
        {
            Application.ExternalCall("kongregate.stats.submit", stat, val);
        }
    }

	void OnLogged(){
		// These catalogues supply the cannon, level and powerup ids that name the per-item keys
		// and record fields used in waitLoad and waitSave.
		cannonInfo= new BuyableItemsInfo ((TextAsset)Resources.Load("cannon_store_info",typeof(TextAsset)));	
		levelInfo= new BuyableItemsInfo ((TextAsset)Resources.Load("level_info",typeof(TextAsset)));	 
		powerupInfo= new BuyableItemsInfo ((TextAsset)Resources.Load("powerup_info",typeof(TextAsset)));
		
		var query = ParseObject.GetQuery("BootCamp")
			.WhereEqualTo("userId",userId);

		// The continuation only stores the record and a flag. All PlayerPrefs work waits for the
		// waitLoad coroutine.
		userLoaded = query.FirstAsync ().ContinueWith (t => {
			// A fault counts as loaded only when Parse reports ObjectNotFound, which is what
			// FirstAsync raises when no record matches. In that case user stays null.
			if (t.IsFaulted) {
				ParseException e = t.Exception.InnerException as ParseException;
				return e != null && e.Code == ParseException.ErrorCode.ObjectNotFound;
			}
			user = t.Result;
			return true;
		});
		
		StartCoroutine(waitLoad());

	}
	
	IEnumerator waitLoad(){	
		
		// The server's answer is waited for, however long it takes.
		while (!userLoaded.IsCompleted)
			yield return null;
		// When the result is false, podeSalvar stays false, so neither local nor server data
		// changes this session.
		if (!userLoaded.Result)
			yield break;
		if (user!=null){
			opcao=1;
		}
		else if(PlayerPrefs.GetInt("BootCamp")==userId){
			opcao=2;
		}
		else{
			// Convert.ToInt32 throws OverflowException for ids above int.MaxValue. Storing the id
			// makes a later run that still finds no record upload local progress instead of wiping
			// it.
			int ID = Convert.ToInt32(userId);
			PlayerPrefs.SetInt("BootCamp",ID);	
			opcao=3;			
		}	

		// The server wins here: every synced field overwrites the matching PlayerPrefs key.
		if(opcao==1){
			//Coins e dados de lugares do jogo do WindowsPhone
			PlayerPrefs.SetInt("coinBalance", user.Get<int> ("coins")); 
			PlayerPrefs.SetInt("lastResortPowerupBalance", user.Get<int> ("lastResort")); 	// Pacote
			PlayerPrefs.SetInt("powerupSlots", user.Get<int> ("powerupSlots")); 			// Esqueleto
			
			//Conquistas do Windows Phone
			foreach (var cannon in cannonInfo.items.Values)
			{
           		 PlayerPrefs.SetInt("cannonUpgradeLevel_" + cannon.id, user.Get<int> ("cannonUpgradeLevel_" + cannon.id));
           		 PlayerPrefs.SetInt("unlockCannon_" + cannon.id, user.Get<int> ("unlockCannon_" + cannon.id));
        	}
			foreach (var level in levelInfo.items.Values)
	        {
	            // The "default" level has no unlock key in any branch.
	            if (!level.id.Equals("default"))
	            {
	                PlayerPrefs.SetInt("unlockLevel_" + level.id, user.Get<int> ("unlockLevel_" + level.id));
	            }
	        }
			
			foreach (var powerup in powerupInfo.items.Values)
	        {
	            // "itemAcquired" has no underscore before the id, and the same spelling is used in
	            // every branch.
	            PlayerPrefs.SetInt("itemAcquired" + powerup.id, user.Get<int> ("itemAcquired" + powerup.id));
	        }

			foreach (KeyValuePair<string, List<string>> sceneRunnersPair in _runners)
	        {
	            foreach (string enemyTip in sceneRunnersPair.Value)
	            {
	                PlayerPrefs.SetInt("shownEnemyTip_" + enemyTip, user.Get<int> ("shownEnemyTip_" + enemyTip));
	            }
	        }
			PlayerPrefs.SetInt("unlockRunnersWiki", user.Get<int> ("unlockRunnersWiki"));
			
			// Coloca todas as conquistar de acordo com o windowsPhone que estao no parse
		  	foreach (KeyValuePair<string, List<string>> proezas in Proezas)
	        {
	            foreach (string nomeProeza in proezas.Value)
	            {
	                PlayerPrefs.SetInt("achievementCompleted_" + nomeProeza, user.Get<int> ("achievementCompleted_" + nomeProeza));
					PlayerPrefs.SetInt("achievementReported_" + nomeProeza, user.Get<int> ("achievementReported_" + nomeProeza));
					PlayerPrefs.SetString("achievementTick_" + nomeProeza, user.Get<string> ("achievementTick_" + nomeProeza));
	            }
	        }
			
			// Queste Diario
			PlayerPrefs.SetInt("gamesCompleted", user.Get<int> ("gameCompleted"));
			PlayerPrefs.SetInt("MissionsCompleted", user.Get<int> ("MissionsCompleted"));
			PlayerPrefs.SetInt("LastDailyMissionDay", user.Get<int> ("LastDailyMissionDay"));
			PlayerPrefs.SetInt("DailyTokens", user.Get<int> ("DailyTokens"));
		}
		else if(opcao==2){
			//Cria player no Parse
			user = new ParseObject ("BootCamp");
			user["userId"] = userId;
			
			//Coins e dados de lugares do jogo do WindowsPhone
			user["coins"] = PlayerPrefs.GetInt("coinBalance", 0); 
			user["lastResort"] = PlayerPrefs.GetInt("lastResortPowerupBalance", 0); 					// Pacote
			user["powerupSlots"] = PlayerPrefs.GetInt("powerupSlots", 3); 				// Esqueleto
			foreach (var cannon in cannonInfo.items.Values)
			{
				user["unlockCannon_" + cannon.id ]= PlayerPrefs.GetInt("unlockCannon_" + cannon.id,0);
           	    user["cannonUpgradeLevel_" + cannon.id] = PlayerPrefs.GetInt("cannonUpgradeLevel_" + cannon.id,0);
        	}
			foreach (var powerup in powerupInfo.items.Values)
	        {
	            user["itemAcquired" + powerup.id] = PlayerPrefs.GetInt("itemAcquired" + powerup.id,0);
	        }
			foreach (var level in levelInfo.items.Values)
	        {
	            if (!level.id.Equals("default")) 
	                user["unlockLevel_" + level.id] = PlayerPrefs.GetInt("unlockLevel_" + level.id ,0);
	        }
			
			//Conquistas do Windows Phone
			foreach (KeyValuePair<string, List<string>> sceneRunnersPair in _runners)
	        {
	            foreach (string enemyTip in sceneRunnersPair.Value)
	            {
	                user["shownEnemyTip_" + enemyTip] = PlayerPrefs.GetInt("shownEnemyTip_" + enemyTip ,0);
	            }
	        }
			user["unlockRunnersWiki"] = PlayerPrefs.GetInt("unlockRunnersWiki" ,0);
		  	foreach (KeyValuePair<string, List<string>> proezas in Proezas)
	        {
	            foreach (string nomeProeza in proezas.Value)
	            {
	                user["achievementCompleted_" + nomeProeza]= PlayerPrefs.GetInt("achievementCompleted_" + nomeProeza ,0);
					user["achievementReported_" + nomeProeza]= PlayerPrefs.GetInt("achievementReported_" + nomeProeza ,0);
					user["achievementTick_" + nomeProeza]= PlayerPrefs.GetString("achievementTick_" + nomeProeza ,"0");
	            }
	        }
					
			// Queste Diario
			user["gameCompleted"] = PlayerPrefs.GetInt("gamesCompleted", 0); 
			user["MissionsCompleted"] = PlayerPrefs.GetInt("MissionsCompleted", 0); 
			user["LastDailyMissionDay"] = PlayerPrefs.GetInt("LastDailyMissionDay", 0); 
			user["DailyTokens"] = PlayerPrefs.GetInt("DailyTokens", 0);
			
			// SaveAsync is not awaited, so podeSalvar is set below whether or not the upload
			// succeeds.
			user.SaveAsync();
		}
		else if(opcao==3){
			// For a user who is new to this device, local progress is reset to starting values and
			// the same values become the new record.
			user = new ParseObject ("BootCamp");
			user["userId"] = userId;
			
			//Coins e dados de lugares do jogo do WindowsPhone
			user["coins"] = 0; 
			PlayerPrefs.SetInt("coinBalance", 0);
			user["lastResort"] = 0; 
			PlayerPrefs.SetInt("lastResortPowerupBalance", 0);					// Pacote
			user["powerupSlots"] = 3; 	
			PlayerPrefs.SetInt("powerupSlots", 3);					// Esqueleto
			foreach (var cannon in cannonInfo.items.Values)
			{
				user["unlockCannon_" + cannon.id ]= 0;
           	    user["cannonUpgradeLevel_" + cannon.id] = 0;
				PlayerPrefs.SetInt("unlockCannon_" + cannon.id, 0);
				PlayerPrefs.SetInt("cannonUpgradeLevel_" + cannon.id, 0);
        	}
			foreach (var powerup in powerupInfo.items.Values)
	        {
	            // What the catalogue gives from the start stays acquired: the store's first entry
	            // has no item before it to ask for.
	            int acquired = powerup.status == BuyStatus.UNLOCKED ? 1 : 0;
	            user["itemAcquired" + powerup.id] = acquired;
				PlayerPrefs.SetInt("itemAcquired" + powerup.id, acquired);
	        }
			foreach (var level in levelInfo.items.Values)
	        {
	            if (!level.id.Equals("default")) {
	                user["unlockLevel_" + level.id] = 0;
				PlayerPrefs.SetInt("unlockLevel_" + level.id, 0);
				}
	        }
			
			//Conquistas do Windows Phone
			foreach (KeyValuePair<string, List<string>> sceneRunnersPair in _runners)
	        {
	            foreach (string enemyTip in sceneRunnersPair.Value)
	            {
	                user["shownEnemyTip_" + enemyTip] = 0;
					PlayerPrefs.SetInt("shownEnemyTip_" + enemyTip, 0);
	            }
	        }
			user["unlockRunnersWiki"] = 0;
			PlayerPrefs.SetInt("unlockRunnersWiki", 0);
			
		  	foreach (KeyValuePair<string, List<string>> proezas in Proezas)
	        {
	            foreach (string nomeProeza in proezas.Value)
	            {
	                user["achievementCompleted_" + nomeProeza]= 0;
					user["achievementReported_" + nomeProeza]= 0;
					user["achievementTick_" + nomeProeza]= "0";
					PlayerPrefs.SetInt("achievementCompleted_" + nomeProeza, 0);
					PlayerPrefs.SetInt("achievementReported_" + nomeProeza, 0);
					PlayerPrefs.SetString("achievementTick_" + nomeProeza, "0");
	            }
	        }
					
			// Queste Diario
			user["gameCompleted"] = 0; 
			PlayerPrefs.SetInt("gamesCompleted", 0);
			user["MissionsCompleted"] = 0; 
			PlayerPrefs.SetInt("MissionsCompleted", 0);
			user["LastDailyMissionDay"] = 0; 
			PlayerPrefs.SetInt("LastDailyMissionDay", 0);
			user["DailyTokens"] = 0;
			PlayerPrefs.SetInt("DailyTokens", 0);
			
			user.SaveAsync();
		}
		// podeSalvar is reached after any of the three branches, and it is what enables saving
		// from now on.
		podeSalvar=true;
	}
	
	/// <summary>
	/// salvaDados asks for the record again, and waitSave then copies all synced PlayerPrefs keys
	/// into it and saves it.
	/// </summary>
	public void salvaDados(){
		var query = ParseObject.GetQuery("BootCamp")
			.WhereEqualTo("userId",userId);

		query.FirstAsync ().ContinueWith (t => {
			user = t.Result;
		});
		
		StartCoroutine(waitSave());		
	}
	
	IEnumerator waitSave(){
		// This is a fixed two-second wait, not the query's completion. If the answer comes later,
		// the object already held from waitLoad or an earlier save is the one written.
		yield return new WaitForSeconds(2f);
		// Nothing is written before waitLoad has finished, or after it stopped on a failed query.
		if (user!=null && podeSalvar){
			print ("Salvando dados");
		
			//Coins e dados de lugares do jogo do WindowsPhone
			user["coins"] = PlayerPrefs.GetInt("coinBalance", 0); 
			user["lastResort"] = PlayerPrefs.GetInt("lastResortPowerupBalance", 0); 					// Pacote
			user["powerupSlots"] = PlayerPrefs.GetInt("powerupSlots", 3); 				// Esqueleto
			foreach (var cannon in cannonInfo.items.Values)
			{
				user["unlockCannon_" + cannon.id ]= PlayerPrefs.GetInt("unlockCannon_" + cannon.id,0);
           	    user["cannonUpgradeLevel_" + cannon.id] = PlayerPrefs.GetInt("cannonUpgradeLevel_" + cannon.id,0);
        	}
			foreach (var level in levelInfo.items.Values)
	        {
	            if (!level.id.Equals("default")) 
	                user["unlockLevel_" + level.id] = PlayerPrefs.GetInt("unlockLevel_" + level.id ,0);
	        }
			foreach (var powerup in powerupInfo.items.Values)
	        {
	            user["itemAcquired" + powerup.id] = PlayerPrefs.GetInt("itemAcquired" + powerup.id,0);
	        }
		
			
			//Conquistas do Windows Phone
			foreach (KeyValuePair<string, List<string>> sceneRunnersPair in _runners)
	        {
	            foreach (string enemyTip in sceneRunnersPair.Value)
	            {
	                user["shownEnemyTip_" + enemyTip] = PlayerPrefs.GetInt("shownEnemyTip_" + enemyTip ,0);
	            }
	        }
			user["unlockRunnersWiki"] = PlayerPrefs.GetInt("unlockRunnersWiki" ,0);
		  	foreach (KeyValuePair<string, List<string>> proezas in Proezas)
	        {
	            foreach (string nomeProeza in proezas.Value)
	            {
	                user["achievementCompleted_" + nomeProeza]= PlayerPrefs.GetInt("achievementCompleted_" + nomeProeza ,0);
					user["achievementReported_" + nomeProeza]= PlayerPrefs.GetInt("achievementReported_" + nomeProeza ,0);
					user["achievementTick_" + nomeProeza]= PlayerPrefs.GetString("achievementTick_" + nomeProeza ,"0");
	            }
	        }
					
			// Queste Diario
			user["gameCompleted"] = PlayerPrefs.GetInt("gamesCompleted", 0); 
			user["MissionsCompleted"] = PlayerPrefs.GetInt("MissionsCompleted", 0); 
			user["LastDailyMissionDay"] = PlayerPrefs.GetInt("LastDailyMissionDay", 0); 
			user["DailyTokens"] = PlayerPrefs.GetInt("DailyTokens", 0); 
				
			// The fields written here match the uploading branch of waitLoad, so any new synced
			// key must be added in all three places.
			user.SaveAsync();
		}
		else{
			print ("Sem dados :S");
		}
	}
}
