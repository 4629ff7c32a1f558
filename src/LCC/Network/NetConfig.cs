using System;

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

        /// <summary>
        /// The environment variable that points the API at another server, e.g. the local update
        /// server "http://127.0.0.1:5123"; when it is unset HttpServer is used.
        /// </summary>
        public const string SERVER_VARIABLE = "LCC_HTTP_SERVER";

        private static string Api(string path)
        {
            string server = Environment.GetEnvironmentVariable(SERVER_VARIABLE);
            if (string.IsNullOrEmpty(server))
            {
                server = HttpServer;
            }
            return (server ?? string.Empty).TrimEnd('/') + path;
        }
    }
}
