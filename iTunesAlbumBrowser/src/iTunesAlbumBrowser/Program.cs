using System;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace iTunesAlbumBrowser
{
    public static class Program
    {
        public static MainForm AB;
        public static string Version = "1.9";
        public static bool Licenced = false;
        public static bool Beta = false;
        public static DateTime betaExpiry = new DateTime(2007, 12, 31);
        public static int Plays = 0;

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            AB = new MainForm();
            Application.Run(AB);
        }

        /// <summary>
        /// One log line; Console.Out is synchronized, so the background threads may call it too.
        /// </summary>
        public static void DoDebug(string msg)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + msg);
        }

        /// <summary>
        /// The ten-character reference code of this machine and user, quoted when buying a licence.
        /// </summary>
        public static string NewMachineFingerPrint
        {
            get
            {
                using (MD5 md5 = MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Environment.UserName));
                    return BitConverter.ToString(hash).Replace("-", "").Substring(0, 10);
                }
            }
        }
    }
}
