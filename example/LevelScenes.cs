using UnityEngine;

public static class LevelScenes {
	public static void Register () {}
}
