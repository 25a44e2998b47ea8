/*
 * Reports whether a UI element other than the caller's holds the finger; the cache list takes
 * precedence over the cube buttons.
 */
using UnityEngine;
using System;
using Boo.Lang.Runtime;

[Serializable]
public class busyCursor
{
    public static bool CheckIfBusy(ECursorBusy against)
    {
        ECursorBusy busy = ECursorBusy.ecb_free;
        if(ProjectDownloadManager.cacheListUnderFinger) busy = ECursorBusy.ecb_cacheList;
        else if(cubeButtons.isUnderFinger) busy = ECursorBusy.ecb_cubeButs;
        
        return (busy != ECursorBusy.ecb_free) && (against != busy);
    }
}
