/*
 * Shows one of two panels about an application update. The upgrade panel gives the current and new
 * version and the change description; the downloaded panel asks for a restart. ShowUpgradeInfo and
 * ShowDownloadInfo each activate one panel and deactivate the other. The upgrade button closes the
 * view and starts the download through VersionController, the reboot button closes it and applies
 * the upgrade, and both close buttons only close it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DordaTra.LCC.App;
using DordaTra.LCC.Network;
using DordaTra.LCC.UI.Controller;

namespace DordaTra.LCC.UI.View
{
    public class VersionView : BaseView
    {
        public const string PATH = "ui/version/version_view";
        [SerializeField] RectTransform m_UpgradeRoot;
        [SerializeField] TextMeshProUGUI m_CurrentVersionTmp;
        [SerializeField] TextMeshProUGUI m_UpgradeVersionTmp;
        [SerializeField] TextMeshProUGUI m_UpgradeContentTmp;
        [SerializeField] RectTransform m_ContentRect;
        [SerializeField] Button m_UpgradeBtn;
        [SerializeField] Button m_CloseBtn;

        [SerializeField] RectTransform m_DownloadedRoot;
        [SerializeField] TextMeshProUGUI m_DownloadedCurrentVersionTmp;
        [SerializeField] TextMeshProUGUI m_DownloadedTmp;
        [SerializeField] Button m_RebootBtn;
        [SerializeField] Button m_DownloadedCloseBtn;


        public static VersionView OpenView()
        {
            return Open<VersionView>(PATH, LayerType.UI);
        }

        public override string uiPath => PATH;

        void Start()
        {
            m_UpgradeBtn.onClick.AddListener(OnUpgradeBtnClickHandler);
            m_CloseBtn.onClick.AddListener(OnCloseBtnClickHandler);

            m_RebootBtn.onClick.AddListener(OnRebootBtnClickHandler);
            // Both panels' close buttons share one handler, which only closes the view.
            m_DownloadedCloseBtn.onClick.AddListener(OnCloseBtnClickHandler);
        }

        public void ShowUpgradeInfo(VersionData versionData)
        {
            m_UpgradeRoot.gameObject.SetActive(true);
            m_DownloadedRoot.gameObject.SetActive(false);

            // Each label joins a localized prefix with the running application's version.
            m_CurrentVersionTmp.text = I2.Loc.LocalizationManager.GetTranslation("VERSION_CURRENT_VERSION") + " " + Application.version;
            m_UpgradeVersionTmp.text = I2.Loc.LocalizationManager.GetTranslation("VERSION_UPGRADE_VERSION") + " " + versionData.version;
            m_UpgradeContentTmp.text = versionData.versionDesc;

            // Rebuilding the layout now sizes the content area to the new description in this
            // frame, rather than on a later layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(m_ContentRect);
        }

        public void ShowDownloadInfo(VersionData versionData)
        {
            m_UpgradeRoot.gameObject.SetActive(false);
            m_DownloadedRoot.gameObject.SetActive(true);

            m_DownloadedCurrentVersionTmp.text = I2.Loc.LocalizationManager.GetTranslation("VERSION_CURRENT_VERSION") + " " + Application.version;
            // The localized VERSION_DOWNLOAD_SUCCESS text is used as a format string, with the new
            // version filling any {0} placeholder.
            m_DownloadedTmp.text = string.Format(I2.Loc.LocalizationManager.GetTranslation("VERSION_DOWNLOAD_SUCCESS"), versionData.version);
        }

        private void OnCloseBtnClickHandler()
        {
            Close();
        }

        private void OnUpgradeBtnClickHandler()
        {
            Close();
            VersionController.Instance.DownloadUpgradeZip();
        }

        void OnRebootBtnClickHandler()
        {
            Close();
            VersionController.Instance.Upgrade();
        }
    }
}
