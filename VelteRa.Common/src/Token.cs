using System;
using EldaTo.Toolbox;

namespace VelteRa.Common
{
    /// <summary>
    /// Token record of the central database, found by its code.
    /// </summary>
    public class Token : DataModel
    {
        private String _Code;

        public String Code
        {
            get { return _Code; }
            set { SetAndNotify(ref value, ref _Code, "Code"); }
        }
    }
}
