/*
 * Keeps a GUIText and GUITexture on the same object sized by device DPI. RescaleIfNeeded runs at
 * Start and in every Update, and calls DoScale only when the DPI-scaled size relative to screen
 * height changes. checkClick reports whether a screen position hits either component.
 */
using UnityEngine;

[System.Serializable]
public class textScaler : MonoBehaviour
{
	public float dpi96Size = 128;
	
	private float deviceDPISize;
	private Vector2 textScaleSize = new Vector2(0.15f, 0.267f );
	private float lastScalePix;
	
	public	Vector2 imageSize = new Vector2( 16, 16 );
	
	public void DoScale ()
	{
		// scale text
		if (GetComponent<GUIText>())
		{
			var _val = textScaleSize.x;
			Vector3 _scale = GetComponent<GUIText>().transform.localScale;
			_scale.x = _val;
			GetComponent<GUIText>().transform.localScale = _scale;
			_val = textScaleSize.y;
			_scale = GetComponent<GUIText>().transform.localScale;
			_scale.y = _val;
			GetComponent<GUIText>().transform.localScale = _scale;
		}
		// scale texture
		if (GetComponent<GUITexture>())
		{
			// Centers the image horizontally on the anchor; the y inset keeps whatever value it
			// already has.
			var _val = DPITester.DPIScale ( -imageSize.x *0.5f );
			Rect _inset = GetComponent<GUITexture>().pixelInset;
			_inset.x = _val;
			GetComponent<GUITexture>().pixelInset = _inset;
			_val = DPITester.DPIScale ( imageSize.x );
			_inset = GetComponent<GUITexture>().pixelInset;
			_inset.width = _val;
			GetComponent<GUITexture>().pixelInset = _inset;
			_val = DPITester.DPIScale ( imageSize.y );
			_inset = GetComponent<GUITexture>().pixelInset;
			_inset.height = _val;
			GetComponent<GUITexture>().pixelInset = _inset;
		}
	}
	
	public bool RescaleIfNeeded ()
	{
		deviceDPISize = DPITester.DPIScale ( dpi96Size );
		var _val = deviceDPISize / Screen.height;
		// lastScalePix starts at 0, so the first call scales unless the ratio is 0. A change in
		// screen width alone does not rescale.
		if ( _val != lastScalePix )
		{
			textScaleSize.y = _val;
			textScaleSize.x = deviceDPISize / Screen.width;
			lastScalePix = _val;
			DoScale ();
			return true;
		}
		return false;
	}
	
	public void Start ()
	{
		RescaleIfNeeded();
	}
	
	public void Update ()
	{
		RescaleIfNeeded();
	}
	
	public bool checkClick ( Vector3 _pos)
	{
		var _hit = false;
		// The test stops at the first hit, so the texture is not tested once the text has been
		// hit.
		if (GetComponent<GUIText>())
			_hit = _hit || GetComponent<GUIText>().HitTest ( _pos );
		if (GetComponent<GUITexture>())
			_hit = _hit || GetComponent<GUITexture>().HitTest ( _pos );
		return _hit;
	}
}
