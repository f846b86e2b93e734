/*
 * Windows service whose start and stop are handed to ConsoleApp.
 */
using System.ServiceProcess;
using Ixlevik.RpFramework.Server.Core;
using System.ComponentModel;
using System.Configuration.Install;

namespace    Ixlevik.Licensing
{
    public class Service : ServiceBase
    {
        public const string SERVICENAME = "nodedV2 Service";
        private System.ComponentModel.IContainer components = null;
        public Service()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so SERVICENAME replaces the name set there; the
            // installer uses the same constant.
            ServiceName = SERVICENAME;
        }

        protected override void OnStart(string[] args)
        {
            ConsoleApp.Start(false);
        }

        protected override void OnStop()
        {
            ConsoleApp.Stop();
        }

        /// <summary>
        /// The component container is disposed only on an explicit Dispose call, not during
        /// finalization.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "Service1";
        }
    
    }    
}
