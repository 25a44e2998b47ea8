/*
 * Turns the camera toward a target each frame and drives its field of view from a pinch or the
 * mouse wheel. LateUpdate turns input into a zoom step z and keeps the clamped goal in destZ. On
 * the smooth path it eases the rotation and the field of view toward their goals. In gyro mode the
 * rotation follows the device attitude instead. The zoom level goes to the target's MouseOrbit as
 * a 0-to-1 speed factor.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
[AddComponentMenu("Camera-Control/Smooth Look At")]
public class SmoothLookAt : MonoBehaviour
{
    public Transform target;
    public float damping = 6.0f;
    public float gyroDamping = 20.0f;
    public bool smooth = true;
    public float zoomSpeed = 500.0f;
    public float zoomMin = 25.0f;
    public float zoomMax = 90.0f;
    private float z = 0.0f;
    private float zvel = 0.0f;
    public int destZ = 60;
    private float lastTouchesDist = 0.0f;
    private Vector2 touchMidpoint = default(Vector2);
    private float lastYRot = 0.0f;
    private static Quaternion ConvertRotation(Quaternion q)
    {
        return new Quaternion(q.x, q.y, -q.z, -q.w);
    }

    public virtual void LateUpdate()
    {
        if (target)
        {
            if (Input.touchCount >= 2)
            {
                int i = 0;
                touchMidpoint = new Vector2(0.0f, 0.0f);
                for (i = 0; i < Input.touchCount; i++)
                {
                    touchMidpoint += Input.GetTouch(i).position;
                }

                touchMidpoint /= Input.touchCount;
                // maxDist is the largest distance of any touch from the touches' midpoint, so z is
                // the per-frame change in spread: fingers moving 10 px further apart give z = 10.
                float maxDist = 0.0f;
                for (i = 0; i < Input.touchCount; i++)
                {
                    float dist = (touchMidpoint - Input.GetTouch(i).position).magnitude;
                    if (dist > maxDist)
                        maxDist = dist;
                }

                // A zero lastTouchesDist marks the first frame of a pinch, which gives no zoom
                // step rather than a jump from zero.
                if (lastTouchesDist == 0)
                    z = 0;
                else
                    z = maxDist - lastTouchesDist;
                lastTouchesDist = maxDist;
            }
            else
            {
                lastTouchesDist = 0;
                z = Input.GetAxis("Mouse Z") * zoomSpeed;
            }

            if (z != 0)
            {
                // Spreading lowers the field of view: at 60 with z = 10, destZ becomes 50, clamped
                // to zoomMin..zoomMax and truncated to int.
                destZ = ((int)Mathf.Clamp(GetComponent<Camera>().fieldOfView - z, zoomMin, zoomMax));
            }

            if (smooth)
            {
                if (MouseOrbit.useGyroOnly)
                {
                    transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(90, lastYRot - MouseOrbit.gyroNorthOffset, 0) * ConvertRotation(Input.gyro.attitude), Time.deltaTime * gyroDamping);
                }
                else
                {
                    Quaternion rotation = Quaternion.LookRotation(target.position - transform.position);
                    transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * damping);
                    lastYRot = transform.rotation.eulerAngles.y;
                }

                // destZ only reaches the camera here, on the smooth path; the smooth time is
                // damping * 0.01, which is 0.06 s at the default.
                GetComponent<Camera>().fieldOfView = Mathf.SmoothDamp(GetComponent<Camera>().fieldOfView, destZ, ref zvel, damping * 0.01f);
            }
            else if (MouseOrbit.useGyroOnly)
            {
                transform.rotation = Quaternion.Euler(90, 0, 0) * ConvertRotation(Input.gyro.attitude);
            }
            else
                transform.LookAt(target);

            // mult is 0 at zoomMin and 1 at zoomMax, e.g. 35 / 65 ≈ 0.54 at a field of view of 60;
            // the target must carry a MouseOrbit component.
            float mult = (GetComponent<Camera>().fieldOfView - zoomMin) / (zoomMax - zoomMin);
            target.gameObject.GetComponent<MouseOrbit>().SetSpeedMult(mult);
        }
    }

    public virtual void Start()
    {
        if (GetComponent<Rigidbody>())
            GetComponent<Rigidbody>().freezeRotation = true;
    }

    public virtual void OnGUI()
    {

    }

    public SmoothLookAt() : base()
    {
        damping = 6.0f;
        gyroDamping = 20.0f;
        smooth = true;
        zoomSpeed = 500.0f;
        zoomMin = 25.0f;
        zoomMax = 90.0f;
        z = 0.0f;
        zvel = 0.0f;
        destZ = 60;
        lastTouchesDist = 0.0f;
    }
}
