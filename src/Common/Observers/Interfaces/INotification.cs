namespace DordaTra.Common.Observers.Interfaces
{
    /// <summary>
    /// Name is read-only, while Type has a setter, so only Type can change after creation.
    /// </summary>
    public interface INotification
    {
        /// <summary>
        /// 取得要廣播給觀察者的Notification名稱
        /// </summary>
        string Name { get; }
        /// <summary>
        /// 使用字串來自定義的類型，容許較大的彈性
        /// </summary>
        string Type { get; set; }
        /// <summary>
        /// Notification的字串形式
        /// </summary>
        string ToString();
    }
}
