using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("SmartCard")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: Guid("5b9f3c2e-7d41-4a8e-9c6b-2f0e8a1d4c73")]
[assembly: InternalsVisibleTo("SmartCard.Tests")]
[assembly: log4net.Config.XmlConfigurator(Watch = false)]
