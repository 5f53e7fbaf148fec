/*
 * Receives trigger colliders the vehicle body enters.
 */
using UnityEngine;

public interface IVehicleListener {
	void OnVehicleEnterTrigger(Collider other);
}
