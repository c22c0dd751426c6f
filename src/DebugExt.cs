/*
 * Wraps Unity's log calls so callers pass a composite format string plus arguments, which
 * string.Format expands first.
 */
using UnityEngine;

public static class DebugExt
{
	/// <summary>
	/// A malformed format or an index beyond data makes string.Format throw before anything is
	/// logged.
	/// </summary>
	public static void Log(string message, params object[] data)
	{
		Debug.Log(string.Format(message, data));
	}
	
	public static void LogWarning(string message, params object[] data)
	{
		Debug.LogWarning(string.Format(message, data));
	}
	
	public static void LogError(string message, params object[] data)
	{
		Debug.LogError(string.Format(message, data));
	}
	
	public static void print(string message, params object[] data)
	{
		MonoBehaviour.print(string.Format(message, data));
	}
}
