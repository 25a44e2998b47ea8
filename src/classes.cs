/*
 * Declares serializable enums that other scripts share. They hold only named constants and no
 * behavior.
 */
using UnityEngine;

// global classes and enums

[System.Serializable]
public enum AnaglyphQuality { aq_0passes = 0, aq_4passes = 3, aq_8passes = 7, aq_16passes = 15, aq_32passes = 31, aq_64passes = 63, aq_128passes = 127, aq_256passes = 255 };

[System.Serializable]
public enum cubeViewerMode { cvm_view, cvm_scan, cvm_cacheList };

/// <summary>
/// Numbering starts at 1, so ebi_menu is 2 and ebi_vr is 7. A default-initialized field of this
/// type holds 0, which matches no named member.
/// </summary>
[System.Serializable]
public enum EButtID { ebi_none =1, ebi_menu, ebi_qr, ebi_list, ebi_gyro, ebi_exit, ebi_vr };
[System.Serializable]
public enum ECursorBusy { ecb_free = 0, ecb_cubeButs, ecb_cacheList };

[System.Serializable]
public enum EStereoMode { smAnaglyph, smSBS }

[System.Serializable]
public enum jsonType {  _object, _array, _undefined, _null,  _number,_string,  _boolean }
