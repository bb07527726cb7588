using System.ComponentModel;

namespace Dorvitec.Services {
    /// <summary>
    /// 对象设计器
    /// </summary>
    public partial class SmsService {
        private IContainer components = null;

        /// <summary>
        /// 备置资源
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 初始化组件
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
    }
}
