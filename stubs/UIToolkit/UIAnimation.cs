// Part of the plain stand-in for the UI toolkit library the game uses (written from the game's
// calls only): a tween that runs over its duration as a coroutine.
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Runs on UI.instance (on the object's toolkit when there is no active UI), timed by
/// Time.realtimeSinceStartup so slow motion does not stretch it. The start value is applied at
/// once, the eased value every frame, and the exact end value last. autoreverse is read when the
/// forward pass ends (the scripts set it right after creating the animation): it then plays back
/// to the start value. A duration of 0 or less applies the end value at once.
/// </summary>
public class UIAnimation
{
	public bool autoreverse;

	public bool running { get; private set; }

	private readonly float _duration;
	private readonly Func<float, float> _ease;
	private readonly Action<float> _apply;
	private bool _stopped;

	internal UIAnimation(UIObject target, float duration, Func<float, float> ease, Action<float> apply)
	{
		_duration = duration;
		_ease = ease ?? (t => t);
		_apply = apply;
		running = true;

		MonoBehaviour host = null;
		if (UI.instance != null && UI.instance.gameObject.activeInHierarchy)
			host = UI.instance;
		else if (target != null)
		{
			UIToolkit toolkit = target.rootManager();
			if (toolkit != null && toolkit.gameObject.activeInHierarchy)
				host = toolkit;
		}

		if (host == null || duration <= 0f)
		{
			_apply(1f);
			running = false;
			return;
		}
		host.StartCoroutine(run());
	}

	private IEnumerator run()
	{
		_apply(_ease(0f));
		yield return pass(t => _ease(t));
		if (_stopped)
			yield break;
		_apply(1f);

		if (autoreverse)
		{
			yield return pass(t => _ease(1f - t));
			if (_stopped)
				yield break;
			_apply(0f);
		}
		running = false;
	}

	// Applies the curve each frame over the duration, until it is over or stopped.
	private IEnumerator pass(Func<float, float> at)
	{
		float start = Time.realtimeSinceStartup;
		while (true)
		{
			yield return null;
			if (_stopped)
				yield break;
			float t = (Time.realtimeSinceStartup - start) / _duration;
			if (t >= 1f)
				yield break;
			_apply(at(t));
		}
	}

	/// <summary>Stops where it is; running becomes false.</summary>
	public void stop()
	{
		_stopped = true;
		running = false;
	}

	/// <summary>Something a coroutine can yield on: it ends when the animation is done.</summary>
	public IEnumerator chain()
	{
		while (running)
			yield return null;
	}
}
