using UnityEngine;

/// <summary>
/// Sums and weighted draws over arrays of weights.
/// </summary>
public static class RandFuncs {
	public static float Sum (float[] values) {
		float sum = 0;
		foreach (float v in values) sum += v;
		return sum;
	}

	public static int Sum (int[] values) {
		int sum = 0;
		foreach (int v in values) sum += v;
		return sum;
	}

	public static int Sample (float[] weights) {
		return Sample (weights, Sum (weights));
	}

	/// <summary>
	/// An index drawn with probability weight/total. Round-off past the end falls back to the last
	/// index with a weight, so a zero-weight index is never drawn.
	/// </summary>
	public static int Sample (float[] weights, float total) {
		float r = Random.value * total;
		int last = -1;
		for (int i = 0; i < weights.Length; i++) {
			if (weights[i] <= 0) continue;
			if (r < weights[i]) return i;
			r -= weights[i];
			last = i;
		}
		return last;
	}
}
