/*
 * Registers the Windows service with the install framework to run as LocalSystem and start
 * automatically, then starts it as soon as installation finishes.
 */
using System.Collections.Generic;
using System.ServiceProcess;
using System.ComponentModel;
using System.Configuration.Install;
using System.Collections;

namespace Ixlevik.Licensing
{
    [RunInstaller(true)]
    public class MyServiceInstaller : Installer
    {
        public MyServiceInstaller()
        {

            ServiceProcessInstaller process =
                                    new ServiceProcessInstaller();
            ServiceInstaller serviceAdmin = 
                                    new ServiceInstaller();
            process.Account = ServiceAccount.LocalSystem;
            serviceAdmin.DisplayName = "NodedV2";
            serviceAdmin.Description = "Ixlevik license deamon V2";
            serviceAdmin.StartType = ServiceStartMode.Automatic;
            // This must be the same name that Service sets in its constructor, because
            // OnAfterInstall looks the service up by this constant.
            serviceAdmin.ServiceName = Service.SERVICENAME;

            Installers.Add(process);
            Installers.Add(serviceAdmin);
        }

        protected override void OnAfterInstall(IDictionary savedState)
        {
            // The base call runs first so the installers finish registering the service, and the
            // controller below can then find it by name.
            base.OnAfterInstall(savedState);

            ServiceController newcontroller = 
                                new System.ServiceProcess.ServiceController(Service.SERVICENAME);
            if (newcontroller != null)
            {
                newcontroller.Start();
            }            
        }
    }
}
