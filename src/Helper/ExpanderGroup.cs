/*
 * Groups a sequence of Flip items for display. The first item supplies the group's server name.
 * Every item that passes an optional filter is copied into an observable collection, once, in the
 * constructor, so later changes to the source sequence are not reflected. When the first item's
 * DisplayServer equals its model's Server, the group listens to that item and re-raises a
 * DisplayServer change as a ServerGroupName change, so bound views refresh the heading.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Lic3Conf.Helper
{
    public class ExpanderGroup : INotifyPropertyChanged
    {
        #region - Public Properties -

        public ObservableCollection<Flip> LicensesDetailColl { get { return _licensesDetailColl; } }

        public string ServerGroupName
        {
            get 
            { 
                // With no items, the name is an empty string rather than null.
                if (group != null) 
                {
                    return group.DisplayServer;                    
                }
                return string.Empty;
            }
        }

        public string BorrowLicensesTip { get { return string.Empty; } }
        #endregion

        #region - Private Members -

        ObservableCollection<Flip> _licensesDetailColl = new ObservableCollection<Flip>();
        Flip group;

        #endregion

        #region - Constructer -

        public ExpanderGroup(System.Collections.Generic.IEnumerable<Flip> items, Func<Flip, bool> filter = null)
        {
            // A null filter keeps every item.
            Func<Flip, bool> filterFunc = filter == null ? f => true : filter;
            // The first item comes from the unfiltered items, so it names the group even when the
            // filter rejects it.
            group = items.FirstOrDefault();
            if (group != null)
            {
                if (group.DisplayServer == group.model.Server)
                {
                    (group as INotifyPropertyChanged).PropertyChanged += (s, e) => 
                    {
                        if (e.PropertyName == "DisplayServer")
                            RaisePropertyChanged("ServerGroupName");
                    };
                }
            }

            // The items are enumerated a second time here, after FirstOrDefault.
            foreach (Flip flip in items.Where(filterFunc))
            {
                LicensesDetailColl.Add(flip);
            }
        }        

        #endregion

        #region - INotifyPropertyChanged Members-

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            // Nothing is raised while no handler is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion        
    }
}
