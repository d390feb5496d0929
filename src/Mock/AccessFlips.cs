/*
 * In-memory IAccessFlips that serves one fixed collection; Read reloads nothing and only raises
 * ReadCompleted synchronously.
 */
using Lic3Conf.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lic3Conf.Mock
{
    public class AccessFlips : IAccessFlips
    {
        ObservableCollection<Flip> data;
        public AccessFlips(IEnumerable<Flip> content = null) 
        {
            // A null argument gives an empty collection.
            data = new ObservableCollection<Flip>(content ?? Enumerable.Empty<Flip>());
        }
        public ObservableCollection<Flip> Get() { return data; }
        public void Read() { ReadCompleted?.Invoke(this, EventArgs.Empty); }
        public event EventHandler<EventArgs> ReadCompleted;
    }
}
