/*
 * Holds the writable root folder for local files, starting at Application.persistentDataPath.
 */
using UnityEngine;

public static class GamePath
{
    public static string LOCAL_ROOT_PATH = Application.persistentDataPath;
}
