/*
 * List row for one mark that shows its title, its description and a selection image, and reports
 * the mark's id when clicked. Clicking sets only this row's own selected flag, so clearing the
 * other rows is left to whoever handles onSelectedHandler.
 */
using I2.Loc;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DordaTra.LCC.Model;
using DordaTra.LCC.Res;

namespace DordaTra.LCC.UI.View
{
    public class MarkItem : MonoBehaviour
    {
        public event Action<int> onSelectedHandler;
        [SerializeField] private TextMeshProUGUI m_TitleTMP;
        [SerializeField] private TextMeshProUGUI m_DescriptionMP;
        [SerializeField] private Image m_SelectImg;
        [SerializeField] private Image m_LineImg;
        [SerializeField] private Button m_SelectBtn;

        private MarkData _markData;

        public MarkData markData {
            set
            {
                // A null value is ignored and the row keeps showing its previous mark.
                if (value == null)
                    return;
                _markData = value;
                // An empty or null title shows the localized MARK_NO_TITLE text instead.
                m_TitleTMP.text = string.IsNullOrEmpty(_markData.title) ? LocalizationManager.GetTranslation("MARK_NO_TITLE") : _markData.title;
                m_DescriptionMP.text = _markData.description;
            }
        }

        private bool _showLine = true;
        public bool showLine { get { return _showLine; } set { _showLine = value; m_LineImg.gameObject.SetActive(value); } }

        private bool _selected;
        public bool selected { get { return _selected; } set { _selected = value; m_SelectImg.gameObject.SetActive(value); } }

        void Start()
        {
            // The texts stop taking UI raycasts, so clicks over them are not caught by the text.
            m_TitleTMP.raycastTarget = false;
            m_DescriptionMP.raycastTarget = false;
            m_SelectBtn.onClick.AddListener(OnSelectBtnClickHandler);
        }

        private void OnDestroy()
        {
            m_SelectBtn.onClick.RemoveListener(OnSelectBtnClickHandler);
        }

        private void OnSelectBtnClickHandler()
        {
            selected = true;
            onSelectedHandler?.Invoke(_markData.id);
        }
    }
}
