/*
 * Startup step: forces fullscreen, applies the PC quality level, sets the frame rate target and
 * loads MainMenu after a 1.2 second wait.
 */
using UnityEngine;
using System.Collections;

public class ApplyQualitySettings : MonoBehaviour {

    private enum Graphics
    {
        Low,
        Medium,
        High,
        Ultra,
        PC,
    };

    static void graphicsLevel(Graphics _quality)
    {
        // The enum position is the quality index, so PC selects level 4.
        QualitySettings.SetQualityLevel((int)_quality, true);
    }

	void Start () {

        Screen.fullScreen = true;
        graphicsLevel(ApplyQualitySettings.Graphics.PC);
        Application.targetFrameRate = 0;
        StartCoroutine(WaitAndLoadLevel("MainMenu"));        
	}


    IEnumerator WaitAndLoadLevel(string _loadLevel)
    {
        yield return new WaitForSeconds(1.2f);

        Application.LoadLevel(_loadLevel);
    }
}
