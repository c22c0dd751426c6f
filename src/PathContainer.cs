/*
 * Holds enemy paths as ordered arrays of point transforms, publishes the last awakened container
 * through the static Instance, and draws each path as yellow segments when selected.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PathContainer : MonoBehaviour
{
	
	[System.Serializable]
	public class EnemyPath
	{
		public Transform[] Points;
		
		/// <summary>
		/// Reads the point's current world position, so moving a point transform reshapes the path.
		/// </summary>
		public Vector3 Get(int index)
		{
			return Points[index].position;
		}
	}
	
	public static PathContainer Instance;
	
	public EnemyPath[] Paths;
	
	void Awake()
	{
		Instance = this;
	}
	
	void OnDrawGizmosSelected()
	{
		for (int n=0; n<Paths.Length; n++)
		{
			for (int i = 0; i < Paths[n].Points.Length - 1; i++)
			{
				Gizmos.color = Color.yellow;
				Gizmos.DrawLine(Paths[n].Points[i].position, Paths[n].Points[i + 1].position);
			}
		}
	}
	
}
