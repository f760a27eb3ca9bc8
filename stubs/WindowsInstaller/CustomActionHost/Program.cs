// Stand-in for the Windows Installer host's part in running one custom action: it creates a
// session with the given CustomActionData, calls the action by name and reports its result; an
// exception that escapes the action fails it, as it fails an install.
//   mono CustomActionHost.exe <assembly> <class> <action> ["KEY=value;KEY2=value2"]
using System;
using System.Reflection;
using Microsoft.Deployment.WindowsInstaller;

internal static class Program
{
    private static int Main(string[] args)
    {
        Type type = Assembly.LoadFrom(args[0]).GetType(args[1], true);
        Session session = new Session(new CustomActionData(args.Length > 3 ? args[3] : string.Empty), Console.Out);
        ActionResult result;
        try
        {
            result = (ActionResult)type.GetMethod(args[2]).Invoke(null, new object[] { session });
        }
        catch (TargetInvocationException ex)
        {
            Console.WriteLine(ex.InnerException);
            result = ActionResult.Failure;
        }

        Console.WriteLine(result);
        return result == ActionResult.Success ? 0 : 1;
    }
}
