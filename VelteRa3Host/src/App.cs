using System;
using System.IO;
using System.Reflection;
using EldaTo.Toolbox;

namespace VelteRa3Host
{
    public static class App
    {
	    /// <summary>
	    /// Masking off the sign bit keeps the value non-negative after Environment.TickCount wraps
	    /// past int.MaxValue.
	    /// </summary>
	    public static int TickCount { get { return Environment.TickCount & int.MaxValue; } }
        
        /// <summary>
        /// Resolves to the folder of the started executable, not the current working directory
        /// (the folder of this assembly where no executable is known, as under a test runner).
        /// </summary>
        public static string ExeDir = Path.GetDirectoryName((System.Reflection.Assembly.GetEntryAssembly() ?? typeof(App).Assembly).Location);
        public static string TmpDir = ExeDir + "\\temp";

        internal static string IamVIP
        {
            get
            {
                string Password = "";
                byte[] EncodedPassword = new byte[] { /* ENCODED_PASSWORD_PLACEHOLDER */ };
                foreach (byte c in EncodedPassword)
                    Password += (char) (Util.RotateLeft(c, (Password.Length + 1) * 3) ^ 170);
                return Password;
            }
        }
    }
}
