using OBTAVEL.SceneManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace OBTAVEL.Video
{
    /// <summary>
    /// Attach this script to UI Button for make it play video on left mouse click or touch event.
    /// </summary>
    [DisallowMultipleComponent]
    [AddComponentMenu("Video/Play Video Button")]
    public class PlayVideoButton : MonoBehaviour, IPointerClickHandler
    {
        public VideoHandler videoInfo;
        [System.NonSerialized] private Selectable selectable;

        protected void Awake()
        {
            selectable = GetComponent<Selectable>();
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            // With no Selectable on this object every click plays; with one, only clicks while it
            // is interactable play.
            if (selectable == null || selectable.interactable)
                Click();
        }

        public virtual void Click()
        {
            videoInfo.Play();
        }
    }
}
