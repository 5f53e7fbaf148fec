/*
 * Keeps the camera trailing a moving target. Each frame it smooths the target's horizontal speed,
 * pulls back and shifts the framing as speed grows, and publishes the visible x range with a
 * margin.
 */
using UnityEngine;

public class SmoothCamera : MonoBehaviour {

    const float MIN_DISTANCE = 3.5f;

    //目标为汽车
    public Transform mTarget
	;
	
	public float viewMinX;
	public float viewMaxX;
	
	float mVelocityX;
	
	public Transform target{
		set{
			mTarget = value;
			// snapping
			Vector3 viewTarget = camera.WorldToViewportPoint(mTarget.position);			
			Vector3 delta = mTarget.position - camera.ViewportToWorldPoint(
				new Vector3(0.3f, 0.42f, MIN_DISTANCE));
			transform.position += delta;
		}
	}
	
	void Update () {
		if (mTarget) {
            float velocityX = mTarget.gameObject.rigidbody.velocity.x;
            // Exponential smoothing: from 0 with the target at speed 10, this reads 0.2 after one
            // frame and nears 10 over a few hundred frames.
            mVelocityX = mVelocityX * 0.98f + velocityX * 0.02f;

            float distanceAdd = Mathf.Abs(mVelocityX) / 5.0f;
            float xCoordinate = 0.3f;
            float yCoordinate = 0.42f;

            if (RamData.selectedCarKey == "tractor") {
                xCoordinate = 0.4f;
            }
            if (RamData.selectedCarKey == "super_diesel") {
                yCoordinate = 0.52f;
            }

            // At smoothed speed 7, newX is 0.2; from 10.5 up it stays at 0.15, and negative speed
            // is held at the base value.
            float newX = Mathf.Clamp(xCoordinate - mVelocityX / 70.0f, 0.15f, xCoordinate);
			Vector3 viewPoint = camera.ViewportToWorldPoint(
				new Vector3(newX, yCoordinate, MIN_DISTANCE + distanceAdd));			
			Vector3 delta = mTarget.position - viewPoint;

			transform.position += delta;
			
			viewMinX = camera.ViewportToWorldPoint(
				new Vector3(-0.2f, yCoordinate, MIN_DISTANCE + distanceAdd)).x;
			
			viewMaxX = camera.ViewportToWorldPoint(
				new Vector3(1.2f, yCoordinate, MIN_DISTANCE + distanceAdd)).x;
		}
	}
}
