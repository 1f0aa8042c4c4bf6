/*
 * Loads the Internal/font prefab and, if found, sets UILabel.refreshFont from its UIFont.
 */
using UnityEngine;

public static class LoadFont
{
    public static void Init()
    {
        GameObject go = Resources.Load("Internal/font") as GameObject;
        if(go != null)
        {
            UILabel.refreshFont = go.GetComponent<UIFont>();
        }
    }
}
