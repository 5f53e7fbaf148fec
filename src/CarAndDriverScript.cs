using UnityEngine;

/// <summary>
/// On the car prefab's root: the body, the sounds, the light, and the driver's head, which
/// breaks once when it touches anything outside the car.
/// </summary>
public class CarAndDriverScript : MonoBehaviour {
	public GameObject vehicleGameObject;
	public AudioSource engineSoundSource;
	public AudioSource skidSoundSource;
	public GameObject headLight;
	public SphereCollider head;
	public IHeadBreakListener headBreakListener;

	private bool mHeadBroken;

	public void TurnLightOn() {
		headLight.SetActive(true);
	}

	void FixedUpdate() {
		if (mHeadBroken || headBreakListener == null) {
			return;
		}
		foreach (Collider tOther in Physics.OverlapSphere(head.transform.TransformPoint(head.center), head.radius)) {
			if (!tOther.isTrigger && tOther.attachedRigidbody != vehicleGameObject.rigidbody) {
				mHeadBroken = true;
				headBreakListener.OnHeadBreak();
				return;
			}
		}
	}
}
