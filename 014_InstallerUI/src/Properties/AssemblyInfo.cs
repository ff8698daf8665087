using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

// Names the bootstrapper application class the Burn engine's host creates from this assembly.
[assembly: BootstrapperApplication(typeof(InstallerUI.MelbevoInstaller))]
