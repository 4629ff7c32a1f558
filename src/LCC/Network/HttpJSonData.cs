using System.IO;
using System.Text;

namespace DordaTra.LCC.Network
{
    /// <summary>
    /// A request body: the UTF-8 bytes of a JSON text, as a stream to upload.
    /// </summary>
    public class HttpJSonData : MemoryStream
    {
        public HttpJSonData(string json) : base(Encoding.UTF8.GetBytes(json ?? string.Empty), false)
        {
        }
    }
}
