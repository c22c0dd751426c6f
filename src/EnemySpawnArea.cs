/*
 * Defines a horizontal spawn segment centred on this object and spawnAreaWidth wide along world X,
 * which can give a random point on it or the X value at either end.
 */
using UnityEngine;

public class EnemySpawnArea : MonoBehaviour {
	public float spawnAreaWidth;

	public Vector3 GetRandomPoint() {
		// Random.value lies in [0,1], so the offset runs from -0.5 to 0.5 widths: with width 10
		// the point lands up to 5 units left or right.
		return transform.position + (Random.value - 0.5f) * spawnAreaWidth * Vector3.right;
	}

	public float MinX() {
		return transform.position.x - spawnAreaWidth / 2;
	}
	
	public float MaxX() {
		return transform.position.x + spawnAreaWidth / 2;
	}

	public void OnDrawGizmos() {
		var pLeft = transform.position;
		var pRight = pLeft;

		pLeft.x -= spawnAreaWidth / 2;
		pRight.x += spawnAreaWidth / 2;

		Gizmos.color = Color.black;
		Gizmos.DrawLine(pLeft, pRight);
	}
}
