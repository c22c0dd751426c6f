/*
 * Keeps one shared particle emitter that is moved to the given position and rotation and bursts
 * once per EmitSplash call.
 */
using UnityEngine;

public class SmallSplashSystem : MonoBehaviour
{
	public static SmallSplashSystem instance = null;
	void Awake()
	{
		instance = this;
	}
	
	public void EmitSplash(Vector3 pos, Quaternion rot)
	{
		transform.position = pos;
		transform.rotation = rot;
		particleEmitter.Emit();
	}
}
