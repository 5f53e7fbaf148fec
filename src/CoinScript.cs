using UnityEngine;

/// <summary>
/// A coin worth value. Collect hides it but keeps it active so its sound plays; the generator
/// frees it once it is left behind.
/// </summary>
public class CoinScript : MonoBehaviour {
	public bool isCollected;
	public int value;

	private AudioSource mAudioSource;

	void Awake() {
		mAudioSource = GetComponent<AudioSource>();
		mAudioSource.mute = !DBHandler.instance.soundOn;
	}

	public void Collect() {
		isCollected = true;
		mAudioSource.Play();
		renderer.enabled = false;
	}

	public void Reset() {
		isCollected = false;
		renderer.enabled = true;
	}
}
