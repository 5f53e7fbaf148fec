/*
 * Shows or hides the bridge part by toggling its renderer.
 */
using UnityEngine;

public class BridgePartScript : MonoBehaviour {
	public void Show() {
		renderer.enabled = true;
	}

	public void Hide() {
		renderer.enabled = false;
	}
}
