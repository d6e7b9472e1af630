// Stand-in for Windows: makes Mono report the Windows version given in WINDOWS_VERSION,
// then runs the exe named by its first argument and exits with the code that it returns.
using System;
using System.Reflection;

namespace WindowsHost
{
    class Program
    {
        static int Main(string[] args)
        {
            Version version = new Version(Environment.GetEnvironmentVariable("WINDOWS_VERSION"));
            typeof(Environment).GetField("os", BindingFlags.Static | BindingFlags.NonPublic)
                .SetValue(null, new OperatingSystem(PlatformID.Win32NT, version));

            return (int)Assembly.LoadFrom(args[0]).EntryPoint.Invoke(null, null);
        }
    }
}
