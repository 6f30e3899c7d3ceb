using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace EldaTo.Toolbox
{
    /// <summary>
    /// Shared helpers of the program: random source, the byte-per-character encoding of the serial
    /// protocols, UI thread calls and mail.
    /// </summary>
    public static class Util
    {
        public static readonly Random Rnd = new Random();

        /// <summary>
        /// ISO-8859-1: every byte maps to the character of the same code and back.
        /// </summary>
        public static readonly Encoding ExtendedASCII = Encoding.GetEncoding("iso-8859-1");

        /// <summary>
        /// Rotates the 8 bits of the value to the left.
        /// </summary>
        public static byte RotateLeft(byte value, int count)
        {
            count &= 7;
            return (byte)((value << count) | (value >> (8 - count)));
        }

        /// <summary>
        /// Runs the action on the UI thread (the application's dispatcher unless one is given) and
        /// waits for it. Without a dispatcher, or on the UI thread, it runs directly.
        /// </summary>
        public static void RunUiAction(Action action, Dispatcher dispatcher = null)
        {
            dispatcher = dispatcher ?? Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }

        public static Task RunUiActionAsync(Action action, Dispatcher dispatcher = null)
        {
            dispatcher = dispatcher ?? Application.Current?.Dispatcher;
            if (dispatcher == null)
                return Task.Run(action);
            return dispatcher.InvokeAsync(action).Task;
        }

        public static Task RunActionAsync(Action action) => Task.Run(action);

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);
        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Restores the window and brings it to the front. Where there is no user32 it does nothing.
        /// </summary>
        public static void WindowToFront(IntPtr handle)
        {
            try
            {
                ShowWindow(handle, 9); // SW_RESTORE
                SetForegroundWindow(handle);
            }
            catch (DllNotFoundException) { }
            catch (EntryPointNotFoundException) { }
        }

        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            var parent = child == null ? null : VisualTreeHelper.GetParent(child);
            while (parent != null && !(parent is T))
                parent = VisualTreeHelper.GetParent(parent);
            return parent as T;
        }

        /// <summary>
        /// Sends a mail through the SMTP server with the attachments (file name - content).
        /// </summary>
        public static void SendMail(string smtpHost, string to, string subject, string body, Dictionary<string, byte[]> attachments)
        {
            using (var message = new MailMessage("VelteRa3@" + smtpHost, to, subject, body))
            using (var client = new SmtpClient(smtpHost))
            {
                if (attachments != null)
                    foreach (var item in attachments)
                        message.Attachments.Add(new Attachment(new MemoryStream(item.Value), item.Key));
                client.Send(message);
            }
        }
    }
}
