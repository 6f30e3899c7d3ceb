/*
 * Models a named lock shared between workstations through the wcfMutexCliens singleton, exposing
 * who holds it as bindable properties. The constructor subscribes to the client's mutex-XML change
 * event and reads the current XML at once. Each later change is posted to the synchronization
 * context captured at construction, where CheckMutexProperty updates IsActive, Owner and
 * OwnerName. Lock and Unlock only send requests, and the properties follow once the resulting XML
 * arrives. Dispose unsubscribes, releases the lock and leaves the instance marked deleted.
 */
using System;
using System.ComponentModel;
using System.Threading;
using EldaTo.Xml;

namespace VelteRa3.Utility
{
    public class Mutex : INotifyPropertyChanged, IDisposable
    {
        public enum MutexOwner { Nobody, This, Other } 
        
        public string Name { get; private set; }
        public string ID { get; private set; }

        /// <summary>
        /// Seeded from a GUID hash so that instances in different processes are unlikely to draw
        /// the same IDs.
        /// </summary>
        private static Random rnd = new Random(Guid.NewGuid().GetHashCode());
        
        /// <summary>
        /// Captured from the constructing thread. It must be non-null for change events to be
        /// marshalled, so instances are created on a thread that has one, such as a UI thread.
        /// </summary>
        private SynchronizationContext context;

        public Mutex(string Name, string ClientName)
        {
            context = SynchronizationContext.Current;
            this.Name = Name;
            // A random per-instance ID from 0 to int.MaxValue - 1. Together with the workstation
            // ID it tells this instance apart from others with the same Name.
            ID = rnd.Next(0, int.MaxValue).ToString();
            IsDeleted = false;

            wcfMutexCliens.Instance.MutexXmlChangedEvent += Instance_MutexXmlChangedEvent;
            // Reading the current XML right away sets the properties before the first change event
            // arrives.
            CheckMutexProperty(wcfMutexCliens.Instance.MutexXml);
        }

        private void Instance_MutexXmlChangedEvent(object sender, wcfMutexCliens.MutexXmlChangedEventArgs e)
        {
            var d = new SendOrPostCallback(o =>
            {
                CheckMutexProperty(e.MutexXml);
            });
            // Posting runs CheckMutexProperty on the captured context's thread, so PropertyChanged
            // is raised there rather than on the event's thread.
            context.Post(d, null);
        }

        private void CheckMutexProperty(XmlExtendedDocument MutexXml)
        {
            // A missing entry for this Name means nobody holds the lock: IsActive is false and
            // Owner is Nobody.
            var xnlMutex = MutexXml.SelectSingleNode("wcfMutex/Mutex[@Name = '" + Name + "']") as XmlExtendedElement;
            if (xnlMutex == null)
            {
                Owner = MutexOwner.Nobody;
                OwnerName = "";
                IsActive = false;
            }
            else
            {
                IsActive = true;
                // Both the workstation and the client ID must match. A second instance with the
                // same Name on the same workstation therefore sees the lock as held by Other.
                if ((xnlMutex.GetAttributeValue("@WorkstationID") == wcfMutexCliens.WorkstationID) && (xnlMutex.GetAttributeValue("@CliensID") == ID))
                {
                    Owner = MutexOwner.This;
                }
                else
                {
                    Owner = MutexOwner.Other;
                }
                // OwnerName holds the owning workstation's ID even when the owner is this
                // instance.
                OwnerName = xnlMutex.GetAttributeValue("@WorkstationID");
            }
        }

        private bool _IsActive;
        /// <summary>
        /// Like OwnerName and Owner, this raises PropertyChanged only when the value actually
        /// changes.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return _IsActive;
            }
            private set
            {
                if (_IsActive != value)
                {
                    _IsActive = value;
                    NotifyPropertyChanged("IsActive");
                }
            }
        }

        private string _OwnerName = "";
        public string OwnerName
        {
            get
            {
                return _OwnerName;
            }
            private set
            {
                if (_OwnerName != value)
                {
                    _OwnerName = value;
                    NotifyPropertyChanged("OwnerName");
                }
            }
        }

        private MutexOwner _Owner;
        public MutexOwner Owner
        {
            get
            {
                return _Owner;
            }
            private set
            {
                if (_Owner != value)
                {
                    _Owner = value;
                    NotifyPropertyChanged("Owner");
                }
            }
        }

        public void Lock()
        {
            // Owner is not changed here. It becomes This only when a later MutexXml lists this
            // workstation and ID.
            wcfMutexCliens.Instance.LockMutex(Name, ID);
        }

        public void Unlock()
        {
            wcfMutexCliens.Instance.UnlockMutex(Name, ID);
        }

        private void NotifyPropertyChanged(String Name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Name));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsDeleted { get; private set; }

        public void Dispose()
        {
            // Unsubscribing first stops new change events from reaching the instance before the
            // state is reset below.
            wcfMutexCliens.Instance.MutexXmlChangedEvent -= Instance_MutexXmlChangedEvent;
            wcfMutexCliens.Instance.UnlockMutex(Name, ID);   
            IsDeleted = true;
            IsActive = false;
            // After disposal the instance reports Other with no owner name, so nothing treats it
            // as holding the lock.
            Owner = MutexOwner.Other;
            OwnerName = "";
        }
    }
}
