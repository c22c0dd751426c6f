/*
 * Plays a random clip from hitSounds on this object's AudioSource, then calls die(true) on the
 * enemy it receives.
 */
using UnityEngine;


[RequireComponent(typeof(AudioSource))]
public class Anvil : MonoBehaviour {
    public AudioClip[] hitSounds;

    void MsgHitEnemy(EnemyBase enemy)
    {
        var sound = Random.Range(0, hitSounds.Length);
        
        audio.PlayOneShot(hitSounds[ sound ]);
        enemy.die( true ); 
    }
}
