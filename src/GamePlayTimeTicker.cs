using UnityEngine;

public class GamePlayTimeTicker : MonoBehaviour
{
    public static int CachedTime 
    {
        get { return PlayerPrefs.GetInt("GamePlayTime", 0); }
        private set { PlayerPrefs.SetInt("GamePlayTime", value); }
    }

    private float _initialTime;
    private float _lastCheckTime;
    
    // Use this for initialization
    void Awake()
    {
        _lastCheckTime = Time.time;
        // The saved total already holds the time played since startup in this session.
        _initialTime = PlayerPrefs.GetInt("GamePlayTime") - Time.realtimeSinceStartup;
    }

    // Update is called once per frame
    void Update()
    {
        // Saves at most once every 3 seconds of scaled game time, while the total itself counts
        // real time.
        if (Time.time - _lastCheckTime > 3)
        {
            // Example: saved 100, Awake at 5 s real time, now at 20 s, stores 115.
            CachedTime = Mathf.RoundToInt(_initialTime + Time.realtimeSinceStartup);
            _lastCheckTime = Time.time;
        }
    }
}
