/*
 * Keeps one shared particle system that is moved to the given point and emits five particles per
 * call.
 */
using UnityEngine;

public class WavesSystem : MonoBehaviour
{
	public static WavesSystem instance = null;
	void Awake()
	{
		instance = this;
	}
	
	public void EmitWave(Vector3 pos)
	{
		transform.position = pos;
		particleSystem.Emit(5);
	}
}
