namespace DordaTra.LCC.Network
{
    /// <summary>
    /// The server's answer {code, data, msg}; code is also set to the HTTP status when the request
    /// failed (500 when no answer came).
    /// </summary>
    public class ApiResult<T>
    {
        public int code;
        public T data;
        public string msg;
    }
}
