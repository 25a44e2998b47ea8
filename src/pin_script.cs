/*
 * Places a pin, built from a legacy GUIText, GUITexture and background, at a point given in world
 * or screen space, and keeps its sizes tied to the device DPI. Each LateUpdate rescales when the
 * DPI-scaled size relative to screen height changes. It then projects PinPosition through the
 * shared main camera, unless isSS is set, and converts the result to 0..1 screen fractions. The
 * text and image are hidden while the point is behind the camera. While anaglyph rendering is
 * active, OnWillRenderObject reprojects the pin with whichever camera is rendering. checkClick
 * hit-tests the parts and swaps between two textures.
 */
using UnityEngine;

[System.Serializable]
public enum ELayout
{
	Horizontal,
	Vertical
}

[System.Serializable]
public class pin_script : MonoBehaviour
{
	public GUITexture image;
	public GUIText text;
	public GUITexture bkg;
	public float dpi96Size = 128;
	public float horizontalTextMargin = 32;
	
	private float deviceDPISize;
	/// <summary>
	/// These starting values are replaced on the first RescaleIfNeeded, because lastScalePix starts
	/// at 0 and any nonzero ratio differs from it.
	/// </summary>
	private Vector2 textScaleSize = new Vector2(0.15f, 0.267f );
	private float lastScalePix;
	public	Vector2 imageSize = new Vector2( 16, 16 );
	public Rect bkgParams;
	
	public	Vector3 PinPosition = new Vector3( 0, 0, 0 );
	public	bool	isSS;
	public	Texture2D	alternateImage;
	/// <summary>
	/// Flips between 0 and 1 on each successful swap, recording which of the two textures image
	/// currently shows.
	/// </summary>
	public int 		currentImage;
	
	/// <summary>
	/// Camera reference for WorldToScreenPoint
	/// </summary>
	[System.NonSerialized]
	public static Camera mainCam;
	
	/// <summary>
	/// Starts false, so nothing is toggled until the first frame in which the point is in front of
	/// the camera.
	/// </summary>
	private bool lastVisibool;
	
	public ELayout _layout = ELayout.Vertical;
	
	
	public void toggleImage ()
	{
		if (image && alternateImage)
		{
			var tempTex = image.texture;
			image.texture = alternateImage;
			// If the displayed texture is not a Texture2D, this cast yields null, and every later
			// toggle then does nothing.
			alternateImage = tempTex as Texture2D;
			currentImage = (currentImage+1)%2;
		}
	}
	
	public void Initialize(Vector3 _pos, string _name)
	{
		PinPosition = _pos;
		if (text)
			text.text = _name;
	}
	
	public void InitializeSS ( Vector3 _pos, string _name)
	{
		Initialize(_pos, _name);
		isSS = true;
	}
	
	/// <summary>
	/// The background offset is stored negated, so the background rect starts _refOffset pixels
	/// left of and below the anchor. Its x, y and height are DPI-scaled later in DoScale.
	/// </summary>
	public void _init ( Vector3 _pos, string _name, bool _sspace, Vector2 _imageSize, ELayout _lay, Vector2 _bkSize, Vector2 _refOffset)
	{
		isSS = _sspace;
		imageSize = _imageSize;
		bkgParams.width = _bkSize.x;
		bkgParams.height = _bkSize.y;
		bkgParams.x = -_refOffset.x;
		bkgParams.y = -_refOffset.y;
		PinPosition = _pos;
		if (text)
			text.text = _name;
	}
	
	/// <summary>
	/// Text scale is a fraction of the screen, so the text keeps a fixed DPI-scaled size. In
	/// Horizontal layout the text is left-anchored and starts horizontalTextMargin to the right of
	/// the anchor.
	/// </summary>
	public void DoScale ()
	{
		// scale text
		if (text)
		{
			float _val = textScaleSize.x;
			Vector3 _scale = text.transform.localScale;
			_scale.x = _val;
			text.transform.localScale = _scale;
			_val = textScaleSize.y;
			_scale = text.transform.localScale;
			_scale.y = _val;
			text.transform.localScale = _scale;
			
			if ( _layout == ELayout.Horizontal )
			{
				text.anchor = TextAnchor.MiddleLeft;
				_val = DPITester.DPIScale ( horizontalTextMargin ) / Screen.width;
				Vector3 _position = text.transform.localPosition;
				_position.x = _val;
				text.transform.localPosition = _position;
			}
		}
		// scale texture
		if (image)
		{
			Rect _inset;
			if ( _layout == ELayout.Horizontal )
			{
				// In Horizontal layout the image sits wholly left of the anchor and is vertically
				// centered. For example, imageSize 16x16 with DPIScale returning 16 for 16 gives
				// inset x -16, y -8, width 16, height 16.
				var _val = -DPITester.DPIScale ( imageSize.x );
				_inset = image.pixelInset;
				_inset.x = _val;
				image.pixelInset = _inset;
				_val = -DPITester.DPIScale ( imageSize.y * 0.5f );
				_inset = image.pixelInset;
				_inset.y = _val;
				image.pixelInset = _inset;
			}else
			{
				// Vertical layout only centers the image horizontally; the y inset keeps its
				// existing value.
				var _val = DPITester.DPIScale ( -imageSize.x *0.5f );
				_inset = image.pixelInset;
				_inset.x = _val;
				image.pixelInset = _inset;
			}
			var _valw = DPITester.DPIScale ( imageSize.x );
			_inset = image.pixelInset;
			_inset.width = _valw;
			image.pixelInset = _inset;
			var _valh = DPITester.DPIScale ( imageSize.y );
			_inset = image.pixelInset;
			_inset.height = _valh;
			image.pixelInset = _inset;
		}
		// scale background
		if (bkg)
		{
			// Width is used as given, while height and both offsets go through DPIScale.
			var _val = bkgParams.width;
			Rect _inset = bkg.pixelInset;
			_inset.width = _val;
			bkg.pixelInset = _inset;
			_val = DPITester.DPIScale ( bkgParams.height );
			_inset = bkg.pixelInset;
			_inset.height = _val;
			bkg.pixelInset = _inset;
			
			_val = DPITester.DPIScale ( bkgParams.x );
			_inset = bkg.pixelInset;
			_inset.x = _val;
			bkg.pixelInset = _inset;
			_val = DPITester.DPIScale ( bkgParams.y );
			_inset = bkg.pixelInset;
			_inset.y = _val;
			bkg.pixelInset = _inset;
		}
	}
	
	/// <summary>
	/// Returns true and re-applies DoScale only when deviceDPISize / Screen.height changes. For
	/// example, 256 / 1280 gives 0.2. A change in screen width alone does not trigger a rescale.
	/// </summary>
	public bool RescaleIfNeeded ()
	{
		deviceDPISize = DPITester.DPIScale ( dpi96Size );
		var _val = deviceDPISize / Screen.height;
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
		// mainCam is static, so the first pin to start fixes the camera used by every pin.
		if (mainCam == null)
			mainCam = Camera.main;
		
		RescaleIfNeeded();
	}

	public void LateUpdate ()
	{
		if (!gameObject.activeSelf)
			return;

		RescaleIfNeeded();
		var _p = new Vector3(0,0,0);
		// Screen-space pins take PinPosition as pixels, and its z still decides visibility, so z
		// must be positive for the pin to show.
		if (isSS)
			_p = PinPosition;
		else
		if (mainCam)
			_p = mainCam.WorldToScreenPoint ( PinPosition );
		else
			_p = PinPosition;
		
		// Dividing by the screen size turns pixels into the 0..1 fractions that legacy GUI
		// positions use; z is left unchanged.
		_p.x = _p.x / Screen.width;
		_p.y = _p.y / Screen.height;
		transform.localPosition = _p;
		// WorldToScreenPoint returns a negative z for points behind the camera. Only the text and
		// image are toggled, not bkg.
		var _visibool = _p.z > 0;
		if (_visibool != lastVisibool)
		{
			
			if (text)
				text.gameObject.SetActive(_visibool);
			if (image)
				image.gameObject.SetActive(_visibool);
			lastVisibool = _visibool;
		}
	}
	
	/// <summary>
	/// _pos is a screen position. The parts are tested in the order text, image, bkg, and the test
	/// stops at the first hit. Any hit also swaps the texture.
	/// </summary>
	public bool checkClick ( Vector3 _pos)
	{
		var _hit = false;
		if (text)
			_hit = _hit || text.HitTest ( _pos );
		if (image)
			_hit = _hit || image.HitTest ( _pos );
		if (bkg)
			_hit = _hit || bkg.HitTest ( _pos );
		
		if (_hit)
			toggleImage ();
		return _hit;
	}
	
	public void SetColor(Color _col)
	{
		if (image)
			image.color = _col;
	}
	
	/// <summary>
	/// Runs once for each camera that renders the object. While anaglyph is active, the pin is
	/// placed by the rendering camera's projection instead of mainCam's.
	/// </summary>
	public void OnWillRenderObject ()
	{
		if (!isSS)
		if (AnaglyphizerJ._instance)
		if (AnaglyphizerJ._instance.anaglyph_active)
		{
			var _p = Camera.current.WorldToScreenPoint ( PinPosition );
			
			_p.x = _p.x / Screen.width;
			_p.y = _p.y / Screen.height;
			transform.localPosition = _p;
		}
	}
}
