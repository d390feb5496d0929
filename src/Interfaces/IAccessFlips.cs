namespace Lic3Conf.Interfaces
{
    using System;
    using System.Collections.ObjectModel;

    public interface IAccessFlips
    {
        /// <summary>
        /// The one collection of flips; Read refills it.
        /// </summary>
        ObservableCollection<Flip> Get();

        void Read();

        event EventHandler<EventArgs> ReadCompleted;
    }
}
