/*
 * Feeds a screen-anchored shader quad its progress, position, scale, rotation and color.
 * SetProgress pushes the progress value and marks the quad visible only when that value is above
 * zero. Update pushes the color every frame, using transparent white while hidden, along with the
 * rotation. LateUpdate runs only while visible. It computes position and size as screen fractions
 * from DPI-scaled pixel sizes, anchored at a corner, near the middle, or under the first touch.
 */
using UnityEngine;

[System.Serializable]
public enum EScreenAlign
{
	esaTopLeft,
	esaTopRight,
	esaBottomLeft,
	esaBottomRight,
	esaMiddle
}

[System.Serializable]
public class screenspace : MonoBehaviour
{
	public EScreenAlign Align = EScreenAlign.esaTopLeft;
	public float Width = 64;
	public float Height = 64;
	public float H_offset = 5;
	public float V_offset = 5;
	public bool followFinger = false;
	public float atDepth = 0.1f;
	
	public float rotationAngle = 0;
	public float ColLerp = 0;
	
	public Color Col1;
	public Color Col2;
	
	public bool _vis;

	public void SetProgress (float _val)
	{
		GetComponent<Renderer>().material.SetFloat ("_Progress", _val );
		_vis = _val > 0;
	}
	
	
	public void Start ()
	{
		// Starting at zero hides the quad until a positive progress value arrives.
		SetProgress ( 0 );
	}
	
	
	public void LateUpdate ()
	{
		if (!_vis)
			return;
		var _rect = new Vector4 ( 0,0, atDepth, 0);
		var _scale = new Vector4 ( DPITester.DPIScale ( Width ) / Screen.width, DPITester.DPIScale ( Height ) / Screen.height,1,1);
		// Half the size plus the margin, as screen fractions, used to inset the corner anchors.
		// For example, Width 64 and H_offset 5 on a 1000-wide screen, with DPIScale returning its
		// input, give 37 / 1000 = 0.037, so a left anchor sits at -0.963.
		var _hrect = new Vector2 ( DPITester.DPIScale ( (Width * 0.5f + H_offset) ) / Screen.width , DPITester.DPIScale ( (Height * 0.5f+V_offset) ) / Screen.height );
		if ( followFinger )
		{
			var _off = new Vector2 ( Screen.width * 0.5f, Screen.height * 0.5f );
			if (Input.touchCount>0)
				_off = Input.GetTouch(0).position;
			// Maps the touch in pixels to -1..1. Dividing by half the screen gives 0..2, and
			// subtracting 1 gives -1..1. With no touch, the screen center maps to (0, 0).
			_off.x = _off.x / (Screen.width*0.5f);
			_off.y = _off.y / (Screen.height*0.5f);
			_off-=new Vector2 ( 1, 1 );
			_rect = new Vector4 ( _off.x,_off.y, atDepth, 0);
		}
		else
		switch ( Align )
		{
			case EScreenAlign.esaTopLeft:
				_rect = new Vector4 ( -1+_hrect.x, 1-_hrect.y , atDepth, 0 );
				break;
			case EScreenAlign.esaTopRight:
				_rect = new Vector4 ( 1-_hrect.x, 1-_hrect.y , atDepth, 0 );
				break;
			case EScreenAlign.esaBottomLeft:
				_rect = new Vector4 ( -1+_hrect.x, -1+_hrect.y , atDepth, 0 );
				break;
			case EScreenAlign.esaBottomRight:
				_rect = new Vector4 ( 1-_hrect.x, -1+_hrect.y , atDepth, 0 );
				break;
			case EScreenAlign.esaMiddle:
				// The middle anchor uses only the offsets, so zero offsets put the quad at (0, 0).
				_rect = new Vector4 ( DPITester.DPIScale ( H_offset ) / Screen.width , DPITester.DPIScale ( V_offset ) / Screen.height , atDepth, 0 );
				break;
		}
		GetComponent<Renderer>().material.SetVector ( "_Position", _rect );
		GetComponent<Renderer>().material.SetVector ( "_Scale", _scale );
	}
	
	public void Update ()
	{
		var _lerpCol = Color.Lerp ( Col1, Col2, ColLerp);
		if (!_vis)
			_lerpCol = new Color ( 1,1,1,0 );
		GetComponent<Renderer>().material.SetColor ( "_EmisColor", _lerpCol );
		// Passes the sine and cosine of the negated angle in radians. For example, rotationAngle
		// 90 gives (-1, 0).
		GetComponent<Renderer>().material.SetVector ( "_Rotator", new Vector4 ( Mathf.Sin ( -rotationAngle/ 180f * Mathf.PI), Mathf.Cos ( -rotationAngle / 180f * Mathf.PI) , 0 ,0 ) );
	}
}
