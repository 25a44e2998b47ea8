/*
 * Drives a cube-panorama viewer: it fetches a project description as JSON from a server or from a
 * local cache, downloads the six face images of a chosen cube, copies them into the materials of a
 * mono or stereo cube, and places link pins that jump between cubes. Touch, mouse, gaze and key
 * input handled in Update, LateUpdate and OnGUI feeds DoClick and DoTouchHold, which switch
 * between view, QR-scan and cached-project list modes through ChangeModeTo. Project files and face
 * images are written under persistentDataPath so that list mode can reopen projects without a
 * network. Coroutines share workCounter as a cancel token and _priorityDownload as a counter that
 * pauses background image caching while a project or cube load runs. The ambient light brightness
 * in dim_val is the fade shared by cube loads, mode changes and quitting.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;



[System.Serializable]
public class ProjectDownloadManager : MonoBehaviour {
	 /// <summary>
	 /// Last VR-mode state seen; LateUpdate compares it with GvrViewer each frame and resyncs head
	 /// tracking, button states and the VR cursor only when it differs.
	 /// </summary>
	 private bool wasGVREnabled;


	public GameObject touch_marker;
	public GameObject stare_marker;
	public screenspace stereo_cursor;
	/// <summary>
	/// Index into resLinks of the pin under the screen centre, or -1 when none; together with
	/// stareStartTime it times a steady gaze in LateUpdate.
	/// </summary>
	public int looking_at_link = -1;
	public float stareStartTime = 0;
	/// <summary>
	/// Seconds a gaze must stay on one pin before LateUpdate follows its link.
	/// </summary>
	public float StareHoldSecs = 5;
	/// <summary>
	/// Number of selected cache-list items; the trash button is shown while it is above zero and
	/// hidden again when it drops to zero.
	/// </summary>
	int _cacheListSelections;
	public GameObject _trashButton;
	
	public bool _hasDepths;
	
	/// <summary>
	/// Set by the erid, erequest, editmode or afs launch parameters in Start; GetJSON then appends
	/// editmode=1 to the server request.
	/// </summary>
	bool silentRaquests = false;
	
	public  GUIText mainMessage;

	/// <summary>
	/// ChangeModeTo assigns this only after its fades complete, so Update keeps acting on the
	/// previous mode while a fade is running.
	/// </summary>
	public cubeViewerMode _viewMode = cubeViewerMode.cvm_view;
	public GameObject display_container;
	public GameObject QRReader;
	public GameObject cacheListMenu;

	public GameObject displayObject;
	public Texture progressBarTexture;
	public Texture linkTexture;
	
	public GameObject logoObject;
	/// <summary>
	/// Upper bound on logo width plus height in pixels when DPI is known; Start multiplies it by
	/// Screen.dpi / 254.
	/// </summary>
	public float maxLogoSize = 256;
	/// <summary>
	/// Used instead of maxLogoSize when DPITester reports a DPI of zero.
	/// </summary>
	public float maxWebLogoSize = 200;
	public GameObject buttonsManager;

	float dpiMult = 1;
	
	

	/// <summary>
	/// Project id sent to the server and used to name the offline file proj_&lt;id&gt;.txt; launch
	/// parameters, QR scans and cache-list taps overwrite it.
	/// </summary>
	public int resourceID = 121;
	
	/// <summary>
	/// When set, the next Update reloads the project for resourceID; ReStart sets it after scanning
	/// a code whose id differs from the current one.
	/// </summary>
	public  bool updateNow = false;
	public  string serverURL = "http://viewer.example/3dv/";
	public  string resourceURL = "?operation=jrequest&rid=";
	public  string filesURL = "Files/";
	
	/// <summary>
	/// When non-empty, images come from this base instead of serverURL; the afs launch parameter
	/// fills it.
	/// </summary>
	public string altFileServer = "";
	
	/// <summary>
	/// Base for image URLs: altFileServer plus filesURL when an alternate server is set, otherwise
	/// serverURL plus filesURL; _CheckTextureInCache appends the file name to it.
	/// </summary>
	public string GetFileServer() {
		return (altFileServer.Length!=0) ? ( altFileServer + filesURL ) : ( serverURL + filesURL );
	}
	
	public  AudioClip ScanSound;
	public  GameObject titleObject;
	/// <summary>
	/// Filled from the project JSON by GetJSON; defCube holds a cube's JSON id, not its array
	/// index, and -1 means no default.
	/// </summary>
	public  int cubeCount = 0;
	public  int defCube = -1;
	public  int linksCount = 0;
	
	
	/// <summary>
	/// Face textures from the last successful download outside the web player; _ApplyCube copies
	/// their pixels into new textures before use.
	/// </summary>
	Texture face0;
	Texture face1;
	Texture face2;
	Texture face3;
	Texture face4;
	Texture face5;
	
	public Texture logo = null;
	public string logoURL;
	string requestOutput = "";
	[System.NonSerialized]
	json daJSON;
	public string projectName;	
	public string projectSubName;
	
	/// <summary>
	/// Sum of the six face download progress values, 0 to 6; OnGUI divides it by 6 for the progress
	/// bar.
	/// </summary>
	float download_progress = 0;
	public float dimmerSpeed = 0.5f;
	/// <summary>
	/// Current ambient brightness from 0 to 1; fades move it and Update multiplies link colours by
	/// it.
	/// </summary>
	float dim_val = 0;
	float ddvel = 0;
	
	[System.NonSerialized]
	public static bool _link_launched = false;
	[System.NonSerialized]
	static int workCounter = 0;

	public int maxDownloadRetries = 5;
	/// <summary>
	/// Maps a cube's JSON id to its index in the cubes array; GetJSON rebuilds it for each project.
	/// </summary>
	System.Collections.Hashtable resMap = new System.Collections.Hashtable();
	/// <summary>
	/// One slot per link in the JSON, null when either end cube is unknown; from and to hold cube
	/// indices, not JSON ids.
	/// </summary>
	resLink[] resLinks;
	public GameObject linkPrefabObject;
	public GameObject linkVRPrefab;
	/// <summary>
	/// Index of the cube on screen, -1 while a cube is loading; pins and GUI link buttons are shown
	/// only for links leaving this cube.
	/// </summary>
	int currentCube = -1;
	
	/// <summary>
	/// Hides every link pin before a new cube loads so pins of the previous cube do not stay
	/// visible; _ApplyCube later reactivates those whose from matches the new cube.
	/// </summary>
	public  void DisableAllLinks() {
		int xx;
		if (resLinks!=null)
			for (xx=0;xx<resLinks.Length;xx++)
				if (resLinks[xx]!=null && resLinks[xx].dispObject) resLinks[xx].dispObject.SetActive(false);
	}
	
	/// <summary>
	/// Coroutine that switches between view, scan and cache-list modes. Each branch that leaves or
	/// re-enters scanning destroys the QR reader and releases unused assets, so at most one camera
	/// reader exists.
	/// </summary>
	public IEnumerator ChangeModeTo(cubeViewerMode mode) {
		if (mode==cubeViewerMode.cvm_view) {
			if (display_container) display_container.SetActive(true);
			if (QRReader) {
				QRReader.GetComponent<CameraImageAccess>().Suicide();
				Destroy (QRReader);
				QRReader = null;
				Resources.UnloadUnusedAssets();
			}
			if (cacheListMenu) {
				// Sending the list to the hidden position with _clHideAfter set lets Update
				// deactivate the menu once it has slid out.
				_clHideAfter = true;
				_clPx = _clHiddenPx;
			}
			StartCoroutine(DeselectCacheList());
			// DoFade increments workCounter, so a cube load started before this call is cancelled
			// by the fade, while a cube load started after it cancels the fade.
			yield return StartCoroutine(DoFade(1.0f));
		} else if ( mode==cubeViewerMode.cvm_scan ) {
			// Cleared so ReStart ignores a code already in front of the camera until it has seen
			// at least one frame without a code.
			hadNoneQR = false;
			if (cacheListMenu) cacheListMenu.SetActive(false);
			// The display container is hidden only after the fade to black has completed.
			yield return StartCoroutine(DoFade(0.0f));
			if (display_container) display_container.SetActive(false);
			if (QRReader) {
				QRReader.GetComponent<CameraImageAccess>().Suicide();
				Destroy (QRReader);
				QRReader = null;
				Resources.UnloadUnusedAssets();
			}
			if (!QRReader) {
				// A fresh reader is created from QRC_prefab each time scanning starts and is
				// placed under this object's parent.
				QRReader = (GameObject) Instantiate(QRC_prefab,Vector3.zero,Quaternion.identity);
				QRReader.transform.parent = transform.parent;
			}
			if (QRReader) QRReader.SetActive(true);
			StartCoroutine(DeselectCacheList());
		} else if ( mode==cubeViewerMode.cvm_cacheList ) {
			if (QRReader) {
				QRReader.GetComponent<CameraImageAccess>().Suicide();
				Destroy (QRReader);
				QRReader = null;
				Resources.UnloadUnusedAssets();
			}
			if (cacheListMenu) cacheListMenu.SetActive(true);
		}
		// Set last, after the awaited fade, so in scan mode Update starts polling ReStart only
		// once the screen is dark and the reader exists.
		_viewMode = mode;
	}
	
	/// <summary>
	/// Encodes a texture as PNG into the images cache under fileName with its extension replaced by
	/// .png. Returns false on the web player, when the path would leave the images folder, when the
	/// file already exists, when encoding yields no bytes, or when writing throws; an existing file
	/// is left untouched.
	/// </summary>
	public bool SaveTextureToCache(Texture2D texture,string fileName)
	{
		if (Application.isWebPlayer) return false;
		string path = Application.persistentDataPath + "/images/";
		if (!System.IO.Directory.Exists (path)) {
			System.IO.Directory.CreateDirectory (path);
		}
		string folder = path;
		path += System.IO.Path.ChangeExtension(fileName, ".png");
		// IsInsideFolder rejects names such as "../a" that resolve outside the images folder.
		if (!IsInsideFolder(path, folder)) return false;

		if (!System.IO.File.Exists (path)) {
			System.IO.FileStream fl = null;
			try {
				byte[] bytes=texture.EncodeToPNG();
				if (bytes.Length>0) {
					fl = System.IO.File.Open (path, System.IO.FileMode.Create);
					System.IO.BinaryWriter bw = new System.IO.BinaryWriter(fl);
					bw.Write(bytes);
					fl.Close();
					return true;
				} else return false;
			} catch (System.Exception ex) { if (fl!=null) fl.Close(); return false; }
		} else return false;
	}
	
	
	
	/// <summary>
	/// Writes the raw downloaded bytes of a finished request to the images cache under the given
	/// name, keeping the server's encoding; it returns false in the same cases as
	/// SaveTextureToCache. _ApplyCube, BkgCaching and GetJSON call it after a download without
	/// error.
	/// </summary>
	public bool SaveWWWTextureToCache(WWW www,object fileName)
	{
		if (Application.isWebPlayer) return false;
		string path = Application.persistentDataPath + "/images/";
		if (!System.IO.Directory.Exists (path)) {
			System.IO.Directory.CreateDirectory (path);
		}
		string folder = path;
		path += fileName;
		if (!IsInsideFolder(path, folder)) return false;

		if (!System.IO.File.Exists (path)) {
			System.IO.FileStream fl = null;
			try {
				if (www.bytes.Length>0) {
					fl = System.IO.File.Open (path, System.IO.FileMode.Create);
					System.IO.BinaryWriter bw = new System.IO.BinaryWriter(fl);
					bw.Write(www.bytes);
					fl.Close();
					return true;
				} else return false;
			} catch (System.Exception ex) { if (fl!=null) fl.Close(); return false; }
		} else return false;
	}
	
	
	/// <summary>
	/// Resolves both paths to absolute form and requires the file path to begin with the folder
	/// plus a trailing separator and to be longer than it, so the folder itself or a sibling such
	/// as images2 fails. For the images folder and name "a.png" the check passes; for "../a.png"
	/// the full path lands beside the folder and fails. Any exception, such as invalid path
	/// characters, counts as outside.
	/// </summary>
	private static bool IsInsideFolder(string path, string folder) {
		try {
			string full = System.IO.Path.GetFullPath(path);
			string baseFull = System.IO.Path.GetFullPath(folder);
			string sep = System.IO.Path.DirectorySeparatorChar.ToString();
			if (!baseFull.EndsWith(sep)) baseFull += sep;
			return full.StartsWith(baseFull, System.StringComparison.Ordinal) && full.Length > baseFull.Length;
		} catch (System.Exception) {
			return false;
		}
	}
	
	//Projects list
	
	public void SaveProjectJSON(json JToSave) {
		if (JToSave!=null && !Application.isWebPlayer) {
			string path = Application.persistentDataPath + "/projects/";
			if (!System.IO.Directory.Exists (path)) {
				System.IO.Directory.CreateDirectory (path);
			}
			string folder = path;
			path += "proj_"+ JToSave._get("main")._get("id").toString() + ".txt";
			if (!IsInsideFolder(path, folder)) return;
			// An older copy of the same project is deleted first so the new text fully replaces
			// it.
			if (System.IO.File.Exists(path)) System.IO.File.Delete(path);
			string JSONString = JToSave.stringify();
			System.IO.FileStream fl = System.IO.File.Open (path, System.IO.FileMode.Create);
			System.IO.BinaryWriter bw = new System.IO.BinaryWriter(fl,System.Text.Encoding.UTF8);
			bw.Write(JSONString.ToCharArray());
			fl.Close();
			json JProj = null;
			// An existing index is read and extended; without one, an empty object becomes the
			// index.
			if (System.IO.File.Exists(Application.persistentDataPath +"/projects_list.bj")) {
				fl = System.IO.File.Open (Application.persistentDataPath +"/projects_list.bj", System.IO.FileMode.Open);
				System.IO.BinaryReader br = new System.IO.BinaryReader(fl,System.Text.Encoding.UTF8);
				string listStr = br.ReadString();
				fl.Close();
				JProj = json.fromString(listStr);
			} else JProj = json._object();
			if (JProj!=null) {
				json pl = json._object();
				pl._set("name", JToSave._get("main")._get("name").toString());
				pl._set("project_file", "proj_"+JToSave._get("main")._get("id").toString()+".txt");
				// A project id not yet present in the index marks the cache list for rebuilding.
				if (!JProj.hasKey(JToSave._get("main")._get("id").toString()))
					_cacheChanged = true;
				// Preview choice: with no def_cube, the first cube's preview when any cube exists,
				// else null; otherwise the preview of the cube whose id equals def_cube, or null
				// when none matches. Example: def_cube 7 with cubes of ids 3 and 7 picks the
				// second cube's preview.
				if (JToSave._get("main")._get("def_cube").isNull()) 
					if (JToSave._get("main")._get("cube_count").toIntDef(0)>0) 
						pl._set("preview", JToSave._get("cubes")._get(0)._get("preview").toString());
					else
						pl._set("preview", json._null());
				else {
					int iii = JToSave._get("main")._get("def_cube").toIntDef(-1);
					int cc = JToSave._get("main")._get("cube_count").toIntDef(0);
					int xx=0;
					bool znalezione = false;
					for (;!znalezione && xx<cc;xx++) {
						if (JToSave._get("cubes")._get(xx)._get("id").toIntDef(-1) == iii) {
							pl._set("preview", JToSave._get("cubes")._get(xx)._get("preview").toString());
							znalezione = true;
							break;
						}
					}
					if (!znalezione) pl._set("preview", json._null());
				}
				// Entries are keyed by project id, so saving the same project again replaces its
				// entry instead of adding a second one.
				JProj._set(JToSave._get("main")._get("id").toString(), pl);
				Debug.Log("opening projects_list.bj writer");
				fl = System.IO.File.Open (Application.persistentDataPath +"/projects_list.bj", System.IO.FileMode.Create);
				Debug.Log("projects_list.bj writer opened");
				System.IO.BinaryWriter bl = new System.IO.BinaryWriter(fl,System.Text.Encoding.UTF8);
				JSONString = JProj.stringify();
				bl.Write(JSONString);
				fl.Close();
			}
		}
	}
	
	/// <summary>
	/// Returns the parsed index, or null when no project has been saved yet.
	/// </summary>
	public json LoadProjectsJSON() {
		string path = Application.persistentDataPath +"/projects_list.bj";
		if (!System.IO.File.Exists(path)) return null;
		System.IO.FileStream fl = System.IO.File.Open (path, System.IO.FileMode.Open);
		System.IO.BinaryReader br = new System.IO.BinaryReader(fl,System.Text.Encoding.UTF8);
		string listStr = br.ReadString();
		fl.Close();
		return json.fromString(listStr);
	}
	
	
	
	
	public string CheckTextureInCacheAs(string fileName, string extension) {
		return _CheckTextureInCache(System.IO.Path.ChangeExtension(fileName,extension));
	}
	
	
	public  string _CheckTextureInCache(object fileName)
	{
		if (Application.isWebPlayer) return GetFileServer()+fileName;
		string path = Application.persistentDataPath + "/images/" + fileName;
		if (!System.IO.File.Exists (path)) {
			return GetFileServer()+fileName;
		} else {
			string retS = "file:///" + path;
			Debug.Log ("found cached file: " + retS);
			return retS;
		}		
	}
	
	
	public string CheckTextureInCache(object param) {
		return _CheckTextureInCache(param);
	}
	
	
	/// <summary>
	/// cubeNo is an index into the project's cubes array, or -1 for the project's default cube.
	/// </summary>
	public  void ApplyCube(int cubeNo) {
		StartCoroutine(_ApplyCube(cubeNo));
	}	
	
	

	

	
	/// <summary>
	/// Loads cube cubeNo onto the display. It raises _priorityDownload for its whole run so
	/// BkgCaching pauses, and every exit path lowers it again. It captures workCounter after
	/// incrementing it and stops at each later check once a newer load, fade or quit has
	/// incremented it again.
	/// </summary>
	public  IEnumerator _ApplyCube(int cubeNo) {
		_priorityDownload++;
		workCounter++;
		int xx = 0;
		DisableAllLinks();
		int currentWC = workCounter;
		// Waits for GetJSON to publish daJSON; a newer call incrementing workCounter ends this
		// wait.
		while (daJSON==null) {
			if (currentWC != workCounter) {
				_priorityDownload--;
				yield break;
			}
			yield return new WaitForFixedUpdate();
		}

		
		if (daJSON!=null) {
			int startCube = cubeNo;
			// defCube is a JSON id, so resMap turns it into an index; for example def_cube 7 on
			// the second cube gives startCube 1. Without a default, cube 0 is used when any cube
			// exists.
			if (cubeNo == -1 && defCube!=-1 && resMap.ContainsKey(defCube))
				startCube = (int) resMap[defCube];
			
			if (startCube == -1) {
				if (cubeCount>0) startCube = 0; else 
					{
						_priorityDownload--;
						yield break;
					}
			}
			
			currentCube = -1;
			
			print("starting cube " + startCube);
			
			// An index past the last cube stops the load without touching the display.
			if (startCube>=cubeCount) {
				_priorityDownload--;
				yield break;
			}
			json cCube = daJSON._get("cubes")._get(startCube);
			
			if (cCube == null || cCube.isNull()) {
				Debug.LogError("no such cube in json");
				_priorityDownload--;
				yield break;
			}
			
			print ("cube found...");
			
			titleObject.GetComponent<GUIText>().text = null;
			// The subtitle is shown only for projects with more than one cube.
			if (cubeCount>1) projectSubName = cCube._get("name").toString(); else
				projectSubName = "";
			WWW www0 = null;
			WWW www1 = null;
			WWW www2 = null;
			WWW www3 = null;
			WWW www4 = null;
			WWW www5 = null;
			print("www started");
			// errorSteps counts passes that ended with a failure; errorList marks faces still to
			// be fetched.
			int errorSteps = 0;
			bool[] errorList = new bool[6];
			bool hasError = false;
			// On the first pass hasError is false, so no request starts, all six handles stay null
			// and every face is flagged as failed; the second pass therefore waits one second and
			// then fetches each flagged face one after another. With maxDownloadRetries 5, the
			// loop runs at most four fetch passes before it gives up.
			while (true) {
				bool done = true;			
				if (hasError) {
					if (errorSteps>0) {
						Debug.LogWarning("www download attempt "+errorSteps);
						yield return new WaitForSeconds(1.0f);
					}
					if (errorList[0]) {
						www0 = new WWW(CheckTextureInCache(cCube._get("face_0").toString()));
						while (!www0.isDone) {
							// During the sequential fetch progress is the face index plus that
							// face's own progress; face 2 half done gives 2.5, which OnGUI shows
							// as 2.5 / 6.
							download_progress = www0.progress;
							yield return new WaitForFixedUpdate();
						}
					}
					if (errorList[1]) {
						www1 = new WWW(CheckTextureInCache(cCube._get("face_1").toString()));
						while (!www1.isDone) {
							download_progress = www1.progress + 1.0f;
							yield return new WaitForFixedUpdate();
						}
					}
					if (errorList[2]) {
						www2 = new WWW(CheckTextureInCache(cCube._get("face_2").toString()));
						while (!www2.isDone) {
							download_progress = www2.progress + 2.0f;
							yield return new WaitForFixedUpdate();
						}
					}
					if (errorList[3]) {
						www3 = new WWW(CheckTextureInCache(cCube._get("face_3").toString()));
						while (!www3.isDone) {
							download_progress = www3.progress + 3.0f;
							yield return new WaitForFixedUpdate();
						}
					}
					if (errorList[4]) {
						www4 = new WWW(CheckTextureInCache(cCube._get("face_4").toString()));
						while (!www4.isDone) {
							download_progress = www4.progress + 4.0f;
							yield return new WaitForFixedUpdate();
						}
					}
					if (errorList[5]) {
						www5 = new WWW(CheckTextureInCache(cCube._get("face_5").toString()));
						while (!www5.isDone) {
							download_progress = www5.progress + 5.0f;
							yield return new WaitForFixedUpdate();
						}
					}
				}			
	
				while (true) {
					// A newer load or fade ends this one while waiting for requests.
					if (currentWC!=workCounter) {
						_priorityDownload--;
						yield break;
					}
					done = true;
					done = done && (www0==null || www0.isDone);
					done = done && (www1==null || www1.isDone);
					done = done && (www2==null || www2.isDone);
					done = done && (www3==null || www3.isDone);
					done = done && (www4==null || www4.isDone);
					done = done && (www5==null || www5.isDone);
					
					// Combined progress treats a null handle as complete; three faces done, one at
					// 0.5 and two at 0 give 3.5.
					float tmpDP = 0;
					if (!done) {
						tmpDP += (www0==null)?1:(www0.progress);
						tmpDP += (www1==null)?1:(www1.progress);
						tmpDP += (www2==null)?1:(www2.progress);
						tmpDP += (www3==null)?1:(www3.progress);
						tmpDP += (www4==null)?1:(www4.progress);
						tmpDP += (www5==null)?1:(www5.progress);
						download_progress = tmpDP;
						yield return new WaitForFixedUpdate();
					}
					if (done) break;
				}
				
				yield return null;
				// Resetting progress to zero hides the fallback bar in OnGUI between passes.
				download_progress = 0;
				if (www0!=null) yield return www0;
				if (www1!=null) yield return www1;
				if (www2!=null) yield return www2;
				if (www3!=null) yield return www3;
				if (www4!=null) yield return www4;
				if (www5!=null) yield return www5;
				hasError = false;
				
				// A face is marked failed when its handle is null or reports an error; a null
				// handle is how the first pass flags all six.
				if (www0!=null && string.IsNullOrEmpty(www0.error)) errorList[0] = false; else {
					hasError = true;
					errorList[0] = true;
					if (www0!=null) Debug.LogError(www0.error);
				}
					
				if (www1!=null && string.IsNullOrEmpty(www1.error)) errorList[1] = false; else {
					hasError = true;
					errorList[1] = true;
					if (www1!=null) Debug.LogError(www1.error);
				}
					
				if (www2!=null && string.IsNullOrEmpty(www2.error)) errorList[2] = false; else {
					hasError = true;
					errorList[2] = true;
					if (www2!=null) Debug.LogError(www2.error);
				}
					
				
				if (www3!=null && string.IsNullOrEmpty(www3.error)) errorList[3] = false; else {
					hasError = true;
					errorList[3] = true;
					if (www3!=null) Debug.LogError(www3.error);
				}
					
				if (www4!=null && string.IsNullOrEmpty(www4.error)) errorList[4] = false; else {
					hasError = true;
					errorList[4] = true;
					if (www4!=null) Debug.LogError(www4.error);
				}
					
				
				if (www5!=null && string.IsNullOrEmpty(www5.error)) errorList[5] = false; else {
					hasError = true;
					errorList[5] = true;
					if (www5!=null) Debug.LogError(www5.error);
				}
				
				if (hasError) errorSteps++;
				
				// Failed requests are disposed and nulled so the next pass recreates them, while
				// successful ones are kept across passes.
				if (www0!=null && errorList[0]) {
					www0.Dispose();
					www0 = null;					
				}
				
				if (www1!=null && errorList[1]) {
					www1.Dispose();
					www1 = null;					
				}
				
				if (www2!=null && errorList[2]) {
					www2.Dispose();
					www2 = null;					
				}
				
				if (www3!=null && errorList[3]) {
					www3.Dispose();
					www3 = null;					
				}
				
				if (www4!=null && errorList[4]) {
					www4.Dispose();
					www4 = null;					
				}
				
				if (www5!=null && errorList[5]) {
					www5.Dispose();
					www5 = null;					
				}
				
				// The loop ends after a pass with no failure or once errorSteps reaches
				// maxDownloadRetries.
				if (!hasError || errorSteps>=maxDownloadRetries) break;
			}
			
			
			
			// After giving up, the previous textures and the current brightness stay as they are.
			if (hasError) {
				Debug.LogError("textures loading error");
				_priorityDownload--;
				yield break;
				
			} 
			
			// Fades ambient light to black before swapping textures; with dimmerSpeed 0.5 and a
			// 0.02 s step each step covers about one percent of the remaining distance, and values
			// under 0.01 snap to zero.
			while (dim_val > 0) {
				dim_val = Mathf.Lerp(dim_val,0,dimmerSpeed * Time.deltaTime);	
				if (dim_val <0.01f) dim_val = 0;
				RenderSettings.ambientLight = new Color(dim_val,dim_val,dim_val,1);
				if (currentWC!=workCounter) {
					_priorityDownload--;
					yield break;
				}
				yield return new WaitForFixedUpdate();
			}
			
			// At this point every handle has succeeded, so outside the web player all six face
			// fields are replaced with the new textures.
			if (!Application.isWebPlayer) {
				if (www0!=null && string.IsNullOrEmpty(www0.error)) {
					face0 = null;
					
					face0 = www0.texture;
					face0.wrapMode = TextureWrapMode.Clamp;
				}
				if (www1!=null && string.IsNullOrEmpty(www1.error)) {
					face1 = null;
					
					face1 = www1.texture;
					face1.wrapMode = TextureWrapMode.Clamp;
				}
				
				if (www2!=null && string.IsNullOrEmpty(www2.error)) {
					face2 = null;
					
					face2 = www2.texture;
					face2.wrapMode = TextureWrapMode.Clamp;
				}
				
				if (www3!=null && string.IsNullOrEmpty(www3.error)) {
					face3 = null;
					
					face3 = www3.texture;
					face3.wrapMode = TextureWrapMode.Clamp;
				}
				
				if (www4!=null && string.IsNullOrEmpty(www4.error)) {
					face4 = null;
					
					face4 = www4.texture;
					face4.wrapMode = TextureWrapMode.Clamp;
				}
				
				if (www5!=null && string.IsNullOrEmpty(www5.error)) {
					face5 = null;
					
					face5 = www5.texture;
					face5.wrapMode = TextureWrapMode.Clamp;
				}
			}
			
			// The format of face 0 feeds _hasDepths, which is then assigned false; the branch
			// below makes CubeStereo or CubeMono the displayObject according to its final value
			// and activates only that one.
			if (displayObject) {
				TextureFormat _tf = www0.textureNonReadable.format;
				_hasDepths = (_tf == TextureFormat.ARGB32 || _tf == TextureFormat.RGBA32 || _tf == TextureFormat.DXT5);
				_hasDepths = false;
				if (_hasDepths) {
					displayObject = CubeStereo;
					CubeMono.SetActive(false);
					CubeStereo.SetActive(true);
				}
				else {
					displayObject = CubeMono;
					CubeMono.SetActive(true);
					CubeStereo.SetActive(false);
				}
				
		        Texture2D _tTex0;
		        Texture2D _tTex1;
		        Texture2D _tTex2;
		        Texture2D _tTex3;
		        Texture2D _tTex4;
		        Texture2D _tTex5;
					
				// Face to material mapping: material 0 gets face 5, 1 gets face 4, 2 gets face 2,
				// 3 gets face 0, 4 gets face 3 and 5 gets face 1. The web player reads the request
				// textures because the face fields are filled only elsewhere.
				_tTex0 = (Texture2D)((Application.isWebPlayer) ? www5.texture : face5);
				_tTex1 = (Texture2D)((Application.isWebPlayer) ? www4.texture : face4);
				_tTex2 = (Texture2D)((Application.isWebPlayer) ? www2.texture : face2);
				_tTex3 = (Texture2D)((Application.isWebPlayer) ? www0.texture : face0);
				_tTex4 = (Texture2D)((Application.isWebPlayer) ? www3.texture : face3);
				_tTex5 = (Texture2D)((Application.isWebPlayer) ? www1.texture : face1);
				
				// Each face is copied pixel by pixel into a new texture, and Apply(true) builds
				// its mipmaps so the trilinear and anisotropic settings below have levels to
				// sample.
				Texture2D _Tex0 = new Texture2D(_tTex0.width,_tTex0.height);
				_Tex0.SetPixels(_tTex0.GetPixels());
				_Tex0.Apply(true);
				
				Texture2D _Tex1 = new Texture2D(_tTex1.width,_tTex1.height);
				_Tex1.SetPixels(_tTex1.GetPixels());
				_Tex1.Apply(true);
				
				Texture2D _Tex2 = new Texture2D(_tTex2.width,_tTex2.height);
				_Tex2.SetPixels(_tTex2.GetPixels());
				_Tex2.Apply(true);

				Texture2D _Tex3 = new Texture2D(_tTex3.width,_tTex3.height);
				_Tex3.SetPixels(_tTex3.GetPixels());
				_Tex3.Apply(true);
				
				Texture2D _Tex4 = new Texture2D(_tTex4.width,_tTex4.height);
				_Tex4.SetPixels(_tTex4.GetPixels());
				_Tex4.Apply(true);
				
				Texture2D _Tex5 = new Texture2D(_tTex5.width,_tTex5.height);
				_Tex5.SetPixels(_tTex5.GetPixels());
				_Tex5.Apply(true);
				
				int _anisoLevel = 3;
				FilterMode _tfilt = FilterMode.Trilinear;
				
				_Tex0.anisoLevel = _anisoLevel;
				_Tex0.filterMode = _tfilt;
				_Tex0.wrapMode = TextureWrapMode.Clamp;
				
				_Tex1.anisoLevel = _anisoLevel;
				_Tex1.filterMode = _tfilt;
				_Tex1.wrapMode = TextureWrapMode.Clamp;
				
				_Tex2.anisoLevel = _anisoLevel;
				_Tex2.filterMode = _tfilt;
				_Tex2.wrapMode = TextureWrapMode.Clamp;
				
				_Tex3.anisoLevel = _anisoLevel;
				_Tex3.filterMode = _tfilt;
				_Tex3.wrapMode = TextureWrapMode.Clamp;
				
				_Tex4.anisoLevel = _anisoLevel;
				_Tex4.filterMode = _tfilt;
				_Tex4.wrapMode = TextureWrapMode.Clamp;
				
				_Tex5.anisoLevel = _anisoLevel;
				_Tex5.filterMode = _tfilt;
				_Tex5.wrapMode = TextureWrapMode.Clamp;

				
				// The same texture goes into the main, parallax and emission slots of each
				// material, so the renderer needs at least six materials.
				displayObject.GetComponent<Renderer>().materials[0].mainTexture = _Tex0;
				displayObject.GetComponent<Renderer>().materials[1].mainTexture = _Tex1;
				displayObject.GetComponent<Renderer>().materials[2].mainTexture = _Tex2;
				displayObject.GetComponent<Renderer>().materials[3].mainTexture = _Tex3;
				displayObject.GetComponent<Renderer>().materials[4].mainTexture = _Tex4;
				displayObject.GetComponent<Renderer>().materials[5].mainTexture = _Tex5;
				
				displayObject.GetComponent<Renderer>().materials[0].SetTexture("_ParallaxMap", _Tex0);
				displayObject.GetComponent<Renderer>().materials[1].SetTexture("_ParallaxMap", _Tex1);
				displayObject.GetComponent<Renderer>().materials[2].SetTexture("_ParallaxMap", _Tex2);
				displayObject.GetComponent<Renderer>().materials[3].SetTexture("_ParallaxMap", _Tex3);
				displayObject.GetComponent<Renderer>().materials[4].SetTexture("_ParallaxMap", _Tex4);
				displayObject.GetComponent<Renderer>().materials[5].SetTexture("_ParallaxMap", _Tex5);
				
				displayObject.GetComponent<Renderer>().materials[0].SetTexture("_EmissionMap", _Tex0);
				displayObject.GetComponent<Renderer>().materials[1].SetTexture("_EmissionMap", _Tex1);
				displayObject.GetComponent<Renderer>().materials[2].SetTexture("_EmissionMap", _Tex2);
				displayObject.GetComponent<Renderer>().materials[3].SetTexture("_EmissionMap", _Tex3);
				displayObject.GetComponent<Renderer>().materials[4].SetTexture("_EmissionMap", _Tex4);
				displayObject.GetComponent<Renderer>().materials[5].SetTexture("_EmissionMap", _Tex5);
				
				
				Debug.LogWarning("tex 0 format: "+www0.textureNonReadable.format);
				
				
				if (Application.isWebPlayer) for (xx=0;xx<6;xx++) displayObject.GetComponent<Renderer>().materials[xx].mainTexture.wrapMode = TextureWrapMode.Clamp;
				
				
				// The anaglyph manager rebuilds its scene from the chosen cube object and the
				// final depth flag.
				if (anaglyph_manager != null) anaglyph_manager.rebuild3DScene(displayObject,_hasDepths);
				
				Resources.UnloadUnusedAssets();
			} else Debug.LogWarning("no display object");
			
			// The writer icon stays visible while the faces are written to the cache.
			if (writerIco) writerIco.SetActive(true);
			yield return new WaitForFixedUpdate();
			
			
				
			// Each loaded face is saved in the images cache; yielding the returned bool waits one
			// frame between writes.
			if (face0 && !errorList[0]) yield return SaveWWWTextureToCache(www0,cCube._get("face_0").toString());
			
			if (face1 && !errorList[1])	yield return SaveWWWTextureToCache(www1,cCube._get("face_1").toString());
			
			if (face2 && !errorList[2])	yield return SaveWWWTextureToCache(www2,cCube._get("face_2").toString());
			
			if (face3 && !errorList[3])	yield return SaveWWWTextureToCache(www3,cCube._get("face_3").toString());
			
			if (face4 && !errorList[4])	yield return SaveWWWTextureToCache(www4,cCube._get("face_4").toString());
			
			if (face5 && !errorList[5])	yield return SaveWWWTextureToCache(www5,cCube._get("face_5").toString());
			
			if (writerIco) writerIco.SetActive(false);
			// Mirrors the fade-out: brightness rises toward 1 and values above 0.99 snap to 1.
			while (dim_val <1.0f) {
				dim_val = Mathf.Lerp(dim_val,1,dimmerSpeed * Time.deltaTime);
				if (dim_val >0.99f) dim_val = 1;
				RenderSettings.ambientLight = new Color(dim_val,dim_val,dim_val,1);
				if (currentWC!=workCounter) {
					_priorityDownload--;
					yield break;
				}
				yield return new WaitForFixedUpdate();
			}
			
			
			// currentCube is set only after the fade-in, so the new cube's GUI link buttons appear
			// once the scene is lit.
			currentCube = startCube;
			if (cubeCount>1) titleObject.GetComponent<GUIText>().text = projectSubName; else titleObject.GetComponent<GUIText>().text = projectName;
		
		
			// Only pins whose link starts at the new cube are enabled.
			if (resLinks!=null) {
				for (xx=0;xx<resLinks.Length;xx++)
					if (resLinks[xx]!=null && resLinks[xx].dispObject) resLinks[xx].dispObject.SetActive(resLinks[xx].from == currentCube);
			}
		}
		_priorityDownload--;
	}

	public int linkButtonSize = 30;
	/// <summary>
	/// Link button size in millimetres; Start converts it into linkButtonSize pixels from the
	/// screen DPI.
	/// </summary>
	public float butMM = 5;
	
	bool quiting = false;
	
	int lastTouchCount = 0;
	
	/// <summary>
	/// Gesture state shared by LateUpdate, DoClick and DoTouchHold; lastRecordedTouch is the screen
	/// point they hit-test.
	/// </summary>
	Vector2 clickStartPos;
	Vector2 lastRecordedTouch;
	bool touchLanded = false;
	float touchStartTime = 0;

	public float TouchHoldSecs = 3f;
	/// <summary>
	/// Maximum movement in pixels for a press to still count as a click or hold; Start scales it
	/// through DPITester.
	/// </summary>
	public float touchClickTolerance = 5f;
	
	public GameObject writerIco;
	
	public GameObject ProgressObj;
	
	public GUISkin gui_skin;
	
	public float  linkLerp;
	public Color linkColor1;
	public Color linkColor2;
	public Material[] linkTextMaterial;
	[System.NonSerialized]
	public static int _priorityDownload = 0;
	public AnaglyphizerJ anaglyph_manager;
	public GameObject CubeStereo;
	public GameObject CubeMono;
	public GameObject QRC_prefab;
	/// <summary>
	/// Each frame keeps the screen awake, tints link pins, handles the Escape and Menu keys, polls
	/// the QR reader in scan mode, slides and scrolls the cache list, runs the quit fade and acts
	/// on updateNow.
	/// </summary>
	public void Update() {
		Screen.sleepTimeout = 0;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		Color _linkColor;
		int xx=0;
		
		// The link colour blends the two colours by linkLerp and is multiplied by dim_val so pins
		// fade with the scene.
		_linkColor = Color.Lerp(linkColor1,linkColor2,linkLerp) * dim_val;
		if (ProgressObj) ProgressObj.GetComponent<screenspace>().ColLerp = linkLerp;
		// On an orientation change the logo is re-anchored: centred in the left half during
		// side-by-side stereo, otherwise at the right edge with a 5 pixel margin. A 1080 pixel
		// screen and a 170 pixel logo give x 452.5 in stereo and 905 otherwise.
		if (orientationChecker.orientationUpdate()) {
				
			if (AnaglyphizerJ._instance && AnaglyphizerJ._instance.anaglyph_active && AnaglyphizerJ._instance.stereoMode!=EStereoMode.smAnaglyph) {
				float _w = (Screen.width - (logoObject.GetComponent<GUITexture>().pixelInset.width+5))*0.5f;
				Rect _pi = logoObject.GetComponent<GUITexture>().pixelInset;
				_pi.x = _w;
				logoObject.GetComponent<GUITexture>().pixelInset = _pi;
			} else {
				float _w = Screen.width - (logoObject.GetComponent<GUITexture>().pixelInset.width+5);
				Rect _pi = logoObject.GetComponent<GUITexture>().pixelInset;
				_pi.x = _w;
				logoObject.GetComponent<GUITexture>().pixelInset = _pi;
			}
			
			if (_viewMode==cubeViewerMode.cvm_cacheList) RealignCacheList(true);
		}
		
		for (xx=0;xx<linkTextMaterial.Length;xx++) if (linkTextMaterial[xx]) linkTextMaterial[xx].color = _linkColor;
		
		if (resLinks!=null) {
			// Pins get half the brightness while keeping the original alpha.
			float _a = _linkColor.a;
			_linkColor *= 0.5f;			
			_linkColor.a = _a;
			
			for (xx=0;xx<resLinks.Length;xx++)
				if (resLinks[xx]!=null && resLinks[xx].dispObject) {
					if (resLinks[xx].dispObject.GetComponent<pin3d_script>()) resLinks[xx].dispObject.GetComponent<pin3d_script>().SetColor(_linkColor); else
						resLinks[xx].dispObject.GetComponent<pin_script>().SetColor(_linkColor);
				}
		
		}
		
		// _ESC_Pressed latches so a held key acts once; the order is leaving scan or list mode,
		// then hiding the button panel, then quitting.
		if (Input.GetKey(KeyCode.Escape)) {
			if (_ESC_Pressed) {
				
			}
			else if (_viewMode==cubeViewerMode.cvm_scan || _viewMode == cubeViewerMode.cvm_cacheList) {
				StartCoroutine(ChangeModeTo(cubeViewerMode.cvm_view));
				_ESC_Pressed = true;
			} else if (_viewMode==cubeViewerMode.cvm_view && buttonsManager && !buttonsManager.GetComponent<cubeButtons>().Hidden) {
				buttonsManager.GetComponent<cubeButtons>().Hidden = true;
				_ESC_Pressed = true;
			}
			else {
			//just back from view mode or not on Android
				if (Application.isPlaying && !Application.isEditor && !Application.isWebPlayer) {
					// Quitting increments workCounter to stop loads and fades; Application.Quit
					// itself waits for the dimming below.
					workCounter++;			
					quiting = true;
					DisableAllLinks();
					if (buttonsManager) {
						buttonsManager.GetComponent<cubeButtons>().Hidden = true;
						buttonsManager.GetComponent<cubeButtons>().Clear(0);
					}
					if (QRReader) {
						Destroy(QRReader);
						QRReader = null;
					}
				}
			}
		} else _ESC_Pressed = false;
		
		// In view mode Menu toggles the button panel, latched the same way as Escape.
		if (Input.GetKey(KeyCode.Menu)) {
			if (_MENU_Pressed) {
				
			}
			else if (_viewMode==cubeViewerMode.cvm_view && buttonsManager) {
				buttonsManager.GetComponent<cubeButtons>().Hidden = !buttonsManager.GetComponent<cubeButtons>().Hidden;
				_MENU_Pressed = true;
			}
		} else _MENU_Pressed = false;
		
		// ReStart also returns true when no reader exists, which returns the viewer to view mode.
		if (_viewMode==cubeViewerMode.cvm_scan) {
			if (ReStart()) {
				StartCoroutine(ChangeModeTo(cubeViewerMode.cvm_view));
				buttonsManager.GetComponent<cubeButtons>().Hidden = true;
			}
		}
	
	
	

		
		if (cacheListMenu!=null) {
			
			// The menu's x eases toward _clPx each frame at hiderSpeed; when hiding, it is
			// deactivated once within 0.005 of the target.
			Vector3 _tmpMP = cacheListMenu.transform.position;
			_tmpMP.x = Mathf.Lerp(cacheListMenu.transform.position.x,_clPx,hiderSpeed*Time.deltaTime);
			cacheListMenu.transform.position = _tmpMP;
			if (_clHideAfter) {
				if (cacheListMenu.transform.position.x - _clPx < 0.005f) cacheListMenu.SetActive(false);
			}
			
			if (_viewMode==cubeViewerMode.cvm_cacheList) {
				// A single touch over the list starts a drag on its first frame, recording the
				// finger y and the list offset, and later frames set the target to that offset
				// plus the finger movement in screen heights. Without a single touch the target is
				// clamped between 0 and the list's overflow; _clMaxDrag 1800 on a 1200 pixel
				// screen allows up to 0.5.
				if (Input.touchCount == 1) {
					if (cacheListUnderFinger)
				if (_clLastTC==0) {
					_clLastTC = 1;
					_clInitialTouch = Input.mousePosition.y;
					_clInitialOffset = cacheListButtonDrager.transform.localPosition.y;
					_clClampedDest = cacheListButtonDrager.transform.localPosition.y;
				} else 
					_clClampedDest = _clInitialOffset + (Input.mousePosition.y - _clInitialTouch) / Screen.height;
				} else {
					_clLastTC = 0;
					_clClampedDest = Mathf.Clamp(_clClampedDest,0,Mathf.Max(0,(_clMaxDrag-Screen.height) / Screen.height)); 
				}
				
				// The list content eases toward the drag target instead of jumping to it.
				float _tmpCC = Mathf.Lerp(cacheListButtonDrager.transform.localPosition.y,_clClampedDest,Time.deltaTime * hiderSpeed);
				Vector3 _tmpLP = cacheListButtonDrager.transform.localPosition;
				_tmpLP.y = _tmpCC;
				cacheListButtonDrager.transform.localPosition = _tmpLP;
			}
		}
		
		// While quitting, each frame dims the ambient light and returns early, skipping updateNow;
		// once dim_val reaches zero the application quits.
		if (quiting) {
			if (dim_val > 0) {
				dim_val = Mathf.Lerp(dim_val,0,dimmerSpeed * Time.deltaTime);	
				if (dim_val <0.01f) dim_val = 0;
				RenderSettings.ambientLight = new Color(dim_val,dim_val,dim_val,1);
				return;
			} else Application.Quit();
		}
		
			// Reload after a scan: the project is fetched from the server because the local name
			// is empty, then the default cube and background caching start.
			if (updateNow) {
				updateNow = false;
				StartCoroutine(GetJSON(""));
				ApplyCube(-1);
				StartCoroutine(BkgCaching());
			}
		
	}

	/// <summary>
	/// Clears every list item, drops the array and marks the list for rebuilding, so the next
	/// InitializeCacheList reads the index again.
	/// </summary>
	public void ClearCacheList() {
		if (_cacheList!=null)
		for (int x=0;x<_cacheList.Length;x++) _cacheList[x].Clear();
		_cacheList = null;
		Resources.UnloadUnusedAssets();
		_cacheChanged = true;
	}
	
	
	[System.NonSerialized]
	public static bool hasNetwork = true;
	
	[System.NonSerialized]
	public static bool _cacheChanged = true;
	
	/// <summary>
	/// Returns defVal for any text int.Parse rejects; "12" gives 12 and "abc" gives defVal.
	/// </summary>
	int toIntDef(string s, int defVal) {
		try {
			return int.Parse(s);
		} catch (System.Exception ex) {
			return defVal;
		}		
	}
	
	/// <summary>
	/// Loads an image into a GUITexture. With resizeTo above zero it counts halvings until the
	/// larger side fits, capped by the mipmap count; 1024x512 with resizeTo 128 needs three
	/// halvings and gives 128x64. Those mip pixels go through a PNG round trip into a fresh
	/// texture; with resizeTo 0 or no halving the non-readable texture is used directly.
	/// </summary>
	public IEnumerator LoadTextureIntoGUIImage(GUITexture image,string file, int resizeTo) {
		
		WWW www = new WWW(file);  
		yield return www;
							
		Debug.Log("Loading texture into GUI: "+file);
		if (resizeTo>0) {
			int _mipLevel = 0;
			int _maxSize = Mathf.Max(www.texture.width, www.texture.height);
		
				while (_maxSize > resizeTo) {	
			  		_mipLevel ++;
			  		_maxSize = (int)(_maxSize * 0.5f); 
				}
			
			_mipLevel = Mathf.Min (_mipLevel, www.texture.mipmapCount);
			
			if (_mipLevel > 0) {
				float _sx = www.texture.width / Mathf.Pow (2.0f, _mipLevel);
				float _sy = www.texture.height / Mathf.Pow (2.0f, _mipLevel);
				
				var temp = new Texture2D (Mathf.FloorToInt (_sx), Mathf.FloorToInt (_sy));
				temp.SetPixels (www.texture.GetPixels (_mipLevel));
				temp.Apply ();
				
				var _png = temp.EncodeToPNG();
				
				Destroy (temp);
				temp = new Texture2D (Mathf.FloorToInt (_sx), Mathf.FloorToInt (_sy));
				temp.LoadImage(_png);
				
				image.texture = temp;
			} else {
				
				image.texture = www.textureNonReadable;
			}
		} else {
			image.texture = www.textureNonReadable;
		}

		www.Dispose();
	}
	
	
	/// <summary>
	/// Repositions existing list items for the current screen without reloading the index. The list
	/// width is capped at maxCLWidth and _clShownPx centres it; a 1080 pixel screen with a 600
	/// pixel list gives -(480 * 0.5) / 1080, about -0.222.
	/// </summary>
	public void RealignCacheList(bool doShow) {
		if (_cacheList==null) return;
		int xx = 0;
		int xp = 0;
		float _h = cacheListItemHeight + cacheListItemMargin;
		float _w = Mathf.Min(Screen.width,DPITester.DPIScale(maxCLWidth));
		
		_clShownPx = -(Screen.width - _w)*0.5f / Screen.width;
		if (doShow) _clPx = _clShownPx;
		
		// The background spans the full screen height and the list width, centred horizontally.
		Rect _bkgRect = clBKG.pixelInset;
		_bkgRect.height = Screen.height;
		_bkgRect.width = _w;
		_bkgRect.x = -_w * 0.5f;
		_bkgRect.y = -Screen.height;
		clBKG.pixelInset = _bkgRect;
		
		for (xx=0;xx<_cacheList.Length;xx++) {
			if (_cacheList[xx]!=null && _cacheList[xx].listItemObj ) {
				// Items stack downward; with the default height 40 and margin 4 the step is 44, so
				// the third placed item sits DPIScale(88) plus DPIScale(24) below the top. Null
				// slots take no position.
				Vector3 _tmpPos = new Vector3(-0.5f*_w + cacheListItemMargin + DPITester.DPIScale(cacheListItemHeight - cacheListItemMargin),-(DPITester.DPIScale(_h * xp ) + DPITester.DPIScale (cacheListItemMargin + cacheListItemHeight *0.5f)),1);
				Vector2 _tmpText = new Vector2(_w - 2.0f * cacheListItemMargin,cacheListItemHeight);
				Vector2 _tmpIco = new Vector2(cacheListItemHeight - cacheListItemMargin,cacheListItemHeight*0.5f);
				float _iSiz = cacheListItemHeight - 2.0f * cacheListItemMargin;
				_cacheList[xx].listItemObj.GetComponent<pin_script>()._init(_tmpPos,_cacheList[xx].project_name,true,new Vector2(_iSiz,_iSiz),ELayout.Horizontal, _tmpText,_tmpIco);
				xp++;
			}
		}
		// Total list height, used by Update to clamp drag scrolling.
		_clMaxDrag = DPITester.DPIScale( xp * _h + cacheListItemMargin);
	}
	
	public float cacheListItemMargin = 4;
	public float cacheListItemHeight = 40;
	/// <summary>
	/// Waits until the end of the frame, then clears every selection and hides the trash button.
	/// </summary>
	public IEnumerator DeselectCacheList() {
		yield return new WaitForEndOfFrame();
		if (_cacheList!=null)
		for (int xx=0;xx<_cacheList.Length;xx++) {
			if (_cacheList[xx] != null && _cacheList[xx].selected) _cacheList[xx].ToggleSelected();
		}
		_cacheListSelections = 0;
		_trashButton.SetActive(false);
	}
	
	public float maxCecheListDrag;
	public GUITexture clBKG;
	public float maxCLWidth = 400;
	float _clShownPx = 0;
	/// <summary>
	/// Off-screen x used as the slide target when the list is hidden; _clPx holds the current
	/// target.
	/// </summary>
	float _clHiddenPx = -1;
	float _clPx = -1;
	
	bool _clHideAfter = false;
	
	public float _clMaxDrag = 0;
	
	public float hiderSpeed = 10;
	bool _ESC_Pressed;
	bool _MENU_Pressed;
	float _clInitialOffset;
	float _clInitialTouch;
	int _clLastTC = 0;
	public float _clClampedDest;
	cacheListItem[] _cacheList;
	/// <summary>
	/// When the index is unchanged it only realigns and optionally slides the list in. Otherwise it
	/// rebuilds from projects_list.bj, one item per entry whose key parses as an int; the array is
	/// sized for all keys, so skipped entries leave null slots at the end. _cacheChanged is cleared
	/// only when a non-empty index was built, so a missing or empty index is read again on every
	/// call.
	/// </summary>
	public void InitializeCacheList(bool doShow) {
		if (Application.isWebPlayer) return;
		if (!_cacheChanged) {
			RealignCacheList(doShow);
			if (doShow) {
				_clPx = _clShownPx;
				_clHideAfter = false;
			}
			_cacheListInitialised = true;
			return;
		} else {
			_cacheListInitialised = false;
			ClearCacheList();
			json _jList = LoadProjectsJSON();
			if (cacheListMenu && listItemPrefab && _jList!=null && _jList.length()>0) {			
				_cacheList = new cacheListItem[_jList.length()];
				int xx = 0;
				bool _any = false;
				float _h = cacheListItemHeight + cacheListItemMargin;
				float _w = Mathf.Min(Screen.width,DPITester.DPIScale(maxCLWidth));
				
				_clShownPx = -(Screen.width - _w)*0.5f / Screen.width;
				
				Vector3 _clPos = cacheListMenu.transform.position;
				// The menu is placed at the top before items are added beneath it.
				_clPos.y = 1;
				cacheListMenu.transform.position = _clPos;
				
				Rect _bkgRect = clBKG.pixelInset;
				_bkgRect.height = Screen.height;
				_bkgRect.width = _w;
				_bkgRect.x = -_w / 2;
				_bkgRect.y = -Screen.height;
				clBKG.pixelInset = _bkgRect;
				
				
				for (int x=0;x<_jList.length();x++) {
					string _kstr = _jList._getKey(x);
					int _idVal = toIntDef(_kstr,-1);
					json _obj = _jList._get(_kstr);
					if (_obj!=null && _idVal!=-1) {
						_cacheListInitialised = true;
						_any = true;
						GameObject _clItem = (GameObject) Instantiate(listItemPrefab,Vector3.zero,Quaternion.identity);					
						_clItem.transform.parent = cacheListButtonDrager.transform;
						Vector3 _tmpPos = new Vector3(-0.5f*_w + cacheListItemMargin + DPITester.DPIScale(cacheListItemHeight - cacheListItemMargin),-(DPITester.DPIScale(_h * xx ) + DPITester.DPIScale (cacheListItemMargin + cacheListItemHeight *0.5f)),1);
						Vector2 _tmpText = new Vector2(_w - 2 * cacheListItemMargin,cacheListItemHeight);
						Vector2 _tmpIco = new Vector2(cacheListItemHeight-cacheListItemMargin,cacheListItemHeight*0.5f);
						float _iSiz = cacheListItemHeight - 2.0f * cacheListItemMargin;
						_clItem.GetComponent<pin_script>()._init(_tmpPos,_obj._get("name").toString(),true,new Vector2(_iSiz,_iSiz),ELayout.Horizontal, _tmpText,_tmpIco);
						
						_cacheList[xx] = new cacheListItem();
						_cacheList[xx].ID = _idVal;
						_cacheList[xx].listItemObj = _clItem;	
						
						_cacheList[xx].project_file = _obj._get("project_file").toString();
						_cacheList[xx].project_name = _obj._get("name").toString();
						
						xx ++;
						
						// Previews are read from the local images cache at full size.
						StartCoroutine(LoadTextureIntoGUIImage(_clItem.GetComponent<pin_script>().image,"file:///" + Application.persistentDataPath + "/images/" + _obj._get("preview").toString(), 0));
						
					}
				}
				_clMaxDrag = DPITester.DPIScale(xx * _h + cacheListItemMargin);
				if (doShow) {
					_clPx = _clShownPx;
					_clHideAfter = false;
				}
				_cacheChanged = false;
				Resources.UnloadUnusedAssets();
			}
		}
	}
	
	/// <summary>
	/// Handles a long press: in VR it toggles distortion correction; in list mode it toggles
	/// selection of the item under lastRecordedTouch, or returns to view when no item is hit;
	/// otherwise it broadcasts OnDoubleClick to this object and its children.
	/// </summary>
	public bool DoTouchHold() {
		bool tret = false;
		Debug.Log("fingerholded...");
		int xx = 0;
		if (GvrViewer.HasInstance () && GvrViewer.Instance.VRModeEnabled) {
			GvrViewer.Instance.DistortionCorrectionEnabled = !GvrViewer.Instance.DistortionCorrectionEnabled;
		} else if (_viewMode==cubeViewerMode.cvm_cacheList) {
			bool _already = false;
			if (_cacheList!=null)
				for (xx=0;xx<_cacheList.Length;xx++)
				if (_cacheList[xx]!=null) {
					if (_cacheList[xx].CheckClick(lastRecordedTouch)) {
						_already = true;
						break;
					}
				}
			if (_already) {
				_cacheList[xx].ToggleSelected();
				if (_cacheList[xx].selected) _cacheListSelections ++; else _cacheListSelections --;
				_trashButton.SetActive(_cacheListSelections>0);
			
			} else StartCoroutine(ChangeModeTo(cubeViewerMode.cvm_view));
		} else BroadcastMessage("OnDoubleClick",0);
		return tret;
	}
	
	/// <summary>
	/// Deletes the selected projects and every cached image no remaining project refers to. The
	/// index file is deleted first and each kept project is re-saved through SaveProjectJSON, which
	/// rebuilds the index from those alone. The logo, the six faces and the preview of each kept
	/// cube are recorded by name, and any file in images whose name is not recorded is removed. The
	/// list is then rebuilt without being shown.
	/// </summary>
	public void RunTrasher() {
		int xx = 0;
		Hashtable _imagesInUse = new Hashtable();
		if (System.IO.File.Exists (Application.persistentDataPath +"/projects_list.bj")) System.IO.File.Delete(Application.persistentDataPath +"/projects_list.bj");
		for (xx=0; xx< _cacheList.Length;xx++) 
			if (_cacheList[xx]!=null && System.IO.File.Exists (Application.persistentDataPath +"/projects/" + _cacheList[xx].project_file)) {
				string fname = Application.persistentDataPath +"/projects/" + _cacheList[xx].project_file;
				if (_cacheList[xx].selected) System.IO.File.Delete(fname); else {
					WWW _www = new WWW("file:///"+fname);
					do { } while (!_www.isDone);
					json _json = json.fromString(_www.text);
					_www.Dispose();
					_www = null;
					SaveProjectJSON(_json);
					if (!_json._get("main")._get("logo").isNull()) _imagesInUse[_json._get("main")._get("logo").toString()] = 1;
					int _cubCs = _json._get("main")._get("cube_count").toIntDef(0);
					for (int y=0;y<_cubCs;y++) {
						json _cubObj = _json._get("cubes")._get(y);
						_imagesInUse[_cubObj._get("face_0").toString()] = 1;
						_imagesInUse[_cubObj._get("face_1").toString()] = 1;
						_imagesInUse[_cubObj._get("face_2").toString()] = 1;
						_imagesInUse[_cubObj._get("face_3").toString()] = 1;
						_imagesInUse[_cubObj._get("face_4").toString()] = 1;
						_imagesInUse[_cubObj._get("face_5").toString()] = 1;
						_imagesInUse[_cubObj._get("preview").toString()] = 1;
						_cubObj = null;
					}
					_json = null;
				}
			}
		System.IO.DirectoryInfo imagesDir = new System.IO.DirectoryInfo (Application.persistentDataPath +"/images/");
		var _fis = imagesDir.GetFiles();
		for (int x=0;x<_fis.Length;x++) {
			string fname = Application.persistentDataPath +"/images/" + _fis[x].Name;
			string _tn = System.IO.Path.GetFileName(_fis[x].ToString());
			if (!_imagesInUse.ContainsKey(_tn)) System.IO.File.Delete(fname);
		}
		_imagesInUse.Clear();
		ClearCacheList();
		InitializeCacheList(false);
	}
	
	/// <summary>
	/// Handles a tap at lastRecordedTouch. In list mode it runs the trash button when selections
	/// exist, toggles items while selecting, and otherwise opens the tapped project from its local
	/// file. In the other modes it tests the logo, the button panel and then the link pins.
	/// </summary>
	public void DoClick() {
		Debug.Log("fingerclicked...");
		int xx = 0;
		if (_viewMode==cubeViewerMode.cvm_cacheList && _cacheList != null)
		{
			if (_cacheListSelections > 0 && _trashButton.GetComponent<GUITexture>().HitTest(lastRecordedTouch)) {
				RunTrasher();
				_trashButton.SetActive(false);
				_cacheListSelections = 0;
			} else {
				bool _already = false;
				for (xx=0;xx<_cacheList.Length;xx++)
					if (_cacheList[xx]!=null) {
						if (_cacheList[xx].CheckClick(lastRecordedTouch)) {
							_already = true;
							break;
						}
					}
				if (_already) {
					if (_cacheListSelections > 0) {
						_cacheList[xx].ToggleSelected();
						if (_cacheList[xx].selected) _cacheListSelections ++; else _cacheListSelections --;
						_trashButton.SetActive(_cacheListSelections>0);
					
					} else {
						StartCoroutine(ChangeModeTo(cubeViewerMode.cvm_view));
						resourceID = _cacheList[xx].ID;
						StartCoroutine(GetJSON(_cacheList[xx].project_file));
						ApplyCube(-1);
						StartCoroutine(BkgCaching());
					}
				}
			}
			return;	
		}
		
		///Processing of 2D AND 3D objects
	
		if (!string.IsNullOrEmpty(logoURL) && logoObject.activeSelf) 
			if (logoObject.GetComponent<GUITexture>().HitTest(lastRecordedTouch)) {
				if (Application.isWebPlayer) {
					// For the web player the URL is escaped for a single-quoted JavaScript string:
					// backslashes and quotes are escaped and line breaks dropped before
					// window.open.
					string _jsURL = logoURL.Replace("\\","\\\\").Replace("'","\\'").Replace("\n","").Replace("\r","");
					Application.ExternalEval("window.open('"+_jsURL+"','_blank')");
				} else Application.OpenURL(logoURL);
		}
		
		int _clicked = -1;
		
		if (buttonsManager) {
			// checkClick returns a cube index of zero or more to load, otherwise a negated button
			// id; it is negated here to compare with EButtID and negated back afterwards.
			_clicked = buttonsManager.GetComponent<cubeButtons>().checkClick(lastRecordedTouch);
			if (_clicked >= 0) {
				StartCoroutine(ChangeModeTo(cubeViewerMode.cvm_view));
				ApplyCube(_clicked);
			} else {
				_clicked *= -1;
				if (_clicked == (int)EButtID.ebi_qr) {
					buttonsManager.GetComponent<cubeButtons>().Hidden = true;
					StartCoroutine(ChangeModeTo(cubeViewerMode.cvm_scan));
				} else if (_clicked == (int)EButtID.ebi_list) {
					buttonsManager.GetComponent<cubeButtons>().Hidden = true;
					StartCoroutine(ChangeModeTo(cubeViewerMode.cvm_cacheList));
					InitializeCacheList(true);
				} else if (_clicked == (int)EButtID.ebi_gyro) {
					if (Camera.main.gameObject.GetComponent<GvrHead>()) {
						Camera.main.gameObject.GetComponent<GvrHead>().trackRotation = !Camera.main.gameObject.GetComponent<GvrHead>().trackRotation;
					} else {
						MouseOrbit.ToggleGyro();
					}
					buttonsManager.GetComponent<cubeButtons>().Hidden = true;
				}
				  else if (_clicked == (int)EButtID.ebi_vr) {
					if (GvrViewer.HasInstance ()) {
						GvrViewer.Instance.VRModeEnabled = !GvrViewer.Instance.VRModeEnabled;
						buttonsManager.GetComponent<cubeButtons>().Hidden = true;
						if (Camera.main.gameObject.GetComponent<GvrHead>()) Camera.main.gameObject.GetComponent<GvrHead>().trackRotation = GvrViewer.Instance.VRModeEnabled;
						if (stereo_cursor)
						if (GvrViewer.Instance.VRModeEnabled)
							stereo_cursor.SetProgress(0.5f);
						else
							stereo_cursor.SetProgress(0);
					} else if (AnaglyphizerJ._instance) {
						AnaglyphizerJ._instance.ToggleStereo();
						buttonsManager.GetComponent<cubeButtons>().Hidden = true;
						if (AnaglyphizerJ._instance.stereoMode!=EStereoMode.smAnaglyph) {
							if (logoObject) {
								if (AnaglyphizerJ._instance.anaglyph_active) {
									// The logo x is halved when stereo turns on and doubled when
									// it turns off, matching the half-width layout in Update.
									float _tmpX = logoObject.GetComponent<GUITexture>().pixelInset.x /2;
									Rect _pi3 = logoObject.GetComponent<GUITexture>().pixelInset;
									_pi3.x = _tmpX;
									logoObject.GetComponent<GUITexture>().pixelInset = _pi3;
								} else {
									float _tmpX =logoObject.GetComponent<GUITexture>().pixelInset.x * 2;
									Rect _pi3 = logoObject.GetComponent<GUITexture>().pixelInset;
									_pi3.x = _tmpX;
									logoObject.GetComponent<GUITexture>().pixelInset = _pi3;
								}
							} 
							// The title is centred for side-by-side stereo and returns to the top
							// left when stereo ends.
							if (titleObject)
								if (AnaglyphizerJ._instance.anaglyph_active) {
								titleObject.GetComponent<GUIText>().anchor = TextAnchor.UpperCenter ;
								float _tmpX = 0.5f;
								Vector3 _pi3 = titleObject.transform.localPosition;
								_pi3.x = _tmpX;
								titleObject.transform.localPosition = _pi3;
							} else {
								titleObject.GetComponent<GUIText>().anchor = TextAnchor.UpperLeft ;
								float _tmpX = 0.01f;
								Vector3 _pi3 = titleObject.transform.localPosition;
								_pi3.x = _tmpX;
								titleObject.transform.localPosition = _pi3;								
							}
						}
					}
				} else if (_clicked == (int)EButtID.ebi_exit) {
					if (Application.isPlaying && !Application.isEditor && !Application.isWebPlayer) {
						workCounter++;			
						quiting = true;
						DisableAllLinks();
						if (buttonsManager) {
							buttonsManager.GetComponent<cubeButtons>().Hidden = true;
							buttonsManager.GetComponent<cubeButtons>().Clear(0);
						}
						if (QRReader) {
							Destroy(QRReader);
							QRReader = null;
						}
					}
					
				}
				_clicked *= -1;
			}
		}
		
		// The raycast within 20 units catches 3D pins, while 2D pins test the screen point
		// themselves. Links are checked only when _clicked is -1 after its sign is restored, and
		// the first pin hit wins.
		Ray _tmpRay = Camera.main.ScreenPointToRay(lastRecordedTouch);			
		RaycastHit _tmpRayHit = new RaycastHit();
		bool _anyRayHit = Physics.Raycast(_tmpRay,out _tmpRayHit,20);
		
				
			if (_clicked==-1 && resLinks!=null)
			for (xx=0;xx<resLinks.Length;xx++) {
				if (resLinks[xx]!=null && resLinks[xx].dispObject && resLinks[xx].dispObject.activeSelf )
					if ( 
							( 
								( 
									_anyRayHit 
									&& _tmpRayHit.collider.GetComponent<pin3d_script>()!=null 
									&& resLinks[xx].dispObject == _tmpRayHit.collider.gameObject ) 
							|| (resLinks[xx].dispObject.GetComponent<pin_script>()!=null && resLinks[xx].dispObject.GetComponent<pin_script>().checkClick(lastRecordedTouch)) 
							|| (resLinks[xx].dispObject.GetComponent<pin3d_script>()!=null && resLinks[xx].dispObject.GetComponent<pin3d_script>().checkClick())
						)) {
						StartCoroutine(ChangeModeTo(cubeViewerMode.cvm_view));
						ApplyCube(resLinks[xx].to);
						break;
					}
			}			
	}
	
	/// <summary>
	/// Runs gaze selection in stereo or VR, turns touch or mouse gestures into DoClick and
	/// DoTouchHold calls, syncs VR state, and sets cacheListUnderFinger for the next Update.
	/// </summary>
	public void LateUpdate() {
		if (Application.platform == RuntimePlatform.Android || Application.isEditor)
			if (resLinks!=null && stare_marker) {
				Vector3 _center = new Vector3(Screen.width / 2, Screen.height / 2, 0);
				int xx = 0;
				bool _looking = false;
				// Gaze is tested only in anaglyph or VR mode, at the centre of the screen.
				if ((AnaglyphizerJ._instance && AnaglyphizerJ._instance.anaglyph_active) || (GvrViewer.HasInstance() && GvrViewer.Instance.VRModeEnabled)) {
					for (xx=0;xx<resLinks.Length;xx++)
						if (resLinks[xx]!=null && resLinks[xx].dispObject && resLinks[xx].dispObject.activeSelf)
							if ((resLinks[xx].dispObject.GetComponent<pin_script>()!=null && resLinks[xx].dispObject.GetComponent<pin_script>().checkClick(_center))
								|| (resLinks[xx].dispObject.GetComponent<pin3d_script>()!=null && resLinks[xx].dispObject.GetComponent<pin3d_script>().checkOver())) {
								_looking = true;
								break;
							}
				}
				screenspace _stare = stare_marker.GetComponent<screenspace>();
				if (_looking) {
					// A different pin restarts the timer, a steady gaze shows progress, and after
					// StareHoldSecs the link is followed and the gaze reset.
					if (xx != looking_at_link) {
						looking_at_link = xx;
						stareStartTime = Time.realtimeSinceStartup;
					} else if (Time.realtimeSinceStartup - stareStartTime <= StareHoldSecs) {
						// With StareHoldSecs 5: after 1 s progress is 0.04, after 2.5 s 0.4, after
						// 5 s 1; the first 0.83 s shows nothing.
						float _stareProgress = Mathf.Clamp01((Time.realtimeSinceStartup - stareStartTime) / StareHoldSecs * 1.2f - 0.2f);
						_stare.ColLerp = _stareProgress;
						_stare._vis = true;
						_stare.SetProgress(_stareProgress);
					} else {
						_stare.ColLerp = 0;
						_stare._vis = false;
						_stare.SetProgress(0);
						StartCoroutine(ChangeModeTo(cubeViewerMode.cvm_view));
						ApplyCube(resLinks[looking_at_link].to);
						looking_at_link = -1;
					}
				} else {
					looking_at_link = -1;
					_stare.ColLerp = 0;
					_stare._vis = false;
					_stare.SetProgress(0);
				}
			}
		
		if (Application.platform == RuntimePlatform.Android) {
			if (touch_marker) {
				bool _held = Time.realtimeSinceStartup - touchStartTime > TouchHoldSecs;
				bool _still = (clickStartPos - lastRecordedTouch).magnitude < touchClickTolerance;
				screenspace _touch = touch_marker.GetComponent<screenspace>();
				if (touchLanded && !_held && _still) {
					// The touch ring uses the same formula with TouchHoldSecs.
					float _touchProgress = Mathf.Clamp01((Time.realtimeSinceStartup - touchStartTime) / TouchHoldSecs * 1.2f - 0.2f);
					_touch.ColLerp = _touchProgress;
					_touch._vis = true;
					_touch.SetProgress(_touchProgress);
				} else {
					_touch.ColLerp = 0;
					_touch._vis = false;
					_touch.SetProgress(0);
				}
			}
			// First finger down records the start; held past TouchHoldSecs within tolerance calls
			// DoTouchHold once and clears touchLanded; lifting within tolerance calls DoClick;
			// movement updates lastRecordedTouch; any other change in finger count cancels the
			// gesture.
			if (Input.touchCount == 1 && lastTouchCount == 0) {
				touchLanded = true;
				lastRecordedTouch = clickStartPos = Input.GetTouch(0).position;
				touchStartTime = Time.realtimeSinceStartup;
			} else if (touchLanded && Time.realtimeSinceStartup - touchStartTime > TouchHoldSecs) {
				if ((clickStartPos - lastRecordedTouch).magnitude < touchClickTolerance && lastTouchCount == 1) {
					Debug.Log("touch holded: " + (Time.realtimeSinceStartup - touchStartTime));
					touchLanded = false;
					DoTouchHold();
				}
			} else if (Input.touchCount == 0 && touchLanded) {
				touchLanded = false;
				if ((clickStartPos - lastRecordedTouch).magnitude < touchClickTolerance && lastTouchCount == 1) DoClick();
			} else if (Input.touchCount == lastTouchCount && touchLanded) lastRecordedTouch = Input.GetTouch(0).position; else touchLanded = false;
			lastTouchCount = Input.touchCount;
		} else if (Input.GetMouseButtonDown(0)) {
			lastRecordedTouch = clickStartPos = Input.mousePosition;
			touchStartTime = Time.realtimeSinceStartup;
		} else if (Input.GetMouseButton(0) && Time.realtimeSinceStartup - touchStartTime > TouchHoldSecs) {
			if ((clickStartPos - lastRecordedTouch).magnitude < touchClickTolerance) {
				Debug.Log("touch holded: " + (Time.realtimeSinceStartup - touchStartTime));
				DoTouchHold();
				clickStartPos.Set(0, 0);
			}
		} else if (Input.GetMouseButtonUp(0)) {
			if ((clickStartPos - lastRecordedTouch).magnitude < touchClickTolerance) DoClick();
		} else lastRecordedTouch = Input.mousePosition;
		
		if (GvrViewer.HasInstance() && wasGVREnabled != GvrViewer.Instance.VRModeEnabled) {
			wasGVREnabled = GvrViewer.Instance.VRModeEnabled;
			if (Camera.main.gameObject.GetComponent<GvrHead>()) Camera.main.gameObject.GetComponent<GvrHead>().trackRotation = wasGVREnabled;
			buttonsManager.GetComponent<cubeButtons>().Hidden = true;
			buttonsManager.GetComponent<cubeButtons>().SetButtonState(EButtID.ebi_gyro, wasGVREnabled ? 1 : 0);
			buttonsManager.GetComponent<cubeButtons>().SetButtonState(EButtID.ebi_vr, wasGVREnabled ? 1 : 0);
			if (vrCursor) vrCursor.SetActive(wasGVREnabled);
		}
		
		// Read by Update's drag handling on the next frame.
		cacheListUnderFinger = _viewMode == cubeViewerMode.cvm_cacheList && clBKG.HitTest(lastRecordedTouch);
	}
	
	/// <summary>
	/// Shows progress through ProgressObj when present; otherwise a bar is drawn only while
	/// download_progress is above zero, and a value of 3.5 fills 3.5 / 6 of the width less 20
	/// pixels.
	/// </summary>
	public void OnGUI() {
		if (quiting) return;
		if (gui_skin) GUI.skin = gui_skin;
		float _progress = download_progress / 6f;
		if (ProgressObj) ProgressObj.GetComponent<screenspace>().SetProgress(_progress);
		else if (download_progress > 0) {
			int _barWidth = (int)((Screen.width - 20) * _progress);
			GUI.DrawTextureWithTexCoords(new Rect(10, Screen.height - 20, _barWidth, 10), progressBarTexture, new Rect(0, 0, 1, 1));
		}
		
		// Links without a pin object become GUI buttons at their projected screen point, y flipped
		// for GUI space; size 30 at (500, 300) on a 1080 pixel high screen gives Rect(485, 765,
		// 30, 30).
		for (int xx=0;xx<linksCount;xx++)
			if (resLinks!=null && resLinks[xx]!=null && resLinks[xx].from == currentCube && resLinks[xx].dispObject == null) {
				Vector3 _sp = Camera.main.WorldToScreenPoint(resLinks[xx].pos);
				if (_sp.z >= 0 && _sp.x > 0 && _sp.x < Screen.width && _sp.y > 0 && _sp.y < Screen.height
					&& GUI.Button(new Rect(_sp.x - linkButtonSize * 0.5f, Screen.height - (_sp.y + linkButtonSize * 0.5f), linkButtonSize, linkButtonSize), new GUIContent(resLinks[xx].toName, linkTexture), "link_button"))
					ApplyCube(resLinks[xx].to);
			}
	}
	
	[System.NonSerialized]
	public static bool cacheListUnderFinger = false;
	
	public System.Collections.Hashtable launchParams = new System.Collections.Hashtable();
	public string paramsString = "";
	
	bool hadNoneQR;
	
	/// <summary>
	/// Polled each Update in scan mode; true means leave scanning. With a code visible it plays the
	/// scan sound and accepts the code only after a frame without one and only when it has a
	/// request parameter. A failed int.TryParse sets resourceID to 0, and updateNow is set only
	/// when the id changed, so scanning the current project just returns to view.
	/// </summary>
	public bool ReStart() {
		if (QRReader!=null && QRReader.GetComponent<CameraImageAccess>()!=null) {
			if (QRReader.GetComponent<CameraImageAccess>().HasSomething()) {
				if (gameObject.GetComponent<AudioSource>() && ScanSound)
					gameObject.GetComponent<AudioSource>().PlayOneShot(ScanSound);
				if (hadNoneQR) {
					
					paramsString = QRReader.GetComponent<CameraImageAccess>().GetText().ToString();
					ParseParamsString();
					int _st = resourceID;
					
					if (launchParams.ContainsKey("request")) int.TryParse(launchParams["request"].ToString(),out resourceID); else return false;
					if (resourceID != _st) updateNow = hadNoneQR;
					return hadNoneQR;
				} else return false;
			} else {
				hadNoneQR = true;
				return false;
			}
		} 
		return true;
	}

	public bool serverReachable = true;
	
	/// <summary>
	/// Splits the text after the last '?' into pairs on '&amp;' and each pair at its first '=';
	/// "...?rid=12&amp;afs=x" gives rid "12" and afs "x". Pieces without '=' are skipped, a
	/// repeated key makes Hashtable.Add throw, and text without '?' leaves the table empty.
	/// </summary>
	public void ParseParamsString() {
		launchParams.Clear();
		
		
		int xx = paramsString.LastIndexOf("?");
		if (xx!=-1) {
			string _key;
			string _remaining;
			_remaining = paramsString.Substring(xx+1);
			print("found params: "+_remaining);
			
			while (_remaining.Length>0) {
				xx = _remaining.IndexOf("&");
				if (xx==-1) {
					_key = _remaining;
					_remaining = "";					
				} else {
					_key = _remaining.Substring(0,xx);
					_remaining = _remaining.Substring(xx+1);
				}
				xx = _key.IndexOf("=");
				
				if (xx == -1) {
				} else {
					launchParams.Add(_key.Substring(0,xx),_key.Substring(xx+1));
				}
			}
			
		}
	}
	
	/// <summary>
	/// Reads the data URI of the launching Android intent; any exception, including an intent
	/// without data, leaves an empty string, and _link_launched becomes true only on success.
	/// </summary>
	public void GetStartupParams() {
		launchParams = new System.Collections.Hashtable();
		Debug.Log ("ANDROID PARAMS PARSER");
		try {
			AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaObject intent = currentActivity.Call<AndroidJavaObject>("getIntent");
			AndroidJavaObject data = intent.Call<AndroidJavaObject>("getData");
			paramsString = data.Call<string>("toString").ToString();
			_link_launched = true;
			Debug.Log("paramsString: "+paramsString);
			
		} catch (System.Exception ex) {
			Debug.Log("no uri to parse, ex: "+ex.Message);
			paramsString = "";
		}
		Debug.Log("found params string: "+paramsString);
		ParseParamsString();
	}
	
	public GameObject listItemPrefab;
	public GameObject cacheListButtonDrager;
	
	[System.NonSerialized]
	public static bool _cacheListInitialised = false;
	
#pragma warning disable 414
	public float linkVRDistance = 4;
	public GameObject vrCursor;
#pragma warning restore 414

	/// <summary>
	/// Launch keys are tried in the order rid, request, erid, erequest, and only the first present
	/// sets resourceID.
	/// </summary>
	public IEnumerator Start() {
		GetStartupParams();
		if (launchParams.ContainsKey("rid")) int.TryParse(launchParams["rid"].ToString(),out resourceID); else
			if (launchParams.ContainsKey("request")) int.TryParse(launchParams["request"].ToString(),out resourceID); else
				if (launchParams.ContainsKey("erid")) {
					int.TryParse(launchParams["erid"].ToString(),out resourceID);
					silentRaquests = true;
				} else
				if (launchParams.ContainsKey("erequest")) {
					int.TryParse(launchParams["erequest"].ToString(),out resourceID);
					silentRaquests = true;
				}
		if (launchParams.ContainsKey("editmode")) silentRaquests = true;
		
		if (launchParams.ContainsKey("afs")) {
			altFileServer = launchParams["afs"].ToString();
			silentRaquests = true;
		}
		
		// With DPI 320, dpiMult is about 1.26 and linkButtonSize is 320 / 25.4 * 5, about 63,
		// truncated to 62 pixels.
		if (Screen.dpi > 0) {
			dpiMult = Screen.dpi / 254.0f;
			maxLogoSize *= dpiMult;
			linkButtonSize = (int) (Screen.dpi / 25.4f * butMM);
		}

		// Starts dark so the first cube fades in through _ApplyCube.
		RenderSettings.ambientLight = Color.black;
		Debug.Log("checking server connection...");
		WWW _wtest = default(WWW);
		// The server check polls once a second; the web player skips it.
		if (Application.isWebPlayer) serverReachable = true; else {
			_wtest = new WWW(serverURL);
			while (!_wtest.isDone) yield return new WaitForSeconds(1.0f);
			serverReachable = string.IsNullOrEmpty(_wtest.error);
		}
		
		if (!serverReachable) Debug.LogError("server connection error: "+_wtest.error);
		
		// Offline the cache list is shown at once; online the project loads, background caching
		// starts and the list is prepared hidden.
		if (!serverReachable || Application.internetReachability == NetworkReachability.NotReachable) {
			Debug.LogError("no network or server found!");
			
				hasNetwork = false;
				buttonsManager.GetComponent<cubeButtons>().Hidden = true;
				StartCoroutine(ChangeModeTo(cubeViewerMode.cvm_cacheList));
				InitializeCacheList(true);
		} else {
			Debug.Log("connection ok");
			StartCoroutine(GetJSON(""));
			StartCoroutine(BkgCaching());
			InitializeCacheList(false);
		}
		print("init done");


		Camera.main.useOcclusionCulling = false;
		// The click tolerance is converted to DPI-scaled pixels here, after setup.
		touchClickTolerance = DPITester.DPIScale(touchClickTolerance);
	}
	
	
	/// <summary>
	/// Eases dim_val toward _fadeTo with the direction fixed at the start, snapping once within
	/// 0.01, and applies it to the ambient light; fading to 1 from 0.995 snaps at once. A newer
	/// workCounter value stops it.
	/// </summary>
	public IEnumerator DoFade(float _fadeTo) {
		workCounter++;
		int currentWC = workCounter;
		bool _fadeDir = _fadeTo < dim_val;
		
		while (_fadeDir && dim_val > _fadeTo || !_fadeDir && dim_val < _fadeTo) {			
			dim_val = Mathf.Lerp(dim_val,_fadeTo,dimmerSpeed * Time.deltaTime);
			float _fadeLeft = !_fadeDir ?  _fadeTo - dim_val :  dim_val - _fadeTo; 
			if (_fadeLeft <0.01f) dim_val = _fadeTo;
			RenderSettings.ambientLight = new Color(dim_val,dim_val,dim_val,1);
			if (currentWC!=workCounter) yield break;
			yield return new WaitForFixedUpdate();
		}
	}
	
	/// <summary>
	/// Once a project is loaded, downloads each cube's six faces and preview not yet in images, one
	/// at a time, pausing while a foreground load runs and stopping when quitting. Names are queued
	/// seven per cube, so three cubes give 21.
	/// </summary>
	public IEnumerator BkgCaching() {
		while (daJSON==null && !quiting) yield return new WaitForFixedUpdate();
		if (daJSON!=null) {
			int _cc = daJSON._get("main")._get("cube_count").toIntDef(0);
			if (_cc>0) {
				WWW www = null;
				UnityScript.Lang.Array _arr = new UnityScript.Lang.Array();
				int xx;
				xx = 0;
				while (xx < _cc) {
					json _cube = daJSON._get("cubes")._get(xx);
					if (_cube != null) {
						_arr.Push(_cube._get("face_0").toString());
						_arr.Push(_cube._get("face_1").toString());
						_arr.Push(_cube._get("face_2").toString());
						_arr.Push(_cube._get("face_3").toString());
						_arr.Push(_cube._get("face_4").toString());
						_arr.Push(_cube._get("face_5").toString());
						_arr.Push(_cube._get("preview").toString());
					}
					xx++;
				}
				xx = 0;
				while (xx < _arr.length && !quiting) {
					while (_priorityDownload>0) yield return new WaitForFixedUpdate();
					string _str = _arr[xx].ToString();
					string _local = Application.persistentDataPath + "/images/" + _str;
					if (!System.IO.File.Exists(_local)) {
						www = new WWW(_CheckTextureInCache(_str));
						while (!www.isDone && !quiting) yield return new WaitForFixedUpdate();
						if (writerIco) writerIco.SetActive(true);
						yield return new WaitForFixedUpdate();
						if (string.IsNullOrEmpty(www.error)) SaveWWWTextureToCache(www,_str);
						if (writerIco) writerIco.SetActive(false);
						yield return new WaitForFixedUpdate();
						www.Dispose();
						Resources.UnloadUnusedAssets();
					}
					xx++;
				}
				_arr.Clear();
			}
		}
	}
	
	/// <summary>
	/// Loads a project description from projects/localJSON when that file exists, otherwise from
	/// the server with resourceID and a platform tag. It then publishes daJSON, builds resMap and
	/// link pins, loads the logo, saves the project, loads the default cube and fills the cube
	/// buttons.
	/// </summary>
	public IEnumerator GetJSON(string localJSON) {
		_priorityDownload = 0;
		if (daJSON!=null) daJSON = null;
		if (resLinks!=null)
			for (int x=0;x<resLinks.Length;x++)
				if (resLinks[x]!=null && resLinks[x].dispObject) {
					Destroy(resLinks[x].dispObject);
					resLinks[x].dispObject = null;
				}
		if (Application.internetReachability == NetworkReachability.NotReachable || !serverReachable) {
			// Without network the project's own cached file is tried when no name was given.
			if (string.IsNullOrEmpty(localJSON)) localJSON = "proj_"+resourceID+".txt";
		}
				
		string daURL = Application.persistentDataPath + "/projects/" + localJSON;
		if (string.IsNullOrEmpty(localJSON) || !System.IO.File.Exists (daURL)) {
			daURL = serverURL + resourceURL + resourceID;
			if (silentRaquests) daURL += "&editmode=1";
			if (Application.platform == RuntimePlatform.Android) 
				daURL += "&platform=a"; else
			if (Application.isWebPlayer) daURL += "&platform=w";
		} else daURL = "file:///"+daURL;
		
		WWW www = new WWW(daURL);
		yield return www; 
		
		// A failed request switches to list mode; an error key in the reply clears daJSON and
		// stops.
		if (!string.IsNullOrEmpty(www.error)) {
			Debug.LogError("unreachable resource: " +www.error);
			hasNetwork = false;
			buttonsManager.GetComponent<cubeButtons>().Hidden = true;
			StartCoroutine(ChangeModeTo(cubeViewerMode.cvm_cacheList));
			yield break;
		}
	
		requestOutput = www.text;
		
			daJSON = json.fromString(requestOutput);
		
		if (daJSON.hasKey("error")) {
			Debug.LogError(daJSON._get("error").toString());
			daJSON = null;
			yield break;			
		}
		
		// Marks a foreground load for the rest of this coroutine.
		_priorityDownload++;
		
		
		cubeCount = daJSON._get("main")._get("cube_count").toIntDef(0);
		linksCount = daJSON._get("main")._get("link_count").toIntDef(0);
		projectName = daJSON._get("main")._get("name").toString();
		projectSubName = null;
		defCube = daJSON._get("main")._get("def_cube").toIntDef(-1);
		resMap = new System.Collections.Hashtable();
		if (linksCount == 0) resLinks = null; else 
			resLinks = new resLink[linksCount];
		json cArr = daJSON._get("cubes");
		
		// A cube without a readable id falls back to -x as its key.
		for (int x=0;x<cubeCount;x++) resMap.Add( cArr._get(x)._get("id").toIntDef(-x) , x );
		
		cArr = daJSON._get("links");
		for (int x=0;x<linksCount;x++) {
			json cj = cArr._get(x);
			int _from = cj._get("from").toIntDef(-1);
			int _to = cj._get("to").toIntDef(-1);
			if (resMap.ContainsKey(_from) && 
				resMap.ContainsKey(_to)) 
			{
			 resLinks[x] = new resLink();
			 
			 resLinks[x].from = int.Parse(resMap[_from].ToString());
			 resLinks[x].to = (int) resMap[_to];
			 
			 // JSON px, py, pz map to (-px, pz, -py) and are scaled to radius 10; px 3, py 0, pz 4
			 // gives (-3, 4, 0) and then (-6, 8, 0).
			 resLinks[x].pos.x = -cj._get("px").toIntDef(-1);
			 resLinks[x].pos.y = cj._get("pz").toIntDef(-1);
			 resLinks[x].pos.z = -cj._get("py").toIntDef(-1);
			 resLinks[x].pos = resLinks[x].pos.normalized * 10;
			 
			 resLinks[x].toName = daJSON._get("cubes")._get(resLinks[x].to)._get("name").toString();
			 				
				if (linkVRPrefab) {
					// VR pins sit along the same direction at linkVRDistance instead of radius 10.
					resLinks[x].dispObject = (GameObject) Instantiate(linkVRPrefab,resLinks[x].pos.normalized * linkVRDistance,Quaternion.identity);
					resLinks[x].dispObject.name = resLinks[x].dispObject.name+"_"+resLinks[x].toName;
					resLinks[x].dispObject.transform.parent = display_container.transform;
					resLinks[x].dispObject.GetComponent<pin3d_script>().SetText(resLinks[x].toName);
				} else if (linkPrefabObject) {
					resLinks[x].dispObject = (GameObject) Instantiate(linkPrefabObject,resLinks[x].pos,Quaternion.identity);
					resLinks[x].dispObject.name = resLinks[x].dispObject.name+"_"+resLinks[x].toName;
			 		resLinks[x].dispObject.transform.parent = display_container.transform;
					resLinks[x].dispObject.GetComponent<pin_script>().Initialize(resLinks[x].pos, resLinks[x].toName);
				}
			} else resLinks[x] = null;
		}
		
		json logoFile = (daJSON._get("main")._get("logo"));
		if (logoFile.isNull() || string.IsNullOrEmpty(logoFile.toString()) ) {
			Debug.Log("no logo file");
			logoURL = null;
			logo = null;
			if (logoObject) logoObject.SetActive(false);
		} else {
			string _logoPath = _CheckTextureInCache(logoFile.toString());
			print ("reading logo from: "+_logoPath);
			www = new WWW(_logoPath); 
			yield return www;
			try {
			if (string.IsNullOrEmpty(www.error)) {
				logo = www.textureNonReadable;
				if (!Application.isWebPlayer) 
					SaveWWWTextureToCache(www,logoFile.toString());
					
				if (logoObject) {
					int _w = logo.width;
					int _h = logo.height;
					
					// Logo scale makes width plus height equal the limit; a 512x256 logo with a
					// limit of 256 gets 256 / 768 and becomes 170x85.
					int _przek = _w + _h;
			
					float _mult = 1;
					if (DPITester.GetDPI()==0) _mult = maxWebLogoSize / _przek; else
						_mult = maxLogoSize / _przek;
					_w = (int)(_w * _mult); _h = (int)(_h * _mult);		
						
					Rect _pi = logoObject.GetComponent<GUITexture>().pixelInset;
					_pi.width = _w;
					_pi.height = _h;
					if (AnaglyphizerJ._instance && AnaglyphizerJ._instance.anaglyph_active && AnaglyphizerJ._instance.stereoMode!=EStereoMode.smAnaglyph) {
						// In side-by-side stereo the logo is centred in the left half; otherwise
						// it sits against the right edge with a 5 pixel margin.
						_pi.x = (Screen.width - (_w + DPITester.DPIScale(5)))/2;
					} else {
						_pi.x = Screen.width - (_w + DPITester.DPIScale(5));
					}
					_pi.y = DPITester.DPIScale(5);
					logoObject.GetComponent<GUITexture>().pixelInset = _pi;
					logoObject.GetComponent<GUITexture>().texture = logo;
					logoObject.SetActive(true);
				}
				if (daJSON._get("main")._get("url").isNull()) logoURL =  null; else logoURL = daJSON._get("main")._get("url").toString();
			} else {
				Debug.LogError("invalid or missing logo file");
				logoURL = null;
				logo = null;
				if (logoObject) logoObject.SetActive(false);
			}   
		} catch (System.Exception ex) {
			Debug.LogError("ex!!: invalid or missing logo file");
			logoURL = null;
			logo = null;
			if (logoObject) logoObject.SetActive(false);
		}
		}
		// This ApplyCube increments workCounter, so a load a caller started before daJSON existed
		// is superseded by this one.
		SaveProjectJSON(daJSON);
		ApplyCube(-1);
		if (buttonsManager) {
			cubeButtons _cbut = buttonsManager.GetComponent<cubeButtons>();
			_cbut.Clear(cubeCount);
				// Buttons are added one after another, each AddButton finishing before the next,
				// with previews from the cache or the file server.
				for (int x=0;x<cubeCount;x++) {
					json _cj = daJSON._get("cubes")._get(x);
					string _cname = _cj._get("name").toString();
					string _cprev = _CheckTextureInCache(_cj._get("preview").toString());
					yield return StartCoroutine(_cbut.AddButton(_cname,_cprev,_cj._get("preview").toString()));
				}
		}
		_priorityDownload--;
	}
}
