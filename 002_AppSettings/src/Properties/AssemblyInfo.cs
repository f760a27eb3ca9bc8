using System.Reflection;

[assembly: AssemblyTitle("AppSettings")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: log4net.Config.XmlConfigurator(Watch = false)]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("AppSettings.Tests")]
