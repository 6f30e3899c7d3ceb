using System.ComponentModel;
using System.Windows.Forms;
using EldaTo.Log;
using EldaToManager;

namespace VelteRa3Host
{
    /// <summary>
    /// Class for manage host service
    /// </summary>
    public class pmHostService : IEldaToService, INotifyPropertyChanged
    {
        public frmMain MainWindow;
        ToolStripMenuItem _MenuItem;
        bool _IsRunning = false;
        public ILogger<EldaToManager.LogLevel> ServiceLogger = new NullLogger<EldaToManager.LogLevel>();
        /// <summary>
        /// The initial text equals the one Stop sets, so a new service reports the same status as a
        /// stopped one.
        /// </summary>
        string _Status = "Leállítva";


        #region Constructor
        public pmHostService()
        {
            this.Status = "Leállítva";
        }

        #endregion

        #region Interface form managemenet

        /// <summary>
        /// Return service menu item
        /// </summary>
        public ToolStripMenuItem MenuItem
        {
            get { return _MenuItem; }
            set
            {
                if (_MenuItem != value)
                {
                    _MenuItem = value;
                    NotifyPropertyChanged("MenuItem");
                }
            }
        }

        /// <summary>
        /// Replace logger method with own logger service
        /// </summary>
        /// <param name="logger">Class implements ILogger interface</param>
        public void SetMessageQueue(ILogger<EldaToManager.LogLevel> logger)
        {
            ServiceLogger = logger;
        }

        #endregion

        #region IEldaToService Members

        /// <summary>
        /// Return service status
        /// </summary>
        public string Status
        {
            get { return _Status; }
            set
            {
                // The event is raised only on a real change; assigning the current text stays
                // silent.
                if (_Status != value)
                {
                    _Status = value;
                    NotifyPropertyChanged("Status");
                }
            }
        }

        /// <summary>
        /// Return true, if service is running
        /// </summary>
        public bool IsRunning
        {
            get { return _IsRunning; }
            set
            {
                if (_IsRunning != value)
                {
                    _IsRunning = value;
                    NotifyPropertyChanged("IsRunning");
                }
            }
        }

        /// <summary>
        /// Return service name
        /// </summary>
        public string Name
        {
            get
            {
                return "VelteRa3Host";
            }
        }

        /// <summary>
        /// Return services description. It is a single row text.
        /// </summary>
        public string Description
        {
            get
            {
                return "AutoTezt3 szerver.";
            }
        }

        /// <summary>
        /// Method for start service
        /// </summary>
        public void Start()
        {
            // The window receives this service and is shown before IsRunning is set, so listeners
            // see the running flag only after the window exists.
            this.MainWindow = new frmMain(this);
            this.MainWindow.Show();

            // IsRunning is raised before Status, so listeners get the two notifications in that
            // order.
            this.IsRunning = true;
            this.Status = "Elindítva";
        }

        /// <summary>
        /// Method for stop service
        /// </summary>
        public void Stop()
        {
            // A null check lets Stop run before any Start, or twice in a row; clearing the
            // reference afterwards means ProgramFinish is only called once per started window.
            if (this.MainWindow != null)
                this.MainWindow.ProgramFinish();
            this.MainWindow = null;

            this.IsRunning = false;
            this.Status = "Leállítva";
        }

        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Event handler for property changing
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Property changing method
        /// </summary>
        /// <param name="propName">Property name (as string)</param>
        private void NotifyPropertyChanged(string propName)
        {
            // The event is null while nothing is subscribed, so it is raised only when a handler
            // exists.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        #endregion
    }
}
