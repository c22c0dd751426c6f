/*
 * Records each powerup use under the current wave number and checks the per-wave achievements
 * after every use. It also counts each powerup's uses across sessions in PlayerPrefs. From ten
 * uses on, that powerup's next item, if not yet acquired, is acquired, placed in the first free
 * queue slot and announced. GameControl supplies the wave number, powerup prefabs and HUD, and
 * StoreInfo supplies item data and the stored queue.
 */
using UnityEngine;
using System.Collections.Generic;

//This script is a manager for the player powerups and the achievements related to it.

public class PowerUpControl : MonoBehaviour {

    /// <summary>
    /// Assigned in Start together with the dictionary, so NotifyPowerupUsage must not be called
    /// before this component has started.
    /// </summary>
    public static PowerUpControl instance;

    public static readonly int KOMODO_COUNT_ACHIEVEMENT = 3;
    public static readonly int POWERUP_COUNT_ACHIEVEMENT = 2;
    public static readonly int POWERUP_USES_UNLOCK_NEXT = 10;
    
    /// <summary>
    /// Maps each wave number to the uses made in that wave, in the order they were reported.
    /// </summary>
    private Dictionary<int, List<PowerupUse>> _powerUpData;


    void Start () {
        instance = this;
        _powerUpData = new Dictionary<int, List<PowerupUse>>();
    }

    public void NotifyPowerupUsage(PowerupBase powerup)
    {
        ItemInfo item;
        PowerupUse powerUse = new PowerupUse();
        powerUse.PowerUp = powerup.id;
        powerUse.TimeStamp = Time.time;

        if (_powerUpData.ContainsKey(GameControl.instance.waveController.currentWave))
        {
            _powerUpData[GameControl.instance.waveController.currentWave].Add(powerUse);
        }
        else
        {
            List<PowerupUse> newWaveData = new List<PowerupUse>();
            newWaveData.Add(powerUse);
            _powerUpData.Add(GameControl.instance.waveController.currentWave, newWaveData);
        }


        var uses = PlayerPrefs.GetInt("powerUpUse" + powerup.id, 0) + 1;

        PlayerPrefs.SetInt("powerUpUse" + powerup.id, uses);

        // This check repeats on every use past ten, but ItemAcquired limits the unlock to a single
        // time.
        if (uses >= POWERUP_USES_UNLOCK_NEXT)
        {
            item = StoreInfo.Get().powerupInfo.items[powerup.id];
            if (item.nextItem != null && !StoreInfo.ItemAcquired(item.nextItem))
            {
                StoreInfo.AcquireItem(item.nextItem);
                // The item is acquired and announced even when every slot is taken (index -1);
                // only the live queue and HUD update need a free slot.
                int queueIndex = StoreInfo.Get().EnqueuePowerUp(item.nextItem.id);
                if (GameControl.instance != null)
                    if (queueIndex != -1)
                    {
                        string _newPowerupId = StoreInfo.Get().GetPowerupQueue(queueIndex);
                        var newPowerup = GameControl.instance.GetPowerupById(_newPowerupId);

                        GameControl.instance.powerupQueue[queueIndex] = ((GameObject)GameObject.Instantiate(newPowerup)).GetComponent<PowerupBase>();
                        GameControl.instance.hud.UpdatePowerups(GameControl.instance.powerupQueue);
                    }

                MissionsControl.Instance.DoNotification(new MissionsControl.Notification(
                        Localization.Get("POWER_UP_NOTIFICATION_TITLE"),
                        Localization.Get("POWER_UP_NOTIFICATION_BODY").Replace("{power_up}", item.nextItem.name),
                        MissionsControl.IconType.PowerupUnlock,
                        item.nextItem.id
                    ));
            }
        }

        CheckPowerUpAchievements();
    }

    public List<PowerupUse> GetCurrentWaveData()
    {
        // Throws KeyNotFoundException if no use was recorded in the current wave. The achievement
        // check at the end of NotifyPowerupUsage runs only after one has been added.
        return _powerUpData[GameControl.instance.waveController.currentWave];
    }

    private void CheckPowerUpAchievements()
    {
        List<PowerupUse> waveData = GetCurrentWaveData();
        int komodoCount = 0;

        //Desperate Measures: two power ups used less than 2 seconds apart
        if (waveData.Count >= POWERUP_COUNT_ACHIEVEMENT)
        {
            // Only neighbouring uses are compared; for example, uses at 10.0 s and 11.5 s are 1.5
            // s apart and earn the award.
            for (int i = 0; i < waveData.Count - 1; i++)
            {
                if (waveData[i + 1].TimeStamp - waveData[i].TimeStamp < 2f)
                {
                    AchievementControl.instance.DoAchievement(AchievementControl.Achievement.DesperateMeasures);
                    break;
                }
            }
        }

        //Atom Split Party: three Komodos in one round
        foreach (PowerupUse use in waveData)
        {
            if (use.PowerUp == "komodo")
                komodoCount++;
        }

        // Equality means this fires as the third komodo of a wave is recorded; a fourth makes the
        // count 4 and does not fire again.
        if (komodoCount == KOMODO_COUNT_ACHIEVEMENT)
        {
            AchievementControl.instance.DoAchievement(AchievementControl.Achievement.AtomSplitParty);
        }
    }
}
