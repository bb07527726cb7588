using System.ServiceProcess;
using System.Threading;

namespace Dorvitec.Services
{
    /// <summary>
    /// 服务对象
    /// </summary>
    public partial class SmsService : ServiceBase
    {
        /// <summary>
        /// 生日短信发送线程
        /// </summary>
        private Thread SendThread;

        /// <summary>
        /// 缺省构造函数
        /// </summary>
        public SmsService()
        {
            InitializeComponent();
            // The thread is built once here; the service can start it only once per process.
            InitThread();
        }

        /// <summary>
        /// OnStart
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            SendThread.Start();
        }

        /// <summary>
        /// OnStop
        /// </summary>
        protected override void OnStop()
        {
            // Aborting can interrupt a send in progress, leaving the log without its closing line.
            SendThread.Abort();
        }

        /// <summary>
        /// 构建线程
        /// </summary>
        private void InitThread()
        {
            //生日短信发送线程
            SendThread = new Thread(Threads.SendThread);
            // The lowest priority keeps the polling loop from competing with other work.
            SendThread.Priority = ThreadPriority.Lowest;
        }

    }
}
