// Stand-in for I2 Localization's Localize component (namespace I2.Loc): it puts its term's
// translation into the text component on its object (a TextMeshPro text or a UI Text).
using System;
using System.Reflection;
using UnityEngine;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        [SerializeField] private string mTerm = string.Empty;

        // What was last put into the text, so that enabling re-localizes only after a change.
        private string _localizedTerm;
        private string _localizedLanguage;

        public string Term
        {
            get { return mTerm; }
            set { SetTerm(value); }
        }

        public void SetTerm(string primary)
        {
            mTerm = primary;
            OnLocalize(true);
        }

        /// <summary>Puts the translation of Term in the current language into the object's text.</summary>
        public bool OnLocalize(bool Force = false)
        {
            if (string.IsNullOrEmpty(mTerm)) return false;
            string language = LocalizationManager.CurrentLanguage;
            if (!Force && mTerm == _localizedTerm && language == _localizedLanguage) return false;
            if (!SetText(LocalizationManager.GetTranslation(mTerm))) return false;
            _localizedTerm = mTerm;
            _localizedLanguage = language;
            return true;
        }

        private void Start()
        {
            OnLocalize();
        }

        private void OnEnable()
        {
            OnLocalize();
        }

        // The text components are TMPro.TMP_Text and UnityEngine.UI.Text, another part of the
        // stand-in: they are found by name and their "text" property is set.
        private bool SetText(string text)
        {
            foreach (var c in GetComponents<Component>())
            {
                for (var t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                {
                    if (t.FullName != "TMPro.TMP_Text" && t.FullName != "UnityEngine.UI.Text") continue;
                    var property = c.GetType().GetProperty("text", BindingFlags.Public | BindingFlags.Instance, null, typeof(string), Type.EmptyTypes, null);
                    if (property == null || !property.CanWrite) break;
                    property.SetValue(c, text);
                    return true;
                }
            }
            return false;
        }
    }
}
