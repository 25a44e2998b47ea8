/*
 * Keeps a static flag that is true on frames where Screen.width differs from the width seen the
 * frame before.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class orientationChecker : MonoBehaviour
{
    [NonSerialized]
    public static float lastWidth = 0;
    [NonSerialized]
    public static bool changed = false;

    public static bool orientationUpdate()
    {
        return changed;
    }

    public virtual void Start()
    {
        // A zero width makes the first Update report a change.
        lastWidth = 0;
        changed = true;
    }

    public virtual void  Update () {
	    if(lastWidth == Screen.width) changed = false;
	    else
	    {
		    lastWidth = Screen.width;
		    changed = true;
	    }
    }
}
