/*
 * Remembers the window size and desktop resolution at start and keeps the screen mode in line with
 * the fullscr flag, which tog_fscr flips.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class fullscreener : MonoBehaviour
{
    public int wind_x;
    public int wind_y;
    public int full_x;
    public int full_y;
    public bool fullscr;
    public virtual void Start()
    {
        wind_x = Screen.width;
        wind_y = Screen.height;
        full_x = Screen.currentResolution.width;
        full_y = Screen.currentResolution.height;
        fullscr = Screen.fullScreen;
    }

    /// <summary>
    /// Any mismatch is forced back to the flag, so a mode change made elsewhere is undone on the
    /// next frame.
    /// </summary>
    public virtual void Update()
    {
        if (!Screen.fullScreen && fullscr)
        {
            Screen.SetResolution(full_x, full_y, true);
            fullscr = true;
        }
        else if (Screen.fullScreen && !fullscr)
        {
            Screen.SetResolution(wind_x, wind_y, false);
            fullscr = false;
        }
    }

    public virtual void tog_fscr()
    {
        fullscr = !fullscr;
    }
}
