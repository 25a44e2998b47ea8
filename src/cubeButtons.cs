/*
 * Runs a slide-out panel with a scrollable strip of downloaded image buttons under butDrag and a
 * row of fixed function buttons. Each frame Update resizes the panel and starts
 * PerformHideIfNeeded, which slides the panel and top menu when Hidden or the screen width
 * changes. Update also realigns the function buttons and turns a one-finger drag into a target x
 * for the strip. AddButton fills the first free slot of Buttons, which Clear reallocates, then
 * loads the slot's image and stores it on disk. checkClick maps a screen point to a button, and
 * the static isUnderFinger and hideCounter are shared with other code and with running coroutines.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;
using Boo.Lang.Runtime;
using UnityScript.Lang;

[Serializable]
public class cubeButtons : MonoBehaviour
{
    public GameObject qrButton;
    public GameObject listButton;
    public GameObject gyroButton;
    public GameObject vrButton;
    public GameObject shutdownButton;
    public GameObject offlineIcon;
    public GameObject menuButton;
    /// <summary>
    /// Hidden is the requested state and lastHidden the one last acted on; a slide starts only when
    /// they differ or the screen width changed.
    /// </summary>
    public bool Hidden = true;
    private bool lastHidden = false;
    public GameObject[] Buttons;
    /// <summary>
    /// Heights in unscaled units; PerformHideIfNeeded scales them and divides by Screen.height to
    /// get a local y.
    /// </summary>
    public float hiddenPos = 24;
    public float shownPos = 200;
    private float destPos;
    public float hiderSpeed = 5;
    public float functionButtonSize = 64;
    public Vector2 functionButtonOffset = new Vector2(5, 5);
    public float buttonImageSize = 128;
    public Vector2 buttonOffset = new Vector2(5, 25);
    [NonSerialized]
    public static int hideCounter = 0;
    public GameObject butPrefab;
    public GameObject butDrag;
    public GameObject topmenuDrag;
    public float topmenuDropdown = 69;
    private float topmenuDest;
    [NonSerialized]
    public static bool isUnderFinger = false;
    /// <summary>
    /// Leftmost x the strip may reach, as a fraction of screen width; zero when every slot fits on
    /// screen.
    /// </summary>
    private float maxButOffset = 0;
    private int lastFingerCount = 0;
    private Vector3 lastFingerPos = default(Vector3);
    private float initialOffset;
    private float lastSWidth = 0.0f;
    private bool lastHasNetwork = true;
    private float _targetPos;
    /// <summary>
    /// Writes the downloaded bytes under persistentDataPath/images/, named by the file-name part of
    /// fileName. Returns true only when a new, non-empty file was written; an existing file, empty
    /// data or an exception gives false, and an existing file is left untouched.
    /// </summary>
    public virtual bool SaveWWWTextureToCache(WWW www, object fileName)
    {
        string fFullName = Application.persistentDataPath + "/images/";
        if (!Directory.Exists(fFullName))
            Directory.CreateDirectory(fFullName);

        fFullName = fFullName + Path.GetFileName(((string)RuntimeServices.Coerce(fileName, typeof(string))));
        if (!File.Exists(fFullName))
        {
            System.IO.FileStream file = null;
            try
            {
                if(www.bytes.Length > 0)                
                {
                    file = File.Open(fFullName, FileMode.Create);
                    System.IO.BinaryWriter binary = new BinaryWriter(file);
                    binary.Write(www.bytes);
                    file.Close();
                    return true;
                }
            }
            catch (Exception)
            {
                if (file != null) file.Close();
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Does work only when the screen width or the network state changes. Left-side buttons are
    /// packed in the order list, qr, gyro, vr, and inactive ones leave no gap. The exit, menu and
    /// offline icons are placed from the right edge.
    /// </summary>
    public virtual void RealignMenuButtons()
    {
        if (lastSWidth != Screen.width || lastHasNetwork != ProjectDownloadManager.hasNetwork)
        {
            lastSWidth = Screen.width;
            lastHasNetwork = ProjectDownloadManager.hasNetwork;
            // Left slot fPos is centred at shift * fPos + half a button + the margin before
            // scaling: with size 64 and margin 5, slots 0 and 1 sit at 37 and 106.
            float shift = functionButtonSize + functionButtonOffset.x;
            int fPos = 0;
            Vector3 Pos = new Vector3();

            if (listButton)
            {
                Pos = new Vector3(DPITester.DPIScale(shift * fPos + functionButtonSize * 0.5f + functionButtonOffset.x), DPITester.DPIScale(functionButtonOffset.y), 0.5f);
                listButton.GetComponent<pin_script>().imageSize = new Vector2(functionButtonSize, functionButtonSize);
                listButton.GetComponent<pin_script>().InitializeSS(Pos, "");
                fPos++;
            }

            if (qrButton)
            {
                if (Application.isEditor || Application.platform == RuntimePlatform.Android)
                {
                    qrButton.SetActive(true);
                    Pos = new Vector3(DPITester.DPIScale(shift * fPos + functionButtonSize * 0.5f + functionButtonOffset.x), DPITester.DPIScale(functionButtonOffset.y), 0.5f);
                    qrButton.GetComponent<pin_script>().imageSize = new Vector2(functionButtonSize, functionButtonSize);
                    qrButton.GetComponent<pin_script>().InitializeSS(Pos, "");
                    fPos++;
                }
                else
                    qrButton.SetActive(false);
            }

            if (gyroButton)
            {
                if (Application.isEditor || SystemInfo.supportsGyroscope)
                {
                    // The gyroscope is switched on here, whenever the gyro button is shown.
                    Input.gyro.enabled = true;
                    gyroButton.SetActive(true);
                    Pos = new Vector3(DPITester.DPIScale(shift * fPos + functionButtonSize * 0.5f + functionButtonOffset.x), DPITester.DPIScale(functionButtonOffset.y), 0.5f);
                    gyroButton.GetComponent<pin_script>().imageSize = new Vector2(functionButtonSize, functionButtonSize);
                    gyroButton.GetComponent<pin_script>().InitializeSS(Pos, "");
                    fPos++;
                }
                else
                    gyroButton.SetActive(false);
            }

            if (vrButton)
            {
                if (Application.isEditor || SystemInfo.supportsGyroscope)
                {
                    vrButton.SetActive(true);
                    Pos = new Vector3(DPITester.DPIScale(shift * fPos + functionButtonSize * 0.5f + functionButtonOffset.x), DPITester.DPIScale(functionButtonOffset.y), 0.5f);
                    vrButton.GetComponent<pin_script>().imageSize = new Vector2(functionButtonSize, functionButtonSize);
                    vrButton.GetComponent<pin_script>().InitializeSS(Pos, "");
                    fPos++;
                }
                else
                    vrButton.SetActive(false);
            }

            if (shutdownButton)
            {
                // The exit button sits half a button plus the margin in from the right edge.
                Pos = new Vector3(Screen.width - DPITester.DPIScale(functionButtonSize * 0.5f + functionButtonOffset.x), DPITester.DPIScale(functionButtonOffset.y), 0.5f);
                shutdownButton.GetComponent<pin_script>().imageSize = new Vector2(functionButtonSize, functionButtonSize);
                shutdownButton.GetComponent<pin_script>().InitializeSS(Pos, "");
            }

            if (menuButton)
            {
                Pos = new Vector3(Screen.width - DPITester.DPIScale(functionButtonSize * 0.5f + functionButtonOffset.x), -DPITester.DPIScale(functionButtonOffset.y + functionButtonSize), 0.5f);
                menuButton.GetComponent<pin_script>().imageSize = new Vector2(functionButtonSize, functionButtonSize);
                menuButton.GetComponent<pin_script>().InitializeSS(Pos, "");
            }

            if (offlineIcon)
            {
                // Checked on a width change and on a change in network state, so the icon shows
                // as soon as the server check or a request fails.
                if (!ProjectDownloadManager.hasNetwork)
                {
                    offlineIcon.SetActive(true);
                    // One extra shift puts the offline icon one slot left of the exit button.
                    Pos = new Vector3(Screen.width - DPITester.DPIScale(functionButtonSize * 0.5f + functionButtonOffset.x + shift), DPITester.DPIScale(functionButtonOffset.y), 0.5f);
                    offlineIcon.GetComponent<pin_script>().imageSize = new Vector2(functionButtonSize, functionButtonSize);
                    offlineIcon.GetComponent<pin_script>().InitializeSS(Pos, "");
                }
                else
                    offlineIcon.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Takes the first null slot and returns at once if none is left, so at most Buttons.Length
    /// buttons exist until Clear. The slot index fixes the x position: slot 2 with size 128 and
    /// margin 5 centres at 2 * 133 + 64 + 5 = 335 before scaling.
    /// </summary>
    public virtual IEnumerator AddButton(string _name, string _image, string _orgFName)
    {
        if (butPrefab && Buttons != null)
        {
            int i = -1;
            bool found = false;
            for (i = 0; i < Buttons.Length; i++)
                if (Buttons[i] == null)
                {
                    found = true;
                    break;
                }

            if (!found)
                yield break;

            Buttons[i] = (GameObject)Instantiate(butPrefab);

            Buttons[i].GetComponent<pin_script>().imageSize = new Vector2(buttonImageSize, buttonImageSize);
            float shift = buttonImageSize + buttonOffset.x;
            Vector3 Pos = new Vector3(DPITester.DPIScale(shift * i + buttonImageSize * 0.5f + buttonOffset.x), -DPITester.DPIScale(buttonOffset.y + buttonImageSize), 0.5f);
            Buttons[i].GetComponent<pin_script>().InitializeSS(Pos, _name);
            GameObject button = Buttons[i];

            WWW www = new WWW(_image);
            yield return www;
            // Clear may have dropped or replaced this button while its image was downloading.
            if (Buttons == null || i >= Buttons.Length || Buttons[i] != button)
                yield break;

            GUITexture image = Buttons[i].GetComponent<pin_script>().image;
            if (image)
            {
                image.texture = www.textureNonReadable;
                Vector3 LP = image.transform.localPosition;
                LP.z = 0.3f;
                image.transform.localPosition = LP;
                // Layer 5 is Unity's built-in UI layer.
                image.gameObject.layer = 5;
            }

            GUIText label = Buttons[i].GetComponent<pin_script>().text;
            if (label)
            {
                Vector3 LP = label.transform.localPosition;
                LP.z = 0.3f;
                label.transform.localPosition = LP;
                label.material = null;
                label.gameObject.layer = 5;
            }

            Buttons[i].SetActive(true);
            // Parenting to butDrag makes the button scroll with the strip.
            Buttons[i].transform.parent = butDrag.transform;
            Buttons[i].layer = 5;
            // Caching is skipped in the web player and for a failed download.
            if (!Application.isWebPlayer && string.IsNullOrEmpty(www.error))
                SaveWWWTextureToCache(www, _orgFName);
        }
    }

    /// <summary>
    /// Update starts this every frame, so the early exit keeps idle frames cheap.
    /// </summary>
    public virtual IEnumerator PerformHideIfNeeded()
    {
        if (Hidden == lastHidden && !orientationChecker.orientationUpdate())
            yield break;

        // Incrementing before the one-frame wait lets an older slide see the new count and stop.
        hideCounter++;
        yield return null;
        lastHidden = Hidden;
        bool doHide = Hidden;
        if (doHide)
        {
            // Targets are fractions of screen height: shownPos 200 on a 1000-pixel screen gives
            // 0.2 when DPIScale leaves the value unchanged. Hiding sends the top menu to 1, and
            // showing lowers it by topmenuDropdown.
            destPos = DPITester.DPIScale(hiddenPos) / Screen.height;
            topmenuDest = 1;
        }
        else
        {
            destPos = DPITester.DPIScale(shownPos) / Screen.height;
            topmenuDest = 1.0f - DPITester.DPIScale(topmenuDropdown) / Screen.height;
        }
        int curr_hc = hideCounter;
        
        // The strip is switched on before any slide and switched off only once a hide has reached
        // its height.
        if (butDrag) butDrag.SetActive(true);
        
        while (transform.localPosition.y != destPos
             || (topmenuDrag.transform.localPosition.y != topmenuDest))
        {
            // Each step covers a hiderSpeed * deltaTime share of the remaining gap, so the value
            // never lands exactly; the checks below snap it once within 0.001 so the loop can end.
            float newYPos = Mathf.Lerp(transform.localPosition.y, destPos, hiderSpeed * Time.deltaTime);
            Vector3 vector = transform.localPosition;
            vector.y = newYPos;
            transform.localPosition = vector;

            newYPos = Mathf.Lerp(topmenuDrag.transform.localPosition.y, topmenuDest, hiderSpeed * Time.deltaTime);
            Vector3 vector2 = topmenuDrag.transform.localPosition;
            vector2.y = newYPos;
            topmenuDrag.transform.localPosition = vector2;
            // Hiding moves the panel down and the top menu up, and showing does the reverse, so
            // each check measures the gap from the side it approaches.
            if (doHide && (transform.localPosition.y - destPos) < 0.001f
                || !doHide && (destPos - transform.localPosition.y) < 0.001f)
            {
                Vector3 vector3 = transform.localPosition;
                vector3.y = destPos;
                transform.localPosition = vector3;
                if (butDrag)
                {
                    if (doHide) butDrag.SetActive(false);
                }
            }

            if (doHide && (-topmenuDrag.transform.localPosition.y + topmenuDest) < 0.001f
                || !doHide && (topmenuDrag.transform.localPosition.y - topmenuDest) < 0.001f)
            {
                Vector3 vector4 = topmenuDrag.transform.localPosition;
                vector4.y = topmenuDest;
                topmenuDrag.transform.localPosition = vector4;
            }
            // A newer run has started, so this one stops and leaves the transforms to it.
            if (curr_hc != hideCounter) yield break;
            yield return new WaitForFixedUpdate();
        }
    }

    /// <summary>
    /// Pins the panel's pixelInset to half the screen width and minus half its height, then
    /// recomputes maxButOffset. For example, 10 slots at 128 + 5 need 1335 units, so on a 1000-wide
    /// screen with no scaling the strip may shift to -0.335.
    /// </summary>
    public virtual void MaintainSize()
    {
        float x = Screen.width * 0.5f;
        Rect vector = GetComponent<GUITexture>().pixelInset;
        vector.x = x;
        GetComponent<GUITexture>().pixelInset = vector;
        float y = -Screen.height * 0.5f;
        Rect vector2 = GetComponent<GUITexture>().pixelInset;
        vector2.y = y;
        GetComponent<GUITexture>().pixelInset = vector2;

        if (Buttons != null)
            maxButOffset = (Mathf.Min(Screen.width - DPITester.DPIScale(Buttons.Length * (buttonImageSize + buttonOffset.x) + buttonOffset.x), 0)) / Screen.width;
    }
    public virtual void Start()
    {
        lastHidden = Hidden;
        MaintainSize();
        if (topmenuDrag)
        {
            // The top menu is switched on and the function buttons placed once before the first
            // Update.
            topmenuDrag.SetActive(true);
            RealignMenuButtons();
        }
    }

    public virtual void Update()
    {
        MaintainSize();
        StartCoroutine_Auto(PerformHideIfNeeded());

        if (topmenuDrag)
            RealignMenuButtons();

        // One touch drags the strip. The first frame over the panel records the pointer and the
        // strip x. Later frames target that x plus the pointer's travel over screen width: 200 px
        // on a 1000-px screen moves it by 0.2.
        if (Input.touchCount == 1)
        {
            isUnderFinger = isAbove(Input.mousePosition);
            // While the single finger is outside the panel, the drag state and target stay as they
            // were.
            if (isUnderFinger)
            {
                if (lastFingerCount == 0)
                {
                    lastFingerCount = 1;
                    lastFingerPos = Input.mousePosition;
                    initialOffset = butDrag.transform.localPosition.x;
                    _targetPos = butDrag.transform.localPosition.x;
                }
                else
                    _targetPos = initialOffset + ((Input.mousePosition.x - lastFingerPos.x) / Screen.width);
            }
        }
        else
        {
            // Clamping only after release lets the strip be pulled past its ends while held, then
            // eases it back into maxButOffset..0.
            lastFingerCount = 0;
            _targetPos = Mathf.Clamp(_targetPos, maxButOffset, 0);
        }

        // The strip eases toward _targetPos on every frame, so butDrag must be set.
        float newXPos = Mathf.Lerp(butDrag.transform.localPosition.x, _targetPos, hiderSpeed * Time.deltaTime);
        Vector3 vector = butDrag.transform.localPosition;
        vector.x = newXPos;
        butDrag.transform.localPosition = vector;
    }

    /// <summary>
    /// Returns the slot index i for a strip button and the negated EButtID value for the rest.
    /// Fixed buttons are tested in order, and a later hit overwrites an earlier one; the panel
    /// background counts only when nothing else matched.
    /// </summary>
    public virtual int checkClick(Vector3 _pos)
    {
        int foundButt = (int)EButtID.ebi_none;
        if (Buttons != null && butDrag.activeSelf)
        {
            for (int i = 0; i < Buttons.Length; i++)
            {
                if (Buttons[i] && Buttons[i].activeSelf && Buttons[i].GetComponent<pin_script>().checkClick(_pos))
                {
                    // Stored negated so the final negation returns i; picking a strip button also
                    // hides the panel.
                    foundButt = -i;
                    Hidden = true;
                    break;
                }
            }
        }

        if (qrButton && qrButton.activeSelf && qrButton.GetComponent<pin_script>().checkClick(_pos))
            foundButt = (int)EButtID.ebi_qr;

        if (listButton && listButton.activeSelf && listButton.GetComponent<pin_script>().checkClick(_pos))
            foundButt = (int)EButtID.ebi_list;

        if (gyroButton && gyroButton.activeSelf && gyroButton.GetComponent<pin_script>().checkClick(_pos))
            foundButt = (int)EButtID.ebi_gyro;

        if (vrButton && vrButton.activeSelf && vrButton.GetComponent<pin_script>().checkClick(_pos))
            foundButt = (int)EButtID.ebi_vr;

        if (shutdownButton && shutdownButton.activeSelf && shutdownButton.GetComponent<pin_script>().checkClick(_pos))
            foundButt = (int)EButtID.ebi_exit;

        if (menuButton && menuButton.activeSelf && menuButton.GetComponent<pin_script>().checkClick(_pos))
        {
            foundButt = (int)EButtID.ebi_menu;
            Hidden = !Hidden;
        }

        // A tap on the panel itself toggles it like the menu button.
        if (foundButt == (int)EButtID.ebi_none && GetComponent<GUITexture>().HitTest(_pos))
        {
            foundButt = (int)EButtID.ebi_menu;
            Hidden = !Hidden;
        }

        return -foundButt;
    }

    public virtual bool isAbove(Vector3 _pos)
    {
        return GetComponent<GUITexture>().HitTest(_pos);
    }

    /// <summary>
    /// Destroys every button and empties all slots, so an AddButton still downloading drops its
    /// result. A count of zero leaves Buttons null, which AddButton and checkClick skip.
    /// maxButOffset uses the same width formula as MaintainSize.
    /// </summary>
    public virtual void Clear(int _newCount)
    {
        int i;
        if (Buttons != null)
        {
            for (i = 0; i < Buttons.Length; i++)
            {
                if (Buttons[i]) Destroy(Buttons[i]);
                Buttons[i] = null;
            }
        }

        if (_newCount == 0)
        {
            Buttons = null;
            maxButOffset = 0;
        }
        else
        {
            Buttons = new GameObject[_newCount];
            maxButOffset = (Mathf.Min(Screen.width - DPITester.DPIScale(_newCount * (buttonImageSize + buttonOffset.x) + buttonOffset.x), 0)) / Screen.width;
        }
    }

    public virtual void OnDoubleClick()
    {
        Hidden = !Hidden;
    }

    /// <summary>
    /// Calls toggleImage once when the button's currentImage differs from _state; an EButtID with
    /// no case here, such as ebi_none, leaves obj null and does nothing.
    /// </summary>
    public virtual void SetButtonState(EButtID _button, int _state)
    {
        GameObject obj = null;
        switch (_button)
        {
            case EButtID.ebi_menu: obj = menuButton; break;
            case EButtID.ebi_qr: obj = qrButton; break;
            case EButtID.ebi_list: obj = listButton; break;
            case EButtID.ebi_gyro: obj = gyroButton; break;
            case EButtID.ebi_exit: obj = shutdownButton; break;
            case EButtID.ebi_vr: obj = vrButton; break;
        }

        if (obj)
        {
            pin_script ps = obj.GetComponent<pin_script>();
            if (ps && ps.currentImage != _state)
                ps.toggleImage();
        }
    }
}
