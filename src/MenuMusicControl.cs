/*
 * Keeps the first music object alive across scene loads and destroys later copies; StopMusic
 * destroys it so a later one takes over.
 */
using UnityEngine;

public class MenuMusicControl : MonoBehaviour {
	
	private static GameObject instance = null;
	 
	void Start () {
		if(instance == null){
			instance = gameObject;
			DontDestroyOnLoad(gameObject);
		}else{
        	Destroy(gameObject);
		}
    }
    
    public static void StopMusic()
    {
    	Destroy(instance);
    	instance = null;
    }
}
