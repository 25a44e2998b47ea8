/*
 * Quits on Escape outside the editor and web player, and sends a tog_fscr broadcast for the f key
 * and the on-screen toggle. OnGUI draws a close button in full screen and shows the tooltip of any
 * hovered control beside the pointer.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class cv_interfejs : MonoBehaviour
{
    public Font font;
    public Texture ico_open;
    public Texture ico_fscr;
    public GUISkin newSkin;
    public virtual void Update()
    {
        //**********KOD-LIST************
        if (Input.GetKey("escape"))
            if (Application.isPlaying && !Application.isEditor && !Application.isWebPlayer)
                Application.Quit();
        if (Input.GetKeyUp("f"))
        {
            BroadcastMessage("tog_fscr");
        }
    }

    public virtual void OnGUI()
    {
        GUI.skin = newSkin;
        GUI.skin.font = font;
        GUI.skin.button.alignment = TextAnchor.MiddleCenter;

        // In full screen the close button takes the right corner with the toggle left of it;
        // windowed, only the toggle shows, in the corner.
        if (Application.isPlaying && !Application.isEditor && Application.platform != RuntimePlatform.WindowsWebPlayer && Application.platform != RuntimePlatform.OSXWebPlayer)
            if (Screen.fullScreen)
            {
                if (GUI.Button(new Rect(Screen.width - 34, 10, 24, 24), new GUIContent("X", "Zamknij [ESC]")))
                    Application.Quit();

                if (GUI.Button(new Rect(Screen.width - 60, 10, 24, 24), new GUIContent(ico_fscr, "Wyłącz pełny ekran [f]")))
                    BroadcastMessage("tog_fscr");
            }
            else if (GUI.Button(new Rect(Screen.width - 34, 10, 24, 24), new GUIContent(ico_fscr, "Włącz pełny ekran [f]")))
            {
                BroadcastMessage("tog_fscr");
            }

        // Mouse y is kept at 24 or more and flipped to GUI coordinates so the 24-high box stays on
        // screen; within 220 px of the right edge the box moves to the pointer's left.
        if (GUI.tooltip != string.Empty)
        {
            int mouseY = 0;
            if (Input.mousePosition.y >= 24)
                mouseY = ((int)Input.mousePosition.y);
            else
                mouseY = 24;

            if (Input.mousePosition.x + 220 >= Screen.width)
                GUI.Box(new Rect(Input.mousePosition.x - 210, (Screen.height - mouseY), 200, 24), GUI.tooltip);
            else
                GUI.Box(new Rect(Input.mousePosition.x + 20, (Screen.height - mouseY), 200, 24), GUI.tooltip);
        }
    }

    public virtual void OnDoubleClick(int butno)
    {
        if (butno == 0)
        {
            Debug.Log("m0dblc rcvd by interface");
        }
    }
}
