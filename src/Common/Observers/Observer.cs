using System;
using DordaTra.Common.Observers.Interfaces;

namespace DordaTra.Common.Observers
{
    /// <summary>
    /// Wraps the function that a notification is delivered to.
    /// </summary>
    public class Observer : IObserver
    {
        private Action<INotification> _notifyFunction;

        public Observer(Action<INotification> notifyFunction)
        {
            _notifyFunction = notifyFunction;
        }

        public Action<INotification> NotifyFunction
        {
            set { _notifyFunction = value; }
        }

        public void NotifyObserver(INotification notification)
        {
            _notifyFunction?.Invoke(notification);
        }

        /// <summary>
        /// Delegates are equal when they call the same method on the same target.
        /// </summary>
        public bool CompareNotifyFunction(Action<INotification> func)
        {
            return _notifyFunction != null && _notifyFunction.Equals(func);
        }
    }
}
