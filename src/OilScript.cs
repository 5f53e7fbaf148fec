/*
 * Spins a pickup around its Y axis while it waits, and once Collected is called it spins four
 * times faster, plays its sound, rises and then deactivates itself after collectLiveTime seconds.
 * Reset puts the state back to idle so the object can be reused. The sound is muted in Awake if
 * DBHandler reports sound off.
 */
using UnityEngine;
using System.Collections.Generic;

public class OilScript : MonoBehaviour {
	public float rotationSpeedY;
	public float collectLiveTime;

	private bool          mCollected      = false;
	private float         mCollectPassTime  = 0;
	private int           mValue;
	private AudioSource   mAudioSource;
	public  List<Material>  materials = new List<Material>();

	private float mRatio = 1f;

	void Awake() {
		mAudioSource = GetComponent<AudioSource> ();
		mAudioSource.mute = !DBHandler.instance.soundOn;
	}

	void Update () {
		if (!gameObject.activeInHierarchy) {
			return;
		}

		Vector3 eulerAngles = transform.eulerAngles;

		if (mCollected) {
			// While collected the angle is added to each frame. For example, rotationSpeedY 90
			// with mRatio 4 gives 360 degrees per second.
			eulerAngles.y += rotationSpeedY * mRatio * Time.deltaTime;
			transform.eulerAngles = eulerAngles;

			mCollectPassTime += Time.deltaTime;
			if (mCollectPassTime <= collectLiveTime) {
				Vector3 position = transform.position;
				// Rises 4 units per second until collectLiveTime has passed.
				position.y += 4 * Time.deltaTime;
				transform.position = position;
			} else {
				gameObject.SetActive(false);
			}
		} else {
			// The idle angle is computed from time since level load rather than added up, so idle
			// pickups with the same speed face the same way.
			eulerAngles.y = rotationSpeedY * Time.timeSinceLevelLoad * mRatio;
			transform.eulerAngles = eulerAngles;
		}
	}

	public void Collected() {
		if (!mCollected) {
			mRatio = 4f;
			mCollected = true;
			mAudioSource.Play();
		}
	}

	/// <summary>
	/// Only clears the flags and timer; it does not reactivate the GameObject.
	/// </summary>
	public void Reset() {
		mRatio = 1f;
		mCollected = false;
		mCollectPassTime = 0.0f;
	}
}
