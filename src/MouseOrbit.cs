/*
 * Orbits this object around a target. Each LateUpdate, a touch-midpoint drag or a left-mouse drag
 * changes the static yaw x and pitch y. The pitch is clamped, and the object is placed distance
 * units behind the target along the rotation. The static gyro methods flip useGyroOnly. While it
 * is set, input is ignored and the last rotation is kept; leaving gyro mode reseeds the angles
 * from the main camera. _instance is the first started instance, and ToggleGyro uses it to keep
 * the gyro button image in step.
 */
using System;
using UnityEngine;

[System.Serializable]
[AddComponentMenu("Camera-Control/Mouse Orbit")]
public class MouseOrbit : MonoBehaviour
{
	public Transform target;
	public float distance = 10.0f;

	public float xSpeed = 250.0f;
	public float ySpeed = 120.0f;

	public float touchSpeedMult = 0.5f;
	public float SpeedMultMin = 0.35f;
	public float SpeedMultMax = 0.6f;

	/// <summary>
	/// When true, only exactly one touch rotates; when false, any number of touches rotates using
	/// their midpoint.
	/// </summary>
	public bool OneTouchRotate = false;

	public int yMinLimit = -20;
	public int yMaxLimit = 80;
	/// <summary>
	/// Angles in degrees, static so the gyro methods and every instance share them.
	/// </summary>
	[System.NonSerialized]
	public static float x = 0.0f;
	[System.NonSerialized]
	public static float y = 0.0f;
	[System.NonSerialized]
	public static float z = 0.0f;
	/// <summary>
	/// A drag delta is applied only when the touch count matches the previous frame, so adding or
	/// lifting a finger does not make the view jump.
	/// </summary>
	private int lastTouchCount = 0;
	private Vector2 lastMidp = new Vector2(0, 0);
	private Quaternion rotation = Quaternion.Euler(0, 0, 0);
	[System.NonSerialized]
	public static bool useGyroOnly = false;
	[System.NonSerialized]
	public static float gyroNorthOffset = 0.0f;
	[System.NonSerialized]
	private static MouseOrbit _instance;
	public pin_script gyroButtonScript;

	static public void EnableGyro() {
		if ((Application.isEditor || SystemInfo.supportsGyroscope) && Input.gyro != null && useGyroOnly == false)
			ToggleGyro ();
	}

	static public void DisableGyro() {
		if ((Application.isEditor || SystemInfo.supportsGyroscope) && Input.gyro != null && useGyroOnly == true)
			ToggleGyro ();
	}

	static public void ToggleGyro() {
		useGyroOnly = !useGyroOnly;

		// Keeps the button image index at 1 while gyro is on and at 0 while it is off.
		if(_instance && _instance.gyroButtonScript)
		{
			if(useGyroOnly)
			{
				if(_instance.gyroButtonScript.currentImage == 0)
					_instance.gyroButtonScript.toggleImage();
			}
			else
			{
				if(_instance.gyroButtonScript.currentImage == 1)
					_instance.gyroButtonScript.toggleImage();
			}
		}

		if ((Application.isEditor || SystemInfo.supportsGyroscope) && Input.gyro != null) {
			Input.gyro.enabled = true;
			if (useGyroOnly) {
				// Stores the yaw of the converted attitude at the moment gyro mode starts.
				gyroNorthOffset = (Quaternion.Euler (90, 0, 0)*ConvertRotation (Input.gyro.attitude)).eulerAngles.y;
			} else {
				// Seeds drag angles from the camera's current pose so leaving gyro mode does not
				// snap the view; the pitch is read as -180..180, so looking up gives a negative y.
				y = Camera.main.transform.rotation.eulerAngles.x;
				if (y > 180) y -= 360;
				x = Camera.main.transform.rotation.eulerAngles.y;
				z = 0;
			}
		}
	}

	/// <summary>
	/// Negates z and w, the common remapping of the device's right-handed gyro frame into Unity's
	/// left-handed one.
	/// </summary>
	static Quaternion ConvertRotation(Quaternion q)
	{
		return new Quaternion(q.x, q.y, -q.z, -q.w);
	}

	/// <summary>
	/// Mathf.Lerp clamps _lerp to 0..1; with the defaults, 0.5 gives 0.475.
	/// </summary>
	public virtual void SetSpeedMult(float _lerp) {
		touchSpeedMult = Mathf.Lerp(SpeedMultMin, SpeedMultMax, _lerp);
	}

	public virtual void Start() {
		if (!_instance)
			_instance = this;
		var angles = transform.eulerAngles;
		x = angles.y;
		y = angles.x;

		// Make the rigid body not change rotation
		if (GetComponent<Rigidbody>())
			GetComponent<Rigidbody>().freezeRotation = true;
	}

	public virtual void LateUpdate() {
		if (target) {
			// In gyro mode, rotation is not recomputed here, so the transform keeps the last
			// value.
			if (MouseOrbit.useGyroOnly && SystemInfo.supportsGyroscope && Input.gyro != null) {
			} else {
				if (!busyCursor.CheckIfBusy (ECursorBusy.ecb_free)) {
					if (Input.touchCount == 1 || (!OneTouchRotate && Input.touchCount > 0)) {
						z = 0;
						var i = 0;
						var midp = new Vector2 (0, 0);
						for (i = 0; i < Input.touchCount; i++)
							midp += Input.GetTouch (i).position;

						// For example, touches at (100,200) and (300,400) give a midpoint of
						// (200,300).
						midp /= Input.touchCount;
						if (lastTouchCount == Input.touchCount) {
							var diff = midp - lastMidp;
							// Deltas are scaled by screen size, so a full-width drag with xSpeed
							// 250 and multiplier 0.5 changes yaw by 125 degrees.
							float pct = diff.x / Screen.width;
							x -= pct * xSpeed * touchSpeedMult;
							pct = diff.y / Screen.height;
							y += pct * ySpeed * touchSpeedMult;
						}

						lastTouchCount = Input.touchCount;
						lastMidp = midp;
					} else {
						// With no qualifying touches, touch tracking resets so the next touch
						// starts without a delta.
						z = 0;
						lastMidp = new Vector2 (0, 0);
						lastTouchCount = 0;
						if (Application.platform == RuntimePlatform.Android) {
							// Do nothing
						} else {
							if (!busyCursor.CheckIfBusy (ECursorBusy.ecb_free) && Input.GetMouseButton (0)) {
								x -= Input.GetAxis ("Mouse X") * xSpeed * 0.02f * touchSpeedMult;
								y += Input.GetAxis ("Mouse Y") * ySpeed * 0.02f * touchSpeedMult;
							}
						}
					}
					y = ClampAngle (y, yMinLimit, yMaxLimit);
					rotation = Quaternion.Euler (y, x, z);
				}
			}

			transform.rotation = rotation;
			transform.position = rotation * new Vector3(0, 0, -distance) + target.position;
		}
	}

	/// <summary>
	/// Wraps the angle by 360 at most once, then clamps it; for example, 400 becomes 40, which
	/// stays within -20..80.
	/// </summary>
	public static float ClampAngle(float angle, float min, float max) {
		if (angle < -360)
			angle += 360;
		if (angle > 360)
			angle -= 360;
		return Mathf.Clamp (angle, min, max);
	}

	public virtual void OnGUI () { }
	public virtual void Main () { }
}
