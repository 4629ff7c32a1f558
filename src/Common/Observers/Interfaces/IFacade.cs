/*
 * Declares a facade contract that registers, removes and checks callbacks by notification name,
 * clears them all, and sends notifications to observers.
 */
using System;

namespace DordaTra.Common.Observers.Interfaces
{
    public interface IFacade : INotifier
    {
        void NotifyObservers(INotification note);
        void RegisterObserver(string notificationName, Action<INotification> func);
        void RemoveObserver(string notificationName, Action<INotification> func);
        bool HasObserver(string notificationName);
        void RemoveAllObserver();
    }
}
