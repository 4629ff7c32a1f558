// Stands in for Best HTTP's HTTPResponse (Best.HTTP): the status code and body of a finished request.
using System.Text;

namespace Best.HTTP
{
    public class HTTPResponse
    {
        private readonly byte[] _data;

        internal HTTPResponse(int statusCode, byte[] data)
        {
            StatusCode = statusCode;
            _data = data ?? new byte[0];
        }

        public int StatusCode { get; }

        /// <summary>The body decoded as UTF-8.</summary>
        public string DataAsText => Encoding.UTF8.GetString(_data);
    }
}
