/*
 * Serializable pair linking a UI panel to a string key, empty by default.
 */
using System;
using static OuyaSDK;
using UnityEngine;

[Serializable]
public class UIPanelMap
{
    public UIPanel Panel;
    public string Key = string.Empty;
}
