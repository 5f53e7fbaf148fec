/*
 * The first manager to wake becomes the static instance and survives scene loads. A later copy
 * destroys its own game object. Every Play method sets the clip on its source and plays it from
 * the start. Music and effects mute separately.
 */
using UnityEngine;

/// <summary>
/// Keeps one audio manager across scenes: music plays on musicSource, effects on soundSource.
/// </summary>
public class UIAudioManager : MonoBehaviour {

	public static UIAudioManager instance = null;

	public AudioSource musicSource;
	public AudioSource soundSource;

	public AudioClip buttonClip;
	public AudioClip purchaseClip;
	public AudioClip bonusClip;
	public AudioClip cameraClip;
	public AudioClip interfaceMusicClip;
	public AudioClip inGameMusicClip;

	void Awake () {
		if (instance == null) {
			instance = this;
		} else if (instance != this) {
			Destroy(this.gameObject);
		}
		DontDestroyOnLoad(this.gameObject);
	}

	public void PlayButtonSound() {
		Play(soundSource, buttonClip);
	}

	public void PlayPurchaseSound() {
		Play(soundSource, purchaseClip);
	}

	public void PlayBonusSound() {
		Play(soundSource, bonusClip);
	}

	public void PlayCameraSound() {
		Play(soundSource, cameraClip);
	}

	public void PlayInterfaceMusic() {
		Play(musicSource, interfaceMusicClip);
	}

	public void PlayInGameMusic() {
		Play(musicSource, inGameMusicClip);
	}

	public void SetMusicMute(bool mute) {
		musicSource.mute = mute;
	}

	public void SetSoundMute(bool mute) {
		soundSource.mute = mute;
	}

	private void Play(AudioSource source, AudioClip clip) {
		// Setting the clip and then calling Play restarts the source, so a new effect cuts off any
		// effect still playing on soundSource.
		source.clip = clip;
		source.Play();
	}
}
