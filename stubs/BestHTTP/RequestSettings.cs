// Stands in for Best HTTP's per-request settings (Best.HTTP.Request.Settings): timeouts and the upload stream.
using System;
using System.IO;

namespace Best.HTTP.Request.Settings
{
    public class TimeoutSettings
    {
        /// <summary>Limit for opening the connection.</summary>
        public TimeSpan ConnectTimeout { get; set; } = TimeSpan.FromSeconds(20);

        /// <summary>Limit for the whole request, from sending to the last byte of the answer.</summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(60);
    }

    public class UploadSettings
    {
        /// <summary>The request body, read from its current position; disposed when the request ends.</summary>
        public Stream UploadStream { get; set; }
    }
}
