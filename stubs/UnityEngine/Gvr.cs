// Stand-ins for the Cardboard VR SDK (GvrViewer, GvrHead) and the VR sample assets' VRInteractiveItem:
// plain state the scripts switch and read; nothing is rendered.
using UnityEngine;

public class GvrViewer : MonoBehaviour
{
	public static GvrViewer Instance;
	public bool VRModeEnabled;
	public bool DistortionCorrectionEnabled = true;
	public static bool HasInstance() { return Instance; }
	void Awake() { if (!Instance) Instance = this; }
}

public class GvrHead : MonoBehaviour
{
	public bool trackRotation = true;
}

namespace VRStandardAssets.Utils
{
	/// <summary>Over while the main camera's forward ray passes within radius of the item; clicked on a tap while over.</summary>
	public class VRInteractiveItem : MonoBehaviour
	{
		public float radius = 0.5f;
		public bool m_IsOver;
		public bool wasClicked;

		void Update()
		{
			Camera cam = Camera.main;
			if (!cam) { m_IsOver = false; return; }
			Vector3 to = transform.position - cam.transform.position;
			float along = Vector3.Dot(to, cam.transform.forward);
			m_IsOver = along > 0 && (to - cam.transform.forward * along).magnitude <= radius;
			if (m_IsOver && Input.GetMouseButtonUp(0)) wasClicked = true;
		}
	}
}
