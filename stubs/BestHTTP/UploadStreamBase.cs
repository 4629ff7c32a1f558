// Stands in for Best HTTP's upload stream base (Best.HTTP.Request.Upload): a Stream whose bytes are a request body.
using System.IO;

namespace Best.HTTP.Request.Upload
{
    /// <summary>Base for upload streams; any Stream may be used as UploadSettings.UploadStream.</summary>
    public abstract class UploadStreamBase : Stream
    {
    }
}
