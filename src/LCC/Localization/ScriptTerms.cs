/*
 * Holds localization term keys for file-path errors; each constant's value is its own name.
 */
namespace DordaTra.LCC.Localization
{
    public static class ScriptTerms
    {
        public const string ERROR_FILE_PATH_EMPTY = "ERROR_FILE_PATH_EMPTY";
        public const string ERROR_FILE_PATH_NOT_SPLAT = "ERROR_FILE_PATH_NOT_SPLAT";
        public const string ERROR_FILE_PATH_UNVALID = "ERROR_FILE_PATH_UNVALID";
    }
}
