namespace DordaTra.LCC.Network
{
    /// <summary>
    /// The server the program talks to; start-up picks it by region (IsOversea), and the API
    /// addresses are built from it when read.
    /// </summary>
    public static class NetConfig
    {
        public static bool IsOversea { get; set; }

        /// <summary>
        /// Scheme, host and port, e.g. "https://api.example.com"; a trailing '/' is allowed.
        /// </summary>
        public static string HttpServer { get; set; } = string.Empty;

        /// <summary>
        /// The update check (POST {app, platform}).
        /// </summary>
        public static string CHECK_UPDATE => Api("/api/app/version/check");

        private static string Api(string path)
        {
            return (HttpServer ?? string.Empty).TrimEnd('/') + path;
        }
    }
}
