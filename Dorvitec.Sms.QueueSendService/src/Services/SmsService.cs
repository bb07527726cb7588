/*
 * Runs the sender as a Windows service. The constructor creates a lowest-priority thread for
 * Threads.SendThread, OnStart starts that thread, and OnStop aborts it.
 */
using System.Threading;
using Torvoza.Core;
using System.Data.SqlClient;
using Dorvitec.TCommons;
using Dorvitec.Sms.Settings;
using System.ServiceProcess;

namespace Dorvitec.Services
{
    public partial class SmsService : ServiceBase
    {
#region 字段

        private Thread SendThread;

#endregion

#region 构造函数

        public SmsService()
        {
            InitializeComponent();
            InitThread();
        }
#endregion
#region 业务方法

        protected override void OnStart(string[] args)
        {
            //启动线程
            this.SendThread.Start();
        }

        protected override void OnStop()
        {
            this.SendThread.Abort();
        }

        /// <summary>
        /// 初始化线程
        /// </summary>
        private void InitThread()
        {

            // Created in the constructor, so OnStart only has to start it.
            this.SendThread = new Thread(Threads.SendThread);
            this.SendThread.Priority = ThreadPriority.Lowest;

        }
#endregion

    }
}
