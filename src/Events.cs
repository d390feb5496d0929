using System;

namespace Lic3Conf.Events
{
    /// <summary>
    /// The app-wide "licence data changed" event: whoever changed licences raises it, and the
    /// view model reads the containers again.
    /// </summary>
    public static class BaseEvent<T> where T : EventArgs
    {
        public static event EventHandler<T> Raised;

        public static void Raise(object sender, T args)
        {
            Raised?.Invoke(sender, args);
        }
    }

    public class ThisEventArgs : EventArgs
    {
        public static void Raise(object sender)
        {
            Raise(sender, EventArgs.Empty);
        }

        public static void Raise(object sender, EventArgs args)
        {
            BaseEvent<EventArgs>.Raise(sender, args);
        }
    }
}
