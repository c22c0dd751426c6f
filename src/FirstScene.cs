/*
 * Loads the IntroLogo scene on its first frame update.
 */
using UnityEngine;

public class FirstScene : MonoBehaviour {
	void Start () {
	}

	void Update () {
		Application.LoadLevel ("IntroLogo");
	}
}
