/// <summary>
/// Static helpers that turn screen DPI into UI scale factors and pixel-per-length multipliers,
/// using an override when one is set. A DPI of 0 means unknown, and each helper then falls back to
/// an unscaled value.
/// </summary>
[System.Serializable]
public class DPITester{

	[System.NonSerialized]
	public static float dpiScaleShrink = 0.85f;
	[System.NonSerialized]
	public static float overrideDPI = 0;
	[System.NonSerialized]
	public static float scaleSteps = 2;
	[System.NonSerialized]
	public static float minDPI = 180;
	[System.NonSerialized]
	public static float maxDPI = 400;
	[System.NonSerialized]
	public static float defaultDPI = 160;
	
	public static float GetDPI () {
		// An overrideDPI of 0 means no override. An unknown Screen.dpi of 0 passes through
		// unclamped, and any other value is held to minDPI..maxDPI, so 120 becomes 180.
		float d = overrideDPI!=0?overrideDPI:UnityEngine.Screen.dpi;
		if (d == 0) return d;
		return UnityEngine.Mathf.Min(maxDPI,UnityEngine.Mathf.Max(d,minDPI));
	}

	public static float GetDPIScale () {
		// With the defaults, 320 DPI gives 320 × 0.85 / 160 = 1.7, which GetDPIScale_sqrt turns
		// into about 1.30 for text.
		return GetDPI()*dpiScaleShrink/defaultDPI;
	}

	public static float GetDPIScale_sqrt () {
		return UnityEngine.Mathf.Sqrt(GetDPIScale());
	}

	public static float GetMultiplierMM () {
		// Pixels per millimetre, or 1 when DPI is unknown; GetMultiplierCM falls back to 10,
		// keeping the two a factor of ten apart.
		return GetDPI()<=0?1:GetDPI()/25.4f;
	}

	public static float GetMultiplierCM () {
		return GetDPI()<=0?10:GetDPI()/2.54f;
	}

	public static float DPIScale (float val) {
		if (GetDPI()<=0) return val;
		return val*GetDPIScale();
	}

	public static float DPIScale_text (float val) {
		if (GetDPI()<=0) return val;
		return val*GetDPIScale_sqrt();
	}

	public static float MultiplyDPI_PX_TO_MM (float val) {
		if (GetDPI()<=0) return val;
		return val*GetDPI()/25.4f;
	}
}
