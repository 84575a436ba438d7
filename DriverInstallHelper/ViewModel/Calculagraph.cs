using System.Threading;

namespace DriverInstallHelper.ViewModel
{
    public delegate void TimeoutCaller(object userdata);

    /// <summary>
    /// Raises TimeOver once when Timeout seconds pass after Start or the last Reset.
    /// </summary>
    public class Calculagraph
    {
        private readonly object userdata;
        private readonly object sync = new object();
        private Timer timer;

        /// <summary>
        /// In seconds.
        /// </summary>
        public int Timeout { get; set; }

        public event TimeoutCaller TimeOver;

        public Calculagraph(object userdata)
        {
            this.userdata = userdata;
        }

        public void Start()
        {
            lock (sync)
            {
                Stop();
                timer = new Timer(OnTimeOver, null, Timeout * 1000, System.Threading.Timeout.Infinite);
            }
        }

        public void Reset()
        {
            lock (sync)
            {
                if (timer != null)
                {
                    timer.Change(Timeout * 1000, System.Threading.Timeout.Infinite);
                }
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                if (timer != null)
                {
                    timer.Dispose();
                    timer = null;
                }
            }
        }

        private void OnTimeOver(object state)
        {
            Stop();
            if (TimeOver != null)
            {
                TimeOver(userdata);
            }
        }
    }
}
