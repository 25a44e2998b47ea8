/*
 * Renders the scene in stereo by spawning two child eye cameras that draw into their own render
 * textures, then compositing those textures on this camera either as an anaglyph or side by side.
 * Start builds the eyes and binds their textures to both materials. It also leaves the main camera
 * drawing only the layer whose bit is 32. LateUpdate applies a change of anaglyph_active once per
 * change, and UpdateView re-derives each eye's off-center projection from the shared S3DV
 * distances every frame. While stereo is on, OnRenderImage draws every pass of the chosen material
 * as a full-screen quad; otherwise it passes the image through.
 */
using System;
using System.Linq;
using UnityEngine;

[System.Serializable]
[AddComponentMenu("Anaglyphizer/Anaglyph-izer Js Version")]
[RequireComponent(typeof(Camera))]
public class AnaglyphizerJ : MonoBehaviour {
    
    /// <summary>
    /// Typed as object and cast back to RenderTexture at each use; created in Start and released in
    /// OnDestroy.
    /// </summary>
    private object leftEyeRT;
    
    private object rightEyeRT;
    
    private GameObject leftEye;
    
    private GameObject rightEye;
    
    public Material anaglyphMat;
    
    public Material sidebysideMat;
    
    public GameObject Stereo3DPrefab;
    
    /// <summary>
    /// Z coordinate given to every vertex that DrawQuad emits under the orthographic matrix.
    /// </summary>
    internal float zvalue;
    
    public bool anaglyph_active;
    
    /// <summary>
    /// With anaglyph_active left at its default of false, the first LateUpdate sees a mismatch and
    /// applies the mono setup once.
    /// </summary>
    private bool last_anaglyph_active = true;
    
    private bool enableKeys;
    
    private KeyCode downEyeDistance = KeyCode.O;
    
    private KeyCode upEyeDistance = KeyCode.P;
    
    private KeyCode downFocalDistance = KeyCode.K;
    
    private KeyCode upFocalDistance = KeyCode.L;
    
    public GameObject[] sceneItems;
    
    /// <summary>
    /// Set by the first Start to run; later instances leave it pointing at the first one.
    /// </summary>
    [System.NonSerialized]
    public static AnaglyphizerJ _instance;
    
    public screenspace stereo_cursor;
    
    public AnaglyphQuality webPlayerQuality = AnaglyphQuality.aq_64passes;
    
    public AnaglyphQuality androidPlayerQuality = AnaglyphQuality.aq_16passes;
    
    public bool emulateStereo;

    /// <summary>
    /// OnRenderImage uses sidebysideMat for any value other than smAnaglyph.
    /// </summary>
    public EStereoMode stereoMode = EStereoMode.smAnaglyph;

    /// <summary>
    /// Copied into the static S3DV values only in Start, so later edits here have no effect; the
    /// keys in LateUpdate change S3DV directly.
    /// </summary>
    public float eyeDistance = 0.03f;
    
    public float focalDistance = 2;

    // Use this for initialization
    public virtual void  Start () {
        // Unity's bool conversion also treats a destroyed instance as absent, so a new instance
        // can claim the slot.
        if(!_instance)
            _instance = this;
        S3DV.eyeDistance = eyeDistance;
        S3DV.focalDistance = focalDistance;
		// A missing material disables the component, so LateUpdate and OnRenderImage never run and
		// the eye cameras are never created; the null checks in OnDestroy cover this path.
		if (!anaglyphMat) {
			Debug.LogError("No Material Found Please Drag The material in the appropriate Field");
			this.enabled = false;
		} else {
			if (!sidebysideMat) {
				Debug.LogError("No Material Found Please Drag The material in the appropriate Field");
				this.enabled = false;
			} else {
                // Textures use the long side as width and the short side as height whatever the
                // orientation, so a 1080×1920 portrait screen still gives 1920×1080 targets.
                float screenSize = Mathf.Max(Screen.width, Screen.height);
                float shortSide = Mathf.Min(Screen.width, Screen.height);
				//create two new camera
				leftEye = new GameObject("leftEye", typeof(Camera));
				rightEye = new GameObject("rightEye", typeof(Camera));
				// CopyFrom clones the main camera's settings first, so the later assignments
				// override only what they set.
				leftEye.GetComponent<Camera>().CopyFrom(this.GetComponent<Camera>());
				rightEye.GetComponent<Camera>().CopyFrom(this.GetComponent<Camera>());
				leftEye.AddComponent(typeof(GUILayer));
				rightEye.AddComponent(typeof(GUILayer));

				// 24 requests a depth buffer, so each eye renders with depth testing into its own
				// texture.
				leftEyeRT = new RenderTexture ((int)screenSize, (int)shortSide, 24);
				rightEyeRT = new RenderTexture ((int)screenSize, (int)shortSide, 24);
				leftEye.GetComponent<Camera>().targetTexture = (leftEyeRT as RenderTexture);
				rightEye.GetComponent<Camera>().targetTexture = (rightEyeRT as RenderTexture);
				
				//assign renderTexture to shader.
				(anaglyphMat as Material).SetTexture ("_LeftTex", (rightEyeRT as Texture));
				(anaglyphMat as Material).SetTexture ("_RightTex", (leftEyeRT as Texture));
				(sidebysideMat as Material).SetTexture ("_LeftTex", (leftEyeRT as Texture));
				(sidebysideMat as Material).SetTexture ("_RightTex", (rightEyeRT as Texture));
				
				//depth ordering.
				leftEye.GetComponent<Camera>().depth = this.GetComponent<Camera>().depth - 2;
				// Depths of depth-2 and depth-1 make both eyes render before the main camera, so
				// their textures are filled when its OnRenderImage composites them.
				rightEye.GetComponent<Camera>().depth = this.GetComponent<Camera>().depth - 1;
				
				//set stereo camera position.
				leftEye.transform.position = this.transform.position + Vector3.Scale( this.transform.TransformDirection(Vector3.right), new Vector3(S3DV.eyeDistance*0.5f, S3DV.eyeDistance*0.5f, S3DV.eyeDistance*0.5f) );
				// Scaling the right axis by three equal halves moves each eye half of eyeDistance
				// sideways: with 0.03, the eye named left sits 0.015 along the camera's right axis
				// and the other 0.015 opposite. These positions and the LookAt turns are set only
				// here, so later S3DV changes reach the eyes only through their projection
				// matrices.
				rightEye.transform.position = this.transform.position +  Vector3.Scale( this.transform.TransformDirection(Vector3.right), new Vector3(-S3DV.eyeDistance*0.5f, -S3DV.eyeDistance*0.5f, -S3DV.eyeDistance*0.5f) );
				
				//set stereo camera viewpoint.
				leftEye.GetComponent<Camera>().projectionMatrix = projectionMatrix(true);
				// Each projection is shifted sideways by eyeDistance times near/focalDistance, as
				// computed in projectionMatrix.
				rightEye.GetComponent<Camera>().projectionMatrix = projectionMatrix(false);
				
				//set stereo camera look at point. ELIMINITE deviation
				leftEye.transform.LookAt(this.transform.position + Vector3.Scale( this.transform.TransformDirection(Vector3.forward), new Vector3(S3DV.focalDistance, S3DV.focalDistance, S3DV.focalDistance) ) + Vector3.Scale( this.transform.TransformDirection(Vector3.right), new Vector3(-S3DV.eyeDistance*0.5f, -S3DV.eyeDistance*0.5f, -S3DV.eyeDistance*0.5f) ));
				// Each eye turns toward the point focalDistance ahead, offset half an eye distance
				// toward the side opposite its own position.
				rightEye.transform.LookAt(this.transform.position + Vector3.Scale( this.transform.TransformDirection(Vector3.forward), new Vector3(S3DV.focalDistance, S3DV.focalDistance, S3DV.focalDistance) ) + Vector3.Scale( this.transform.TransformDirection(Vector3.right), new Vector3(S3DV.eyeDistance*0.5f, S3DV.eyeDistance*0.5f, S3DV.eyeDistance*0.5f) ));

				//set parent
				leftEye.transform.parent = this.transform;
				// Setting the parent after placement keeps the world positions just set, and from
				// then on the eyes follow this camera.
				rightEye.transform.parent = this.transform;
				
				//setting the eye camera layers
				int eyeCullingMask = -33;
				// -33 has every bit set except 32, so the eyes draw every layer the main camera
				// skips and skip the only layer it draws.
				leftEye.GetComponent<Camera>().cullingMask = eyeCullingMask;
				rightEye.GetComponent<Camera>().cullingMask = eyeCullingMask;
				this.GetComponent<Camera>().cullingMask = 32;
				
				//backgroundColor sethesetting
            	this.GetComponent<Camera>().backgroundColor = new Color(0, 0, 0, 0);
                // With Nothing, the main camera does not clear before drawing its single layer;
                // the mono branch in LateUpdate switches it back to clearing depth only.
                this.GetComponent<Camera>().clearFlags = CameraClearFlags.Nothing;
				
				// UpdateView re-sets the depths, projections and parents assigned above, and it
				// runs again in every LateUpdate.
				UpdateView();
			}
		}
	}

    public virtual void Stop()
    {

    }

    public virtual void OnDestroy()
    {
        // Release frees the GPU storage of each eye texture.
        if (leftEyeRT != null) (leftEyeRT as RenderTexture).Release();
        if (rightEyeRT != null) (rightEyeRT as RenderTexture).Release();
    }

    /// <summary>
    /// Needs the eye objects created in Start. Because it runs every LateUpdate, changes to the
    /// main camera's depth, field of view, aspect or clip planes, and to S3DV, reach both eyes on
    /// the next frame.
    /// </summary>
    public virtual void UpdateView () {
		//depth ordering.
		leftEye.GetComponent<Camera>().depth = this.GetComponent<Camera>().depth - 2;
		rightEye.GetComponent<Camera>().depth = this.GetComponent<Camera>().depth - 1;
		
		//set stereo camera viewpoint.
		leftEye.GetComponent<Camera>().projectionMatrix = projectionMatrix(true);
		rightEye.GetComponent<Camera>().projectionMatrix = projectionMatrix(false);
		
		leftEye.transform.parent = this.transform;
		rightEye.transform.parent = this.transform;
	}

	public virtual void LateUpdate () {
        // The mode switch runs once per change, not every frame. Stereo shows only layer bit 32
        // and forces landscape with gyro input. Mono restores all layers, depth-only clears and
        // auto rotation. Afterwards the sceneItems follow the new mode.
        if(anaglyph_active != last_anaglyph_active)
        {
            last_anaglyph_active = anaglyph_active;
            if (anaglyph_active){
                this.GetComponent<Camera>().cullingMask = 32;
                this.GetComponent<Camera>().clearFlags = CameraClearFlags.Nothing;
                Screen.orientation = ScreenOrientation.LandscapeLeft;
                MouseOrbit.EnableGyro();
                if (stereo_cursor)
                    stereo_cursor.SetProgress(0.5f);
            } else{
                this.GetComponent<Camera>().cullingMask = -1;
                this.GetComponent<Camera>().clearFlags = CameraClearFlags.Depth;
                Screen.orientation = ScreenOrientation.AutoRotation;
                MouseOrbit.DisableGyro();
                if (stereo_cursor)
                    stereo_cursor.SetProgress(0.0f);
            }
            setSceneActive(anaglyph_active);
        }
        UpdateView();
        // Each press moves eye distance by 0.01 or focal distance by 0.5, with no bounds. If up
        // and down arrive in the same frame, only up applies. Four down presses from the default
        // focal distance of 2 reach 0, which makes projectionMatrix divide by zero.
        if (enableKeys)
        {
            float deltaEyeDist = 0.01f;
            if (Input.GetKeyDown(upEyeDistance))
            {
                S3DV.eyeDistance += deltaEyeDist;
            }
            else if (Input.GetKeyDown(downEyeDistance))
            {
                S3DV.eyeDistance -= deltaEyeDist;
            }
            float deltaFocalDist = 0.5f;
            if (Input.GetKeyDown(upFocalDistance))
            {
                S3DV.focalDistance += deltaFocalDist;
            }
            else if (Input.GetKeyDown(downFocalDistance))
            {
                S3DV.focalDistance -= deltaFocalDist;
            }
        }
    }

    /// <summary>
    /// In mono the camera's own image is copied to destination unchanged.
    /// </summary>
    public virtual void OnRenderImage(RenderTexture source, RenderTexture destination) {
        // Stereo output ignores source entirely and is built only from the eye textures bound in
        // Start.
        if (anaglyph_active)
        {
            // With destination active and an ortho matrix loaded, the 0..1 quad from DrawQuad
            // covers the target exactly; PushMatrix and PopMatrix restore the previous matrices.
            RenderTexture.active = destination;
            GL.PushMatrix();
            GL.LoadOrtho();
            int i = 0;
            if (stereoMode == EStereoMode.smAnaglyph)
            {
                // Every pass is drawn over the full screen, so a multi-pass shader composites in
                // pass order.
                for (i = 0; i < anaglyphMat.passCount; i++)
                {
                    anaglyphMat.SetPass(i);
                    DrawQuad();
                }
            }
            else
            {
                for (i = 0; i < sidebysideMat.passCount; i++)
                {
                    sidebysideMat.SetPass(i);
                    DrawQuad();
                }
            }

            GL.PopMatrix();
        }
        else Graphics.Blit(source, destination);
    }

    /// <summary>
    /// Corners and texture coordinates match one to one, so texel (u,v) lands at screen fraction
    /// (u,v) with no flip.
    /// </summary>
    private void  DrawQuad (){
		GL.Begin(GL.QUADS);
		GL.TexCoord2(0, 0); GL.Vertex3(0, 0,zvalue);
		GL.TexCoord2(1, 0);   GL.Vertex3(1, 0,zvalue);
		GL.TexCoord2(1, 1);   GL.Vertex3(1, 1,zvalue);
		GL.TexCoord2(0, 1);   GL.Vertex3(0, 1,zvalue);
		GL.End ();
	}

    /// <summary>
    /// Builds the OpenGL-style off-center frustum matrix; left equal to right, bottom equal to top,
    /// or far equal to near divides by zero.
    /// </summary>
    public virtual Matrix4x4 PerspectiveOffCenter (float left, float right,
		float bottom, float top, float near, float far){

		float x = 2.0F * near / (right - left);
		float y = 2.0F * near / (top - bottom);
		// c skews the frustum sideways; for left -0.2 and right 0.3, c = 0.1/0.5 = 0.2.
		float c = (right + left) / (right - left);
		float d = (top + bottom) / (top - bottom);
		float a = -(far + near) / (far - near);
		float b = -(2.0f * far * near) / (far - near);
		float e = -1.0f;
		
		return new Matrix4x4
		{
			[0,0] = x, [0,1] = 0, [0,2] = c, [0,3] = 0,
			[1,0] = 0, [1,1] = y, [1,2] = d, [1,3] = 0,
			[2,0] = 0, [2,1] = 0, [2,2] = a, [2,3] = b,
			[3,0] = 0, [3,1] = 0, [3,2] = e, [3,3] = 0,
		}; 
	}

    //[v9.2] Calculate projection matrix of stereo camera.
    //[v9.2] ステレオカメラの射影変換行列を求める。
    public virtual Matrix4x4 projectionMatrix (bool isLeftEye){

		float left;
		float right;
		float frustumHalfHeight;
		float frustumHalfWidth;
		float fov;
		// The vertical field of view is in degrees: 60 becomes about 1.047 radians, and with near
		// at 0.3 the half height is 0.3 × tan(30°) ≈ 0.173.
		fov = this.GetComponent<Camera>().fieldOfView / 180.0F * Mathf.PI;

		float aspect = this.GetComponent<Camera>().aspect;
		frustumHalfHeight = this.GetComponent<Camera>().nearClipPlane * Mathf.Tan(fov * 0.5F); 
		// Holds near/focalDistance, the sideways window shift per unit of eye distance; with near
		// 0.3, focal 2 and eye distance 0.03, each eye's window moves 0.0045.
		frustumHalfWidth = this.GetComponent<Camera>().nearClipPlane / S3DV.focalDistance; 
		
		// The eye named left shifts its window toward +x and the other toward -x by the same
		// amount; both keep the same vertical extent.
		if (isLeftEye) {
			left = -aspect * frustumHalfHeight + S3DV.eyeDistance * frustumHalfWidth; 
			right = aspect * frustumHalfHeight + S3DV.eyeDistance * frustumHalfWidth; 
		} else {
			left = -aspect * frustumHalfHeight - S3DV.eyeDistance * frustumHalfWidth; 
			right = aspect * frustumHalfHeight - S3DV.eyeDistance * frustumHalfWidth; 
		}
		
		return PerspectiveOffCenter(left, right, 
		                            -frustumHalfHeight, frustumHalfHeight, 
		                            this.GetComponent<Camera>().nearClipPlane, this.GetComponent<Camera>().farClipPlane); 
	}

    public virtual void setSceneActive(bool _act)
    {
        // A null array leaves nothing to toggle; entries are used without a null check.
        if (sceneItems != null)
        {
            for (int ii = 0; ii < sceneItems.Length; ++ii)
                sceneItems[ii].SetActive(_act);
        }
    }
    public virtual void ToggleStereo()
    {
        EnableStereo(!anaglyph_active);
    }
    public virtual void EnableStereo(bool _enable)
    {
        // Only sets the flag and the SmoothLookAt target, and LateUpdate applies the camera,
        // orientation and scene changes on the next frame. This object must also carry
        // SmoothLookAt, or GetComponent yields null and the field write throws.
        if (_enable)
        {
            anaglyph_active = true;
            this.GetComponent<SmoothLookAt>().destZ = 90;
        }
        else
        {
            anaglyph_active = false;
            this.GetComponent<SmoothLookAt>().destZ = 60;
        }
    }
    
    public virtual void rebuild3DScene(GameObject from_obj, bool has_depths)
    {
        has_depths = false;
        // Old copies are destroyed and their slots cleared before the array is replaced, so
        // repeated calls never stack copies.
        if(sceneItems!=null)
        {
            for(int ii=0;ii<sceneItems.Length;++ii)
            {
                if(sceneItems[ii]!=null)
                    GameObject.Destroy(sceneItems[ii]);

                sceneItems[ii] = null;
            }
        }
        // When this branch runs, sceneItems becomes null, which setSceneActive accepts.
        if(!has_depths && !emulateStereo)
        {
            sceneItems = null;
        }
        else
        {
            int num_passes = 1;
            if(!has_depths)
            {
                sceneItems = new GameObject[1];
            }
            else
            {
                sceneItems = new GameObject[(int)androidPlayerQuality];
                num_passes = (int)androidPlayerQuality;
            }

            float delta_scale = 0.32666665f;
            float scale = 5.0f;
            float cutoff = 0.0f;
            float delta_cutoff = 1.0f/15.0f;
            // Each pass shrinks the copy by 0.32666665 from a start of 5 and raises _Cutoff by
            // 1/15. The first copy gets scale about 4.67 and cutoff about 0.067; after 15 passes,
            // scale is about 0.1 and cutoff is 1.
            for (int ii = 0; ii < num_passes; ++ii)
            {
                scale -= delta_scale;

                cutoff += delta_cutoff;
                sceneItems[ii] = GameObject.Instantiate(from_obj) as GameObject;
                sceneItems[ii].transform.localScale = new Vector3(scale, scale, scale);
                Material[] mats = sceneItems[ii].GetComponent<Renderer>().materials;
                // The renderer of from_obj must have at least six materials. Each one is cloned,
                // so setting _Cutoff on one copy leaves the source and the other copies untouched.
                for (int jj = 0; jj < 6; ++jj)
                {
                    mats[jj] = GameObject.Instantiate(from_obj.GetComponent<Renderer>().materials[jj]) as Material;
                    mats[jj].SetFloat("_Cutoff", cutoff);
                }
                sceneItems[ii].GetComponent<Renderer>().materials = mats;
                // New copies start in the current stereo state, as setSceneActive would set them.
                sceneItems[ii].SetActive(anaglyph_active);
            }
        }
    }
}
