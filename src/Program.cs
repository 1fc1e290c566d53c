using System;
using System.Windows.Forms;

namespace VideoLive
{
    internal static class Program
    {
        /// <summary>
        /// Starts VideoForm with the command line: camera MONIKER, pull URL CULTURE or pictures URL CULTURE.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new VideoForm(args));
        }
    }
}
