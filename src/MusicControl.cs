/*
 * Plays the looping game music and the in-store music, and keeps both in line with the music and
 * sound options. Both sources ignore the listener volume, so the sound-effects switch, which sets
 * that volume, does not mute music. StartGameMusic reapplies the options before it plays anything.
 * PauseControl's broadcast reaches OnPauseGame and OnUnpauseGame here, so unpausing resumes the
 * music only when music is enabled.
 */
using UnityEngine;

//This script is to deal with background music, in all game modes.

public class MusicControl : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so other scripts in the scene can use it from their own Start onward.
    /// </summary>
    public static MusicControl instance;
    public AudioClip arcadeMusic;
    public AudioClip survivalMusic;

    public AudioSource GameMusicAudioSource;
    public AudioSource IngameStoreMusicAudioSource;

    public float loopDelay = 2f;

    void Awake() {
        instance = this;
    }

    void Start()
    {
        GameMusicAudioSource.clip = survivalMusic;
        GameMusicAudioSource.loop = true;
        GameMusicAudioSource.ignoreListenerVolume = true;

        IngameStoreMusicAudioSource.ignoreListenerVolume = true;
    }

	public void OnPauseGame()
    {
        GameMusicAudioSource.Pause();
    }
    public void OnUnpauseGame()
    {
        StartGameMusic();
    }

    public void StartIngameStoreMusic()
    {
        if ( GameOptions.Get().MusicEnabled && !IngameStoreMusicAudioSource.isPlaying )
            IngameStoreMusicAudioSource.Play();
    }
    public void StopIngameStoreMusic()
    {
        // Stopped even with music off: it may have been switched off while the store music played.
        IngameStoreMusicAudioSource.Stop();
    }

    /// <summary>
    /// Finds the object named Music and plays or pauses its AudioSource to match the music option.
    /// If no such object exists, only the listener volume changes.
    /// </summary>
    public static void UpdateAudioPreferences()
    {
        GameOptions options = GameOptions.Get();

        AudioListener.volume = options.SoundfxEnabled ? 1 : 0;
        GameObject musicOwner = GameObject.Find( "Music" );
        if( musicOwner != null )
        {
            AudioSource music = musicOwner.GetComponent<AudioSource>();
            music.ignoreListenerVolume = true;
            if( !options.MusicEnabled )
                music.Pause();
            else
                music.Play();
        }
    }

    public void StartGameMusic()
    {
        UpdateAudioPreferences();

        if( GameOptions.Get().MusicEnabled && !GameMusicAudioSource.isPlaying )
            GameMusicAudioSource.Play();
    }
}
