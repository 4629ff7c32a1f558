/*
 * Exposes translated UI strings as static properties that look up the I2 Localization
 * LocalizationManager on every read, so each access returns text for the current language without
 * caching.
 */
using I2.Loc;
using UnityEngine;

namespace DordaTra.LCC.Localization
{
    public static class ScriptLocalization
    {

        public static string ERROR_FILE_PATH_EMPTY { get => LocalizationManager.GetTranslation("ERROR_FILE_PATH_EMPTY"); }
        public static string ERROR_FILE_PATH_NOT_SPLAT { get => LocalizationManager.GetTranslation("ERROR_FILE_PATH_NOT_SPLAT"); }
        public static string ERROR_FILE_PATH_UNVALID { get => LocalizationManager.GetTranslation("ERROR_FILE_PATH_UNVALID"); }
        /// <summary>
        /// The property name and the lookup key differ here, as they also do for
        /// COMMON_UPGRADE_TIP_TITLE. Renaming a key in the localization data means changing the
        /// quoted string, not the property.
        /// </summary>
        public static string ERROR_MISS_KEY_FILES { get => LocalizationManager.GetTranslation("COMMON_MISS_KEY_FILES"); }

        public static string COMMON_TIP { get => LocalizationManager.GetTranslation("COMMON_TIP"); }
        public static string COMMON_ERROR_TIP { get => LocalizationManager.GetTranslation("COMMON_ERROR_TIP"); }
        public static string COMMON_UPGRADE_TIP_TITLE { get => LocalizationManager.GetTranslation("COMMON_UPGRADE_TITLE"); }

        public static string COMMON_DELETE { get => LocalizationManager.GetTranslation("COMMON_DELETE"); }
        public static string COMMON_OK { get => LocalizationManager.GetTranslation("COMMON_OK"); }
        public static string COMMON_CANCEL { get => LocalizationManager.GetTranslation("COMMON_CANCEL"); }
        public static string COMMON_RESET { get => LocalizationManager.GetTranslation("COMMON_RESET"); }

    }
}
