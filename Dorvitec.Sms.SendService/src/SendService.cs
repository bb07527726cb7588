/*
 * Windows service whose start launches one lowest-priority worker running Threads.SendThread and
 * whose stop aborts that same worker.
 */
using System.ServiceProcess;
using System.Threading;

namespace Dorvitec.Sms.SendService
{
    public partial class SendService : ServiceBase
    {
        private Thread _SendThread;

        public SendService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            SendThread.Start();
        }

        protected override void OnStop()
        {
            SendThread.Abort();
        }

        private Thread SendThread
        {
            get
            {
                if (_SendThread == null)
                {
                    // Created only on first access and cached, so OnStart and OnStop act on the
                    // same thread object.
                    _SendThread = new Thread(Threads.SendThread);
                    _SendThread.Priority = ThreadPriority.Lowest;
                }
                return _SendThread;
            }
        }
    }
}
