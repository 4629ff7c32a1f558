using DordaTra.Common.Observers.Interfaces;

namespace DordaTra.Common.Observers
{
    /// <summary>
    /// A named notification carrying a body of type T and an optional type string.
    /// </summary>
    public class Notification<T> : INotification
    {
        public Notification(string name, T body, string type = null)
        {
            Name = name;
            Body = body;
            Type = type;
        }

        public string Name { get; }

        public T Body { get; set; }

        public string Type { get; set; }

        public override string ToString()
        {
            return "Notification Name: " + Name + "\nBody: " + (Body == null ? "null" : Body.ToString()) + "\nType: " + (Type ?? "null");
        }
    }
}
