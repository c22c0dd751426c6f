// The host's part: what the engine would load from the game's scenes and prefabs, built in code.
// Each builder creates only the objects and inspector fields that the game's scripts look up or
// read; art is a blank placeholder.
using UnityEngine;

public static class Scenes {
	/// Registers every scene and prefab the game loads by name.
	public static void Register () {
		Engine.RegisterScene ("FirstScene", () => {
			Obj ("FirstScene").AddComponent<FirstScene> ();
			Object.DontDestroyOnLoad (Add<GamePlayTimeTicker> ("GamePlayTimeTicker"));
		});
		MenuScenes.Register ();
		LevelScenes.Register ();
	}

	public static GameObject Obj (string name, Transform parent = null) {
		var go = new GameObject (name);
		if (parent != null) go.transform.parent = parent;
		return go;
	}

	public static T Add<T> (string name, Transform parent = null) where T : Component {
		return Obj (name, parent).AddComponent<T> ();
	}

	/// A UI toolkit on its own object, as the scenes hold them (a mesh renderer draws its sprites).
	public static UIToolkit Toolkit (string name, Transform parent) {
		GameObject go = Obj (name, parent);
		go.AddComponent<MeshRenderer> ();
		return go.AddComponent<UIToolkit> ();
	}

	/// The scene's root of the interface, the object named "UI".
	public static GameObject UIRoot () {
		GameObject ui = Obj ("UI");
		ui.AddComponent<UI> ();
		return ui;
	}

	public static AudioClip Clip (string name) { return new AudioClip { name = name }; }

	public static AudioClip[] Clips (string name, int count) {
		var clips = new AudioClip[count];
		for (int i = 0; i < count; i++) clips[i] = Clip (name + i);
		return clips;
	}
}
