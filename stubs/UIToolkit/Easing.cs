// Part of the plain stand-in for the UI toolkit library the game uses (written from the game's
// calls only): the standard easing curves, progress 0..1 in and out, as Func<float, float>.
using System;

namespace Easing
{
	public static class Linear
	{
		public static readonly Func<float, float> easeIn = t => t;
		public static readonly Func<float, float> easeInOut = t => t;
	}

	public static class Sinusoidal
	{
		public static readonly Func<float, float> easeIn = t => 1f - MathF.Cos(t * MathF.PI / 2f);
		public static readonly Func<float, float> easeOut = t => MathF.Sin(t * MathF.PI / 2f);
		public static readonly Func<float, float> easeInOut = t => -0.5f * (MathF.Cos(MathF.PI * t) - 1f);
	}

	public static class Exponential
	{
		public static readonly Func<float, float> easeIn = t => t <= 0f ? 0f : MathF.Pow(2f, 10f * (t - 1f));
		public static readonly Func<float, float> easeOut = t => t >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * t);
		public static readonly Func<float, float> easeInOut = t =>
			t <= 0f ? 0f
			: t >= 1f ? 1f
			: t < 0.5f ? 0.5f * MathF.Pow(2f, 20f * t - 10f)
			: 1f - 0.5f * MathF.Pow(2f, -20f * t + 10f);
	}

	public static class Quartic
	{
		public static readonly Func<float, float> easeIn = t => t * t * t * t;
		public static readonly Func<float, float> easeOut = t => 1f - (1f - t) * (1f - t) * (1f - t) * (1f - t);
		public static readonly Func<float, float> easeInOut = t =>
			t < 0.5f ? 8f * t * t * t * t : 1f - 8f * (1f - t) * (1f - t) * (1f - t) * (1f - t);
	}

	public static class Circular
	{
		public static readonly Func<float, float> easeIn = t => 1f - MathF.Sqrt(Math.Max(0f, 1f - t * t));
	}
}
