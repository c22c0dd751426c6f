using System.Collections;

using UnityEngine;
using Parse;


/**
 * The loading scene's loader class. It contains a wee bit of extra logic to facilitate progress report 
 * on the loading bar between the loading scene and the ones being loaded.
 */
public class GameLoader : MonoBehaviour
{
    /// <summary>
    /// Set when the loading scene starts work and cleared in GoToGame.
    /// </summary>
    private static bool _loading = false;

    public static bool IsLoading { get { return _loading; } }


    private static string sceneToLoadWhenReadyString = "default";
    private static int sceneToLoadWhenReadyInt = -1;
    

    public GameObject[] GameObjectsToDestroyAfterLoading; // These will be all the game objects with the AlwaysLoadForParse component on them

    public LoadingScreen LoadingScreenInterface;
    
    public static string GetLastSceneLoadedByName()
    {
        return sceneToLoadWhenReadyString;
    }

    /// <summary>
    /// The string and int overloads each clear the other target; a null string selects the int path
    /// in LoadingOperation.
    /// </summary>
    public static void LoadSceneWithLoadingScreen(string scene)
    {
        sceneToLoadWhenReadyString = scene;
        sceneToLoadWhenReadyInt = -1;

        UnityEngine.Application.LoadLevel("Loading");
    }

    public static void LoadSceneWithLoadingScreen(int scene)
    {
        _loading = false;
        sceneToLoadWhenReadyInt = scene;
        sceneToLoadWhenReadyString = null;

        UnityEngine.Application.LoadLevel("Loading");
    }

    private void Start()
    {
        StartCoroutine(LoadingOperation());
    }

    private IEnumerator LoadingOperation()
    {
        _loading = true;

        // The additive load waits until the loading screen reports ready.
        while (!LoadingScreenInterface.IsReady)
        {
            yield return null;
        }

        // When loadLevel is called loads all objects marked as AlwaysLoad in the currently loaded scene

        if (sceneToLoadWhenReadyString != null)
        {
            yield return Application.LoadLevelAdditiveAsync(sceneToLoadWhenReadyString);
        }
        else
        {
            yield return Application.LoadLevelAdditiveAsync(sceneToLoadWhenReadyInt);
        }
        
        // MainMenu is loaded without waiting on the loading screen; the targets are cleared
        // afterwards, so reading the last scene by name then gives null.
        bool skipScreen = sceneToLoadWhenReadyString == "MainMenu";

        sceneToLoadWhenReadyInt = -1;
        sceneToLoadWhenReadyString = null;

        if(skipScreen)
        {
            GoToGame();
        }
        else
        {
            LoadingScreenInterface.OnFinishedLoading(this);
        }
    }

    public void GoToGame()
    {
        foreach (GameObject g in GameObjectsToDestroyAfterLoading)
        {
            Destroy(g);
        }

        // Runs after the loader objects are destroyed so their assets can be unloaded.
        Resources.UnloadUnusedAssets();

        _loading = false;
    }

    private void Update()
    {
        // Debug input for waiting; only once the level has loaded, and only once
        if (Input.anyKeyDown && _loading && sceneToLoadWhenReadyString == null && sceneToLoadWhenReadyInt == -1)
        {
            GoToGame();
        }
    }
}
