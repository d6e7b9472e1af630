/*
 * Runs the built SolleRel.exe under Mono and checks its exit code and printed verdict for each
 * kind of system. WindowsHost.exe is started first; it sets the Windows version Mono reports from
 * WINDOWS_VERSION and then calls SolleRel's entry point in the same process, so the exit code is
 * SolleRel's. Run builds a throwaway Mono registry folder holding ProductName and EditionID under
 * the key OsProductInfo reads, plus a SystemRoot folder, passes the other facts in environment
 * variables, and deletes the folder afterwards. Each test only calls Run and compares results, so
 * the cases share no state.
 */
using System.Diagnostics;
using System.Text;
using Xunit;

namespace SolleRel.Tests;

/// <summary>
/// Runs the built SolleRel.exe under Mono through the stand-in for Windows in stubs/, each case
/// with its own registry folder and SystemRoot.
/// </summary>
public class VerdictTests
{
    /// <summary>
    /// This expects the test output folder to be
    /// tests/bin/&lt;Configuration&gt;/&lt;framework&gt;/, so four steps up reach the folder that
    /// holds src, stubs and tests.
    /// </summary>
    static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    /// <summary>
    /// The framework folder's parent is the configuration folder, for example Debug, so the exes
    /// are taken from the same configuration as the tests.
    /// </summary>
    static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;

    static (int ExitCode, string Output) Run(string arch, string version, string name, string edition,
        bool server, bool core, int language, string? wow64Arch = null)
    {
        // Each call gets a fresh folder so runs never see another case's registry values, and the
        // finally block deletes it even when starting the process throws.
        DirectoryInfo temp = Directory.CreateTempSubdirectory("sollerel");
        try
        {
            // Mono stores a registry key as a folder with a values.xml file below
            // MONO_REGISTRY_PATH; the lower-case path still matches because MONO_IOMAP is set to
            // all further down.
            string key = Path.Combine(temp.FullName, "registry/LocalMachine/software/microsoft/windows nt/currentversion");
            Directory.CreateDirectory(key);
            // Name and edition go into the XML as raw text, so the test data uses no characters
            // that XML would need escaped.
            File.WriteAllText(Path.Combine(key, "values.xml"),
                $"<values><value name=\"ProductName\" type=\"string\">{name}</value>" +
                $"<value name=\"EditionID\" type=\"string\">{edition}</value></values>");
            // Only cases that are not Core get an explorer.exe in SystemRoot, so Core cases depend
            // on its absence to be reported with Is Core: true.
            string systemRoot = Directory.CreateDirectory(Path.Combine(temp.FullName, "Windows")).FullName;
            if (!core)
                File.WriteAllText(Path.Combine(systemRoot, "explorer.exe"), "");

            // Output is decoded as UTF-8 because the Russian verdict lines are compared; LANG
            // below asks Mono to write UTF-8.
            var start = new ProcessStartInfo("mono")
            {
                RedirectStandardOutput = true,
                StandardOutputEncoding = Encoding.UTF8,
            };
            start.ArgumentList.Add(Path.Combine(Root, "stubs/WindowsHost/bin", Configuration, "net48/WindowsHost.exe"));
            start.ArgumentList.Add(Path.Combine(Root, "src/bin", Configuration, "net48/SolleRel.exe"));
            // Native libraries are looked up in stubs/bin first.
            start.Environment["LD_LIBRARY_PATH"] = Path.Combine(Root, "stubs/bin");
            start.Environment["MONO_REGISTRY_PATH"] = Path.Combine(temp.FullName, "registry");
            start.Environment["MONO_IOMAP"] = "all";
            start.Environment["LANG"] = "C.UTF-8";
            start.Environment["WINDOWS_VERSION"] = version;
            start.Environment["WINDOWS_SERVER"] = server ? "1" : "0";
            start.Environment["WINDOWS_UI_LANGUAGE"] = language.ToString();
            start.Environment["PROCESSOR_ARCHITECTURE"] = arch;
            // This variable is set only for a 32-bit process on a 64-bit system, the case the
            // architecture test covers.
            if (wow64Arch != null)
                start.Environment["PROCESSOR_ARCHITEW6432"] = wow64Arch;
            start.Environment["SystemRoot"] = systemRoot;

            using Process process = Process.Start(start)!;
            // All output is read before WaitForExit, so the child can never stall on a full pipe
            // while the test waits for it to exit.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }
        finally
        {
            temp.Delete(true);
        }
    }

    /// <summary>
    /// Windows language IDs for US English, Russian and German.
    /// </summary>
    const int English = 1033, Russian = 1049, German = 1031;

    /// <summary>
    /// Each row gives architecture, version, product name, edition, server, core, UI language,
    /// expected exit code, then the English verdict and, when Russian is printed, the Russian one.
    /// German systems always show Language: Other, a blank line, and exit code 0.
    /// </summary>
    [Theory]
    [InlineData("x86", "10.0.19045", "Windows 10 Pro", "Professional", false, false, Russian, 0,
        "OS Architecture: x86 is Incompatible with Updates.", "Архитектура ОС: x86 несовместима с обновлениями.")]
    [InlineData("AMD64", "5.1.2600", "Windows XP Professional x64 Edition", "Professional", false, false, Russian, 0,
        "OS Version Name: Windows XP Professional x64 Edition\nis Incompatible with Updates.",
        "Версия операционной системы Windows: Windows XP Professional x64 Edition\nнесовместима с обновлениями.")]
    [InlineData("AMD64", "6.1.7601", "Windows Server 2008 R2 Standard", "ServerStandard", true, true, Russian, 0,
        "Server OS Version: Windows Server 2008 R2 Standard\nwith Edition:  ServerStandard\nis Incompatible with Updates.",
        "Версия серверной ОС Windows: Windows Server 2008 R2 Standard\nв редакции: ServerStandard\nнесовместима с обновлениями.")]
    [InlineData("AMD64", "6.3.9600", "Windows Server 2012 R2 Standard", "ServerStandard", true, true, Russian, 4,
        "Server OS Edition: ServerStandard\nwith Language: Russian\nis Partly Compatible with Updates.",
        "Редакция серверной ОС Windows: ServerStandard\nна языке: Russian\nчастично совместима с обновлениями.")]
    [InlineData("AMD64", "10.0.17763", "Windows Server 2019 Datacenter", "ServerDatacenter", true, true, English, 5,
        "Server OS Edition: ServerDatacenter\nwith Language: English\nis Partly Compatible with Updates.")]
    [InlineData("AMD64", "10.0.17763", "Windows Server 2019 Datacenter", "ServerDatacenter", true, true, German, 0,
        "Server OS Edition: ServerDatacenter\nwith Language: Other\n\nis Incompatible with Updates.")]
    [InlineData("AMD64", "10.0.20348", "Windows Server 2022 Standard", "ServerStandard", true, false, Russian, 2,
        "Server OS Edition: ServerStandard\nwith Language: Russian\nis Fully Compatible with Updates.",
        "Редакция серверной ОС Windows: ServerStandard\nна языке: Russian\nполностью совместима с обновлениями.")]
    [InlineData("AMD64", "6.1.7601", "Windows Server 2008 R2 Standard", "ServerStandard", true, false, English, 3,
        "Server OS Edition: ServerStandard\nwith Language: English\nis Partly Compatible with Updates.")]
    [InlineData("AMD64", "10.0.20348", "Windows Server 2022 Standard", "ServerStandard", true, false, German, 0,
        "Server OS Edition: ServerStandard\nwith Language: Other\n\nis Incompatible with Updates.")]
    [InlineData("AMD64", "6.1.7601", "Windows 7 Home Premium", "HomePremium", false, false, Russian, 6,
        "Client OS Edition: HomePremium\nwith Language: Russian\nis Partly Compatible with Updates.",
        "Редакция клиетской ОС Windows: HomePremium\nна языке: Russian\nчастично совместима с обновлениями.")]
    [InlineData("AMD64", "6.1.7601", "Windows 7 Starter", "Starter", false, false, English, 7,
        "Client OS Edition: Starter\nwith Language: English\nis Partly Compatible with Updates.")]
    [InlineData("AMD64", "6.1.7601", "Windows 7 Home Basic", "HomeBasic", false, false, German, 0,
        "Client OS Edition: HomeBasic\nwith Language: Other\n\nis Incompatible with Updates.")]
    [InlineData("AMD64", "10.0.22631", "Windows 11 Pro", "Professional", false, false, Russian, 2,
        "Client OS Edition: Professional\nwith Language: Russian\nis Fully Compatible with Updates.",
        "Редакция клиетской ОС Windows: Professional\nна языке: Russian\nполностью совместима с обновлениями.")]
    [InlineData("AMD64", "6.3.9600", "Windows 8.1 Pro", "Professional", false, false, English, 3,
        "Client OS Edition: Professional\nwith Language: English\nis Partly Compatible with Updates.")]
    [InlineData("AMD64", "10.0.19045", "Windows 10 Enterprise", "Enterprise", false, false, German, 0,
        "Client OS Edition: Enterprise\nwith Language: Other\n\nis Incompatible with Updates.")]
    public void Main_GivesTheVerdictForEachSystem(string arch, string version, string name, string edition,
        bool server, bool core, int language, int exitCode, params string[] verdict)
    {
        (int code, string output) = Run(arch, version, name, edition, server, core, language);

        // Each expected line must appear whole, with a line break on both sides.
        Assert.Equal(exitCode, code);
        foreach (string line in verdict)
            Assert.Contains("\n" + line + "\n", output);
        // A Russian line is expected exactly when two lines are given; every Russian verdict
        // contains this word, so single-line cases must print no Russian verdict at all.
        Assert.Equal(verdict.Length > 1, output.Contains("совместима"));
    }

    [Fact]
    public void Main_TakesTheSystemsArchitectureIn32BitProcesses()
    {
        (int code, string output) = Run("x86", "10.0.19045", "Windows 10 Pro", "Professional", false, false, Russian,
            "AMD64");

        // With PROCESSOR_ARCHITECTURE x86 and PROCESSOR_ARCHITEW6432 AMD64, the system counts as
        // amd64, so Windows 10 Pro in Russian gets code 2, not the x86 rejection.
        Assert.Equal(2, code);
        Assert.Contains("\nArchitecture: amd64\n", output);
    }

    [Fact]
    public void ConfigurationBlocks_CarryTheSystemsValues()
    {
        (int code, string output) = Run("AMD64", "6.3.9600", "Windows Server 2012 R2 Datacenter", "ServerDatacenter",
            true, true, 2073);

        // Language 2073 is expected to be reported as Russian, giving the same code 4 as the
        // Russian 2012 R2 Core row above.
        Assert.Equal(4, code);
        // The English and Russian configuration blocks must list the same values in the same
        // order, with booleans printed in lower case.
        Assert.Contains("Architecture: amd64\nVersion Name: Windows Server 2012 R2 Datacenter\n" +
            "Version Edition: ServerDatacenter\nDefault Language: Russian\nIs Server: true\nIs Core: true\n", output);
        Assert.Contains("Архитектура ОС: amd64\nИмя ОС: Windows Server 2012 R2 Datacenter\n" +
            "Редакция ОС: ServerDatacenter\nЯзык по умолчанию: Russian\nЯвляется сервером: true\nРедакция Core: true\n", output);
    }
}
