/*
 * Plays the scene's background music and its one-shot sounds, looking each clip up by name in the
 * sounds list. Awake makes the audio sources: music, one-shots and a looping truck sound. Start
 * then applies the sound and music settings from the game state. The Play wrappers build a clip
 * name and pass it to Play, which asks GetClip for the clip and plays it only while sounds are
 * enabled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary> The scene's "SoundPlayer": background music and the game's sounds, found by clip name. </summary>
public class SoundPlayer : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the most recently woken player is the one other code reaches.
    /// </summary>
    public static SoundPlayer instance;

    private const float FADE_DURATION = 1f;

    public AudioSource currentBackground;
    public List<AudioClip> sounds = new List<AudioClip>();

    private AudioSource _soundsSource;
    private AudioSource _truckSource;
    private bool _soundsEnabled = true;
    private Coroutine _fade;

    private void Awake()
    {
        instance = this;

        // A music source is only added when none was assigned in the scene; the added one loops.
        if (currentBackground == null)
        {
            currentBackground = gameObject.AddComponent<AudioSource>();
            currentBackground.loop = true;
        }
        // The truck has its own source, so the looping wait sound can be stopped without cutting
        // off one-shots.
        _soundsSource = gameObject.AddComponent<AudioSource>();
        _truckSource = gameObject.AddComponent<AudioSource>();
        _truckSource.loop = true;
    }

    /// <summary>
    /// Runs after every Awake, so the settings are only applied once the sources exist, and only
    /// when a game state is loaded.
    /// </summary>
    private void Start()
    {
        if (GameManager.instance != null && GameManager.instance.gameState != null)
        {
            SetSoundsEnabled(GameManager.instance.gameState.SoundsEnabled);
            SetMusicEnabled(GameManager.instance.gameState.MusicEnabled);
        }
    }

    /// <summary>
    /// The flag makes Play skip new one-shots, and muting silences anything already playing on both
    /// sources.
    /// </summary>
    public void SetSoundsEnabled(bool isEnabled)
    {
        _soundsEnabled = isEnabled;
        _soundsSource.mute = !isEnabled;
        _truckSource.mute = !isEnabled;
    }

    public void SetMusicEnabled(bool isEnabled)
    {
        currentBackground.mute = !isEnabled;
    }

    // Fades the music in or out (before a scene change).
    public void FadeVolume(bool fadeIn)
    {
        // The previous fade is stopped so two coroutines never change the volume against each
        // other.
        if (_fade != null)
            StopCoroutine(_fade);
        _fade = StartCoroutine(Fade(fadeIn ? 1f : 0f));
    }

    private IEnumerator Fade(float targetVolume)
    {
        float startVolume = currentBackground.volume;
        // Interpolates from the volume at the start of the fade; fading out from 0.4, the volume
        // is about 0.2 after half a second.
        for (float time = 0; time < FADE_DURATION; time += Time.deltaTime)
        {
            currentBackground.volume = Mathf.Lerp(startVolume, targetVolume, time / FADE_DURATION);
            yield return null;
        }
        // The loop ends before time reaches the duration, so the target is set exactly at the end.
        currentBackground.volume = targetVolume;
    }

    public void PlayMoney() { Play("money"); }

    public void PlayStarSound() { Play("star"); }

    public void PlayFanfar() { Play("fanfar"); }

    public void PlayBoat() { Play("boat"); }

    public void PlayHarvestSound() { Play("harvest"); }

    public void PlayPutSound() { Play("put"); }

    public void PlayOrderHouse() { Play("order_house"); }

    public void PlayTruckStart() { Play("truck_start"); }

    public void PlayTruckGo() { Play("truck_go"); }

    public void PlayTruckFinish() { Play("truck_finish"); }

    /// <summary>
    /// For example, animal 3 plays the clip named "animal_3".
    /// </summary>
    public void PlayAnimalSound(int animalId) { Play("animal_" + animalId); }

    public void PlayTrashSound(int toolId) { Play("trash_" + toolId); }

    public void PlayBuildingSound(BuildingConfiguration building) { Play("building_" + building.type); }

    public void PlayTruckWait()
    {
        AudioClip clip = GetClip("truck_wait");
        // Only starts when the truck source is idle, so repeated calls don't restart the loop.
        if (clip != null && !_truckSource.isPlaying)
        {
            _truckSource.clip = clip;
            _truckSource.Play();
        }
    }

    public void StopWaitTruck()
    {
        _truckSource.Stop();
    }

    private void Play(string soundName)
    {
        AudioClip clip = GetClip(soundName);
        if (clip != null && _soundsEnabled)
            _soundsSource.PlayOneShot(clip);
    }

    private AudioClip GetClip(string soundName)
    {
        // Takes the first non-null clip with that exact name, or null when there is none, and then
        // nothing is played.
        return sounds.Find(clip => clip != null && clip.name == soundName);
    }
}
