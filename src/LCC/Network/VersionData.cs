namespace DordaTra.LCC.Network
{
    /// <summary>
    /// The newest version the update server offers, and where its upgrade zip is.
    /// </summary>
    public class VersionData
    {
        public string version;
        public string versionDesc;
        public string downloadUrl;
        public string fileName;
    }
}
