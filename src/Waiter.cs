using System;
using System.Threading;

namespace CleaningManager.Views
{
    /// <summary>
    /// Logs the user out after a spell without activity: the next ActivityOccurred on home goes back to Home.
    /// home starts it on the Android build only.
    /// </summary>
    public class Waiter
    {
        static readonly TimeSpan m_tsTimeOut = TimeSpan.FromMinutes(10);

        public static void run()
        {
            while (true)
            {
                Thread.Sleep(10000);
                if (DateTime.Now - App.ip.m_dtLastAction > m_tsTimeOut)
                    App.ip.m_bLogOut = true;
            }
        }
    }
}
