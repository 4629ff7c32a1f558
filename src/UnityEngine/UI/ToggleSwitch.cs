/*
 * Sets switchTarget's active state from the Toggle in Start, inverted when isActiveReverse is set,
 * and adds OnToggleValueChangedHandler as the toggle's listener.
 */
using UnityEngine.UI;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Toggle))]
    public class ToggleSwitch : MonoBehaviour
    {
        [SerializeField] private bool isActiveReverse = true;
        [SerializeField] private GameObject switchTarget;

        private Toggle _toggle;

        void Start()
        {
            _toggle = GetComponent<Toggle>();

            if (switchTarget != null)
            {
                switchTarget.SetActive(isActiveReverse ? !_toggle.isOn : _toggle.isOn);
            }

            _toggle.onValueChanged.AddListener(OnToggleValueChangedHandler);
        }

        void OnToggleValueChangedHandler(bool isOn)
        {
        }

        void ToggleValueChangedHandler(bool isOn)
        {
            if (switchTarget != null)
            {
                // With isActiveReverse true, isOn true hides the target and false shows it.
                switchTarget.SetActive(isActiveReverse ? !isOn : isOn);
            }
        }
    }
}
