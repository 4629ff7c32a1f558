using System;

namespace DordaTra.Common.Observers.Interfaces
{
    /// <summary>
    /// NotifyFunction has no getter, so CompareNotifyFunction is the only way to test an observer
    /// against a given delegate.
    /// </summary>
    public interface IObserver
    {
        /// <summary>
        /// 要執行的Function
        /// </summary>
        Action<INotification> NotifyFunction { set; }
        /// <summary>
        /// 通知觀察者
        /// </summary>
        /// <param name="notification"></param>
        void NotifyObserver(INotification notification);
        /// <summary>
        /// 是否為相同的要執行的Function
        /// </summary>
        /// <param name="func"></param>
        /// <returns></returns>
        bool CompareNotifyFunction(Action<INotification> func);
    }
}
