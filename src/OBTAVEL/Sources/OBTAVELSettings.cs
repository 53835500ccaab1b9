/*
 * Holds one shared, mutable settings object (first scene, whether bundle storage is allowed,
 * bundle folder names), a check that reads the storage flag, and a helper that logs an exception
 * and then a message.
 */
using System;
using UnityEngine;

namespace OBTAVEL
{
    public class OBTAVELSettings
    {
        public static OBTAVELSettings settings = new OBTAVELSettings();

        public string first_scene_name;
        public bool asset_bundle_storage;
        public string[] asset_bundles = new string[0];
    }

    public static class EditorOBTAVELSettings
    {
        public static bool AllowedAssetBundles() => OBTAVELSettings.settings.asset_bundle_storage;
    }

    public static class Utils
    {
        public static void LogException(Exception exception, string message)
        {
            Debug.LogException(exception);
            Debug.LogError(message);
        }
    }

    public class BundleIndexAttribute : PropertyAttribute { }
}
