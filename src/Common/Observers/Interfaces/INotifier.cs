namespace DordaTra.Common.Observers.Interfaces
{
    /// <summary>
    /// Sends a notification by name to the observers registered under that name.
    /// </summary>
    public interface INotifier
    {
        void SendNotification(string name, object body, string type = null);
    }
}
