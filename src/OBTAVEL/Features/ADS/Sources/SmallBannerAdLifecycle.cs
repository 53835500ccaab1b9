/*
 * Keeps only whether a bottom banner shows: it hides as soon as a fade toward dark starts. Once
 * the screen is fully visible again it shows, unless OverrideSettings asked to hide it for the
 * scene that is active then.
 */
using OBTAVEL.ADS.Core;
using OBTAVEL.SceneManagement;
using UnityEngine.SceneManagement;

namespace OBTAVEL.ADS.Core
{
    public enum AdPosition { BottomBanner }
}

namespace OBTAVEL.ADS
{
    // No ad network is rebuilt: the banner's state is all that is kept.
    public class SmallBannerAdLifecycle : IFadeCallbackReceiver
    {
        public bool shown;
        private Scene overriddenScene;
        private bool overriddenShow;

        public void OverrideSettings(bool show, AdPosition position, string placement)
        {
            overriddenScene = SceneManager.GetActiveScene();
            overriddenShow = show;
        }

        void IFadeCallbackReceiver.OnScreenBeganToGetDark()
        {
            shown = false;
        }

        void IFadeCallbackReceiver.OnScreenBecameFullyVisible()
        {
            shown = overriddenScene != SceneManager.GetActiveScene() || overriddenShow;
        }
    }
}
