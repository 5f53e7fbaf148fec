using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Drives the car body: the wheels on the ground push it along the ground up to maxSpeed, and
/// locked wheels brake it. The suspension is kept as data only.
/// </summary>
public class Vehicle2D : MonoBehaviour {
	[Serializable]
	public class Suspension {
		public float Spring;
		public float Damper;
	}

	[Serializable]
	public class Wheel {
		public SphereCollider collider;
		public float tenacity = 1;
		public Suspension suspension = new Suspension();
		internal Vector3 normal;
	}

	[Serializable]
	public class Parts {
		public Wheel[] wheels = new Wheel[0];
		internal bool landed;

		public bool HasAnyWheelLandedBefore() {
			return landed;
		}
	}

	public float torque;
	public float maxSpeed;
	public float maxWheelsRotationSpeed;
	public Vector2 centerOfMass;
	public Dictionary<string, float> fourWD = new Dictionary<string, float>();
	public float maxFuelValue;
	public float rotationValue;
	public float downforceValue;
	public IVehicleListener vehicleListener;
	public Parts parts = new Parts();

	private List<Collider> mTouching = new List<Collider>();
	private bool mLocked;
	private Vector3 mPivot;

	void Start() {
		rigidbody.centerOfMass = centerOfMass;
	}

	void FixedUpdate() {
		if (HasCollisionOnGround()) {
			// On the ground the body turns about its last contact toward the slope under its wheels
			// (upright without them), or, past 90 degrees, onto its roof.
			Vector3 tNormal = GroundNormal();
			float tTurn = Mathf.Repeat(Mathf.Atan2(-tNormal.x, tNormal.y) * Mathf.Rad2Deg - transform.eulerAngles.z + 180, 360) - 180;
			Quaternion tStep = Quaternion.Euler(0, 0, (Mathf.Abs(tTurn) > 90 ? Mathf.Repeat(tTurn, 360) - 180 : tTurn) / 5);
			rigidbody.rotation = tStep * rigidbody.rotation;
			rigidbody.position = mPivot + tStep * (rigidbody.position - mPivot);
			rigidbody.AddForce(Vector3.down * downforceValue, ForceMode.Acceleration);
		}
		foreach (Wheel tWheel in parts.wheels) {
			// Free wheels roll with the car, never past maxWheelsRotationSpeed (degrees/s).
			float tSpin = mLocked ? 0 : Mathf.Clamp(-rigidbody.velocity.x / tWheel.collider.radius * Mathf.Rad2Deg, -maxWheelsRotationSpeed, maxWheelsRotationSpeed);
			tWheel.collider.transform.localRotation *= Quaternion.Euler(0, 0, tSpin * Time.fixedDeltaTime);
		}
	}

	public void SetTorque(float input) {
		if (input != 0) {
			Drive(input * maxSpeed, false);
		}
	}

	public void StepOnBrake() {
		mLocked = true;
		Drive(0, true);
	}

	public void ReleaseWheels() {
		mLocked = false;
	}

	public bool HasCollisionOnGround() {
		return mTouching.Count > 0;
	}

	// The mean ground normal under the grounded wheels, or up when only the body touches.
	Vector3 GroundNormal() {
		Vector3 tNormal = Vector3.zero;
		foreach (Wheel tWheel in parts.wheels) {
			if (mTouching.Contains(tWheel.collider)) {
				tNormal += tWheel.normal;
			}
		}
		return tNormal == Vector3.zero ? Vector3.up : tNormal.normalized;
	}

	// Moves the speed along the ground toward target, by torque times the grip of the grounded
	// wheels per second: each one's tenacity times its fourWD share, or all of it when locked.
	void Drive(float target, bool locked) {
		float tGrip = 0;
		foreach (Wheel tWheel in parts.wheels) {
			if (mTouching.Contains(tWheel.collider)) {
				tGrip += tWheel.tenacity * (locked ? 1 : fourWD[tWheel.collider.name]);
			}
		}
		Vector3 tNormal = GroundNormal();
		Vector3 tForward = new Vector3(tNormal.y, -tNormal.x, 0);
		float tSpeed = Vector3.Dot(rigidbody.velocity, tForward);
		float tStep = torque * tGrip * Time.fixedDeltaTime;
		rigidbody.velocity += tForward * Mathf.Clamp(target - tSpeed, -tStep, tStep);
	}

	void OnCollisionEnter(Collision collision) {
		mTouching.Add(collision.contacts[0].thisCollider);
		OnCollisionStay(collision);
	}

	void OnCollisionStay(Collision collision) {
		mPivot = collision.contacts[0].point;
		foreach (Wheel tWheel in parts.wheels) {
			if (tWheel.collider == collision.contacts[0].thisCollider) {
				tWheel.normal = collision.contacts[0].normal;
				parts.landed = true;
			}
		}
	}

	void OnCollisionExit(Collision collision) {
		mTouching.Remove(collision.contacts[0].thisCollider);
	}

	void OnTriggerEnter(Collider other) {
		vehicleListener.OnVehicleEnterTrigger(other);
	}
}
