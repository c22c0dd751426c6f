/*
 * Forces a full garbage collection once every frameUpdate frames, 30 by default.
 */
using UnityEngine;
using System;

public class GarbageCollectorManager : MonoBehaviour {

	public int frameUpdate = 30;
	
	void Update () {
		
		if(Time.frameCount % frameUpdate == 0)
			GC.Collect();		
	}
}
