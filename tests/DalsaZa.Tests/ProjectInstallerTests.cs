/*
 * Finds the single installer class that installutil would run, creates it, and checks that both
 * the installer and the service carry the same service name and that the service installs under
 * the LocalSystem account.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;
using Xunit;

public class ProjectInstallerTests
{
    [Fact]
    public void InstallsTheServiceUnderItsOwnNameAsLocalSystem()
    {
        // installutil runs each type of the assembly marked [RunInstaller(true)]
        Type installerType = typeof(DalsaZa.Service1).Assembly.GetTypes()
            .Single(t => t.GetCustomAttributes(typeof(RunInstallerAttribute), false).Cast<RunInstallerAttribute>().Any(a => a.RunInstaller));
        // The cast holds only if the marked type derives from Installer; otherwise the test fails
        // with InvalidCastException.
        Installer installer = (Installer)Activator.CreateInstance(installerType);

        Assert.Equal("TalteTra", installer.Installers.OfType<ServiceInstaller>().Single().ServiceName);
        Assert.Equal("TalteTra", new DalsaZa.Service1().ServiceName);
        Assert.Equal(ServiceAccount.LocalSystem, installer.Installers.OfType<ServiceProcessInstaller>().Single().Account);
    }
}
