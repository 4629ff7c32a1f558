using System;
using System.Collections.Generic;
using DordaTra.Common.Observers.Interfaces;
using UnityEngine;

namespace DordaTra.Common.Observers
{
    /// <summary>
    /// The program's notification hub: observers register functions under a name, and a
    /// notification sent under that name reaches each of them in registration order.
    /// </summary>
    public class Facade : IFacade
    {
        private static readonly Facade _instance = new Facade();

        private readonly Dictionary<string, List<IObserver>> _observerMap = new Dictionary<string, List<IObserver>>();
        private readonly object _syncRoot = new object();

        public static Facade Instance => _instance;

        protected Facade()
        {
        }

        public void RegisterObserver(string notificationName, Action<INotification> func)
        {
            if (string.IsNullOrEmpty(notificationName) || func == null)
            {
                return;
            }
            lock (_syncRoot)
            {
                if (!_observerMap.TryGetValue(notificationName, out List<IObserver> observers))
                {
                    observers = new List<IObserver>();
                    _observerMap.Add(notificationName, observers);
                }
                observers.Add(new Observer(func));
            }
        }

        public void RemoveObserver(string notificationName, Action<INotification> func)
        {
            if (string.IsNullOrEmpty(notificationName))
            {
                return;
            }
            lock (_syncRoot)
            {
                if (_observerMap.TryGetValue(notificationName, out List<IObserver> observers))
                {
                    observers.RemoveAll(observer => observer.CompareNotifyFunction(func));
                    if (observers.Count == 0)
                    {
                        _observerMap.Remove(notificationName);
                    }
                }
            }
        }

        public bool HasObserver(string notificationName)
        {
            if (string.IsNullOrEmpty(notificationName))
            {
                return false;
            }
            lock (_syncRoot)
            {
                return _observerMap.ContainsKey(notificationName);
            }
        }

        public void RemoveAllObserver()
        {
            lock (_syncRoot)
            {
                _observerMap.Clear();
            }
        }

        /// <summary>
        /// Calls every observer of the notification's name; one observer's exception is logged
        /// and does not stop the others.
        /// </summary>
        public void NotifyObservers(INotification note)
        {
            if (note == null || string.IsNullOrEmpty(note.Name))
            {
                return;
            }
            IObserver[] observers;
            lock (_syncRoot)
            {
                if (!_observerMap.TryGetValue(note.Name, out List<IObserver> list))
                {
                    return;
                }
                // A copy, so that observers may register or remove observers while notified.
                observers = list.ToArray();
            }
            foreach (IObserver observer in observers)
            {
                try
                {
                    observer.NotifyObserver(note);
                }
                catch (Exception e)
                {
                    Debugger.LogException(e);
                }
            }
        }

        /// <summary>
        /// Sends a Notification&lt;T&gt; whose T is the body's runtime type (object for a null
        /// body), so that observers can cast it, e.g. to Notification&lt;Vector3&gt;.
        /// </summary>
        public void SendNotification(string name, object body, string type = null)
        {
            Type bodyType = body == null ? typeof(object) : body.GetType();
            INotification note = (INotification)Activator.CreateInstance(typeof(Notification<>).MakeGenericType(bodyType), name, body, type);
            NotifyObservers(note);
        }
    }
}
