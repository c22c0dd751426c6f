/*
 * Rewinds the "shoot" clip and plays it from the start at the configured speed.
 */
using UnityEngine;

public class PlayCannonAnim : MonoBehaviour
{
	public Animation meshAnimation;
	public float speed = 1;
	
	public void DoShootAnim()
	{
		meshAnimation.Rewind();
		meshAnimation["shoot"].speed = speed;
		meshAnimation.Play("shoot");		
	}
}
