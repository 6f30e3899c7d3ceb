/*
 * Base user control that gives subclasses change notification: setters call SetAndNotify, which
 * raises PropertyChanged only when the stored value actually differs. List properties go through
 * SetAndNotifyList, which also re-raises the property name whenever the list's contents change.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Windows.Controls;

namespace EldaTo.Toolbox
{
    public class UserControlWithNotify : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void SetAndNotify<T>(ref T value, ref T property,
             [CallerMemberName] string propertyName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(property, value))
            {
                property = value;
                Notify(propertyName);
            }
        }

        // Update within having to rebind
        protected void SetAndNotifyList<T>(ref BindingList<T> value,
                                        ref BindingList<T> property,
                                        string propertyName,
                                        ref ListChangedEventHandler changed)
        {
            // The handler is passed by ref so the caller's field keeps it; detaching it from the
            // old list before the swap stops that list from still raising notifications for this
            // property.
            if (!EqualityComparer<BindingList<T>>.Default.Equals(property, value))
            {
                // Just update the values and save on succesful change
                if (changed != null && property != null)
                    property.ListChanged -= changed;

                changed = null;

                property = value;

                // On changed, just notify for things; hard to sync indices well
                if (property != null)
                    property.ListChanged += changed = (o,a) => Notify(propertyName);

                // Raised once for the swap itself; later edits inside the new list raise the same
                // name through the stored handler.
                Notify(propertyName);
            }
        }

        private void Notify(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
