/*
 * Holds a click delay setting; its Update does nothing.
 */
using System;
using UnityEngine;
using Boo.Lang.Runtime;

[Serializable]
public class dbl_click_manager : MonoBehaviour
{
    public float clickDelay = 0.3f;
    public virtual void Update()
    {

    }
}
