/*
 * Loads the bundle at an index into the settings' name list from StreamingAssets and hands it to
 * the callback when done, registering the load so the next scene switch waits for it.
 */
using System;
using System.IO;
using OBTAVEL.SceneManagement;
using UnityEngine;

namespace OBTAVEL.AssetBundles
{
    public static class BundlesManager
    {
        public static int CountBundles() => OBTAVELSettings.settings.asset_bundles.Length;

        public static void LoadForNextScene(int bundleIndex, Action<AssetBundle> onBundleReady)
        {
            string path = Path.Combine(Application.streamingAssetsPath, OBTAVELSettings.settings.asset_bundles[bundleIndex]);
            AssetBundle.LoadFromFileAsync(path)
                .OnComplete(operation => onBundleReady(((AssetBundleCreateRequest) operation).assetBundle))
                .LoadForNextScene();
        }
    }
}
