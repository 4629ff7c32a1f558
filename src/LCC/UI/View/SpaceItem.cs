/*
 * Assigning LCCTransitionSpace fills the name and loads the thumbnail from the space's folder
 * under the transition directory, and Start wires the button so that a click hands the current
 * space's guid to OnSpaceSelectedHandler subscribers. The item owns any thumbnail texture it
 * loaded and destroys it when the item is destroyed; Selected only shows or hides the mark object.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using DordaTra.LCC.Model;
using DordaTra.LCC.Res;
using DordaTra.LCC.UI.Controller;

namespace DordaTra.LCC.UI.View
{
    /// <summary>
    /// One space of a multi-space project in the space list: its name and thumbnail, a mark when
    /// it is the current space, and OnSpaceSelectedHandler with its guid when clicked.
    /// </summary>
    public class SpaceItem : MonoBehaviour
    {
        [SerializeField] private RawImage m_ThumbImg;
        [SerializeField] private TMPro.TextMeshProUGUI m_NameTMP;
        [SerializeField] private GameObject m_SelectedObj;
        [SerializeField] private Button m_SpaceBtn;

        private LCCTransitionSpace _lccTransitionSpace;
        /// <summary>
        /// Held only so OnDestroy can free it; stays null when no thumbnail name was given or
        /// loading returned null.
        /// </summary>
        private Texture _thumbnailTexture;

        public event Action<string> OnSpaceSelectedHandler;

        public LCCTransitionSpace LCCTransitionSpace
        {
            get => _lccTransitionSpace;
            set
            {
                _lccTransitionSpace = value;
                m_NameTMP.text = value.name;
                // With no thumbnail name, or when loading gives null, the image keeps the texture
                // it already had.
                if (!string.IsNullOrEmpty(value.thumbnail))
                {
                    // With guid "a1" and thumbnail "t.png" the file read is
                    // TransitionDir/a1/t.png.
                    string path = Path.Combine(TransitionController.Instance.TransitionDir, value.guid, value.thumbnail);
                    Texture texture = ResMgr.Instance.LoadTextureFromLocal(new Vector2(512f, 512f), path);
                    if (texture != null)
                    {
                        _thumbnailTexture = texture;
                        m_ThumbImg.texture = texture;
                    }
                }
            }
        }

        public bool Selected
        {
            get => m_SelectedObj.activeSelf;
            set => m_SelectedObj.SetActive(value);
        }

        private void Start()
        {
            m_SpaceBtn.onClick.AddListener(OnSpaceBtnClickHandler);
        }

        private void OnDestroy()
        {
            if (_thumbnailTexture != null)
            {
                Destroy(_thumbnailTexture);
            }
        }

        private void OnSpaceBtnClickHandler()
        {
            OnSpaceSelectedHandler?.Invoke(_lccTransitionSpace.guid);
        }
    }
}
