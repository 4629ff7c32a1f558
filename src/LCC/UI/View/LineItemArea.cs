/*
 * Positions, rotates and sizes a UI image so it lies over a line, and forwards clicks on its
 * button as SelectedHandler. LineItem drives it by setting Center, Angle and Length after each
 * draw, and Interactable only enables or disables the image.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DordaTra.LCC.UI.View
{
    public class LineItemArea : MonoBehaviour
    { 
        public event Action SelectedHandler;

        [SerializeField] private Image m_Img;
        [SerializeField] private Button m_SelectBtn;

        public bool Interactable { set => m_Img.enabled = value; }

        public Vector3 Center { set => transform.localPosition = value; }

        public float Length
        {
            set
            {
                // Only the width changes; the height from the prefab is kept.
                var delta = m_Img.rectTransform.sizeDelta;
                delta.x = value;
                m_Img.rectTransform.sizeDelta = delta;
            }
        }

        public float Angle
        {
            set
            {
                var angles = transform.localEulerAngles;
                angles.z = value;
                transform.localEulerAngles = angles;
            }
        }

        private void Start()
        {
            m_SelectBtn.onClick.AddListener(OnSelectBtnClickHandler);
        }

        private void OnSelectBtnClickHandler()
        {
            SelectedHandler?.Invoke();
        }
    }
}
