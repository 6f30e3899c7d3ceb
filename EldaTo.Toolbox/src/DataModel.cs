using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace EldaTo.Toolbox
{
    public class DataModel : INotifyPropertyChanged
    {
        private int __ver = 0;

        // A version to assign, when loaded
        public int _ver
        {
            get => __ver;
            // Goes through SetAndNotify, so a version change also marks the object modified.
            set => SetAndNotify(ref value, ref __ver, nameof(_ver));
        }

        private bool _IsModified = false;

        public bool IsModified => _IsModified;

        #region Structure

        // Make sure to hook this in the setter
        // or the children's change pass won't work!!!
        protected string NameAsChildIfPropChangeHooked;

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        public void Saved()
        {
            // Call save to (all) child
            var typeOfThis = this.GetType();
            // Only public properties are walked; DataModel values and DataModel items inside IList
            // properties are saved recursively.
            foreach (var prop in typeOfThis.GetProperties())
            {
                var val = prop.GetValue(this, null);
                if (val is IList)
                {
                    // Part of a list?
                    var list = val as IList;
                    foreach (var item in list)
                    {
                        if (item is DataModel)
                        {
                            var child = item as DataModel;
                            child.Saved();
                        }
                    }
                }
                else if (val is DataModel)
                {
                    var child = val as DataModel;
                    child.Saved();
                }
            }

            // Cleared last: each child's IsModified change is forwarded here and sets this object
            // modified again, so clearing first would be undone.
            SetIsModified(false);
        }

        // Called if this item is modified, but children do not trigger this, not needed
        public void VersionStep()
        {
            // The setter notifies, so stepping the version also sets IsModified.
            _ver++;
        }

        void SetIsModified(bool value)
        {
            if (IsModified != value)
                SetAndNotify(ref value, ref _IsModified, nameof(IsModified));
        }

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
            if (!EqualityComparer<BindingList<T>>.Default.Equals(property, value))
            {
                // Just update the values and save on succesful change
                if (changed != null && property != null)
                    property.ListChanged -= changed;

                // The handler is kept in the caller's field so the next replacement can detach it
                // from the old list.
                changed = null;

                property = value;

                // On changed, just notify for things; hard to sync indices well
                if (property != null)
                    property.ListChanged += changed = (o,a) => Notify(propertyName);

                Notify(propertyName);
            }
        }

        private void Notify(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

            // Without this return, the IsModified notification would mark itself again and
            // recurse.
            if (propertyName == nameof(IsModified))
                return;

            SetIsModified(true);

            // propertyName must name a public property of the runtime type, or GetProperty returns
            // null and this throws.
            var val = this.GetType().GetProperty(propertyName).GetValue(this, null);
            if (val == null)
                return;

            var child = val as DataModel;

            // Setup as a child, if not already added
            if (child != null && child.NameAsChildIfPropChangeHooked == null)
            {
                // self reference for prop changed
                child.NameAsChildIfPropChangeHooked = propertyName;
                // A child is hooked only once, under the first property name it was set through;
                // later parents are not hooked.
                child.PropertyChanged += Child_PropertyChanged;
            }
        }

        /// <summary>
        /// Re-raised under the property name this object holds the child in.
        /// </summary>
        private void Child_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Just update name to the local child object and call it a day, otherwise
            // to list becomes complicated and is avoided here
            // No more events for this, fly fast and loose
            if (PropertyChanged != null)
                PropertyChanged(this,
                    new PropertyChangedEventArgs((sender as DataModel).NameAsChildIfPropChangeHooked));

            SetIsModified(true);
        }
    }
}
