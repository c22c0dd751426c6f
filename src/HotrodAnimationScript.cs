/*
 * Plays shooting smoke: the plain shot runs the legacy emitters one after another in a coroutine,
 * and the upgraded shot starts every particle system at once.
 */
using UnityEngine;
using System.Collections;

public class HotrodAnimationScript : MonoBehaviour
{
	public ParticleEmitter[] emitters;
	public ParticleSystem[] upgradedEmitters;
	public float emitDuration;
	public float emitInterval;
	
	public void DoShootAnim()
	{
		StartCoroutine(animateSmokeEmitters());
	}
	
	/// <summary>
	/// Each emitter emits for emitDuration, then emitInterval passes before the next one starts, so
	/// two emitters take 2 × (emitDuration + emitInterval) in total.
	/// </summary>
	IEnumerator animateSmokeEmitters()
	{
		foreach (ParticleEmitter emitter in emitters)
		{
			emitter.emit = true;
			yield return new WaitForSeconds(emitDuration);
			emitter.emit = false;
			yield return new WaitForSeconds(emitInterval);
		}
	}
	
	public void DoUpgradedShootAnim()
	{
		foreach (ParticleSystem sys in upgradedEmitters)
		{
			sys.Play();
		}
	}

}
