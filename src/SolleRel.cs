/*
 * Decides whether the running Windows installation is compatible with updates, then prints a
 * verdict and returns it as the process exit code. OsInfo gathers facts from Environment, the
 * shlwapi IsOS export, a check for explorer.exe and the system default UI language. OsProductInfo
 * supplies the version name and the edition. Main reads these once, then branches on architecture,
 * short version name, server or core, edition words and language. It returns 0 for incompatible
 * and one of 2 to 7 otherwise. English text is printed on every path, Russian text on some, and
 * most reports end with a details block whose helpers query the system again.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SolleRel
{
    /// <summary>
    /// Stateless wrapper over OS queries; each method reads the system afresh on every call, so
    /// nothing is cached between calls.
    /// </summary>
    class OsInfo
    {
        const int OS_ANYSERVER = 29;
        /// <summary>
        /// IsOS is bound by ordinal 437 rather than by name, so the EntryPoint string must keep the
        /// leading '#' for the ordinal lookup to work.
        /// </summary>
        [DllImport("shlwapi.dll", EntryPoint = "#437", SetLastError = true)]
        static extern bool IsOS(int os);

        /// <summary>
        /// The result is a 16-bit LANGID, compared as decimal values in GetAndCheckWindowsLanguage.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Auto)]
        static extern UInt16 GetSystemDefaultUILanguage();

        /// <summary>
        /// Result comes straight from IsOS with the OS_ANYSERVER selector; Main uses it to split
        /// server branches from client branches.
        /// </summary>
        public bool IsWindowsServer()
        {
            return IsOS(OS_ANYSERVER);
        }

        /// <summary>
        /// Reports true whenever SystemRoot\explorer.exe is missing, without consulting
        /// IsWindowsServer, so the value only means Server Core where Main reads it inside the
        /// server branch.
        /// </summary>
        public bool IsWindowsServerCore()
        {
            // Reads the process-level copy of SystemRoot; if it is unset, concatenating null gives
            // just "\explorer.exe", a path on the current drive's root.
            string sysRoot = Environment.GetEnvironmentVariable("SystemRoot", EnvironmentVariableTarget.Process);

            // Plain string concatenation is used, so SystemRoot must not already end with a
            // backslash for the path to have a single separator.
            string explorerExePath = sysRoot + @"\explorer.exe";

            return File.Exists(explorerExePath) is false;
        }
        /// <summary>
        /// Maps Environment.OSVersion to a short name that Main compares against exact literals;
        /// any unmatched platform or version yields the empty string.
        /// </summary>
        public string GetOSInfo()
        {
            OperatingSystem os = Environment.OSVersion;
            Version vs = os.Version;
            string osName = "";
            // The legacy platform family is told apart by Minor alone, since all three names share
            // the same Major.
            if (os.Platform == PlatformID.Win32Windows)
            {
                switch (vs.Minor)
                {
                    case 0:
                        osName = "95";
                        break;
                    case 10:
                        // Minor 10 is split by build number: build 2222 gives "98SE", any other
                        // build gives "98".
                        if (vs.Build == 2222)
                            osName = "98SE";
                        else
                            osName = "98";
                        break;
                    case 90:
                        osName = "Me";
                        break;
                    default:
                        break;
                }
            }
            else if (os.Platform == PlatformID.Win32NT)
            {
                // On NT the Major number selects the family first and Minor refines it; Major 3
                // gives "NT 3.51" whatever the Minor.
                switch (vs.Major)
                {
                    case 3:
                        osName = "NT 3.51";
                        break;
                    case 4:
                        osName = "NT 4.0";
                        break;
                    case 5:
                        if (vs.Minor == 0)
                            osName = "2000";
                        else if (vs.Minor == 1)
                            osName = "XP";
                        else if (vs.Minor == 2)
                            osName = "2003";
                        else
                            osName = "";
                        break;
                    // Major 6 covers four names by Minor, e.g. 6.1 gives "7" and 6.3 gives "8.1";
                    // an unlisted Minor such as 6.4 gives "".
                    case 6:
                        if (vs.Minor == 0)
                            osName = "Vista";
                        else if (vs.Minor == 1)
                            osName = "7";
                        else if (vs.Minor == 2)
                            osName = "8";
                        else if (vs.Minor == 3)
                            osName = "8.1";
                        else
                            osName = "";
                        break;
                    case 10:
                        // Windows 10 and 11 share Major 10, so the build decides: build 22000 or
                        // higher gives "11", build 19045 gives "10".
                        if (vs.Build >= 22000)
                            osName = "11";
                        else
                            osName = "10";
                        break;
                    default:
                        break;
                }
            }
            // Main treats "" the same as any unsupported name and sends it to the incompatible
            // branch.
            return osName;
        }
        /// <summary>
        /// Returns the number of a service pack string such as "Service Pack 1". Anything else,
        /// including an empty string, gives 0.
        /// </summary>
        public int GetServicePack()
        {
            OperatingSystem os = Environment.OSVersion;
            // The prefix is stripped before parsing, e.g. "Service Pack 2" becomes "2" and parses
            // to 2.
            if (!int.TryParse(os.ServicePack.Replace("Service Pack ", ""), out int n))
                n = 0;
            return n;
        }
        /// <summary>
        /// Any PROCESSOR_ARCHITECTURE value containing "64" is reported as "amd64". Everything else
        /// is "x86". A 32-bit process on 64-bit Windows reads PROCESSOR_ARCHITEW6432 instead, which
        /// holds the system's architecture.
        /// </summary>
        public string GetOSArchitecture()
        {
            string pa = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")
                ?? Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");
            if (pa.Contains("64"))
            {
                return "amd64";
            }
            return "x86";
        }
        /// <summary>
        /// Collapses the LANGID to one of three labels, and Main matches these exact strings; any
        /// ID other than the four listed, including other regional variants, gives "Other".
        /// </summary>
        public string GetAndCheckWindowsLanguage()
        {
            UInt16 res = GetSystemDefaultUILanguage();
            if (res == 1033 || res == 2057) //0x0409 0x0809
            {
                return "English";
            }
            else if (res == 1049 || res == 2073) //0x0419 0x0819
            {
                return "Russian";
            } 
            else
                return "Other";
        }
    }

    /// <summary>
    /// Holds the decision tree and the two report builders.
    /// </summary>
    class Program
    {
        /// <summary>
        /// The exit code carries the verdict: 0 incompatible, 2 fully compatible, 3 to 7 partly
        /// compatible for particular server, core, edition and language combinations.
        /// </summary>
        static int Main()
        {
            OsInfo osInfo = new OsInfo();

            OsProductInfo osProductInfo = new OsProductInfo();

            // The short name drives the version check, while osCodeName from OsProductInfo is only
            // used in messages.
            string osInfoStr = osInfo.GetOSInfo();

            string osCodeName = osProductInfo.Name;

            bool isServer = osInfo.IsWindowsServer();

            bool isServerCore = osInfo.IsWindowsServerCore();

            string osEdition = osProductInfo.Edition;

            string osArch = osInfo.GetOSArchitecture();

            string osLanguage = osInfo.GetAndCheckWindowsLanguage();

            string resultEng = "";
            string resultRus = "";

            // Architecture is checked before the version, so a 32-bit system returns 0 even with a
            // supported version; only the English text gets the details block here.
            if (osArch != "amd64")
            {
                resultEng = "\nOS Architecture: " + osArch + " is Incompatible with Updates.\n\n";
                resultEng += Create_CurrentOSConfig();

                resultRus += "\nАрхитектура ОС: " + osArch + " несовместима с обновлениями.\n\n";

                Console.WriteLine(resultEng);
                Console.WriteLine(resultRus);

                return 0; //Non compatible
            }

            // Only these four short names go on to the detailed checks; everything else, including
            // "", falls to the final else.
            if (osInfoStr == "7" || osInfoStr == "8.1" || osInfoStr == "10" || osInfoStr == "11")
            {
                if (isServer) //Server Windows
                {
                    // Core status is only consulted for servers; clients never reach this test.
                    if (isServerCore) //Server Core
                    {
                        // Server Core reporting "7" is rejected regardless of language.
                        if (osInfoStr == "7")
                        {
                            resultEng = "\nServer OS Version: " + osCodeName + "\nwith Edition:  " + osEdition + "\nis Incompatible with Updates.\n\n";
                            resultEng += Create_CurrentOSConfig();

                            resultRus = "\nВерсия серверной ОС Windows: " + osCodeName + "\nв редакции: " + osEdition + "\nнесовместима с обновлениями.\n\n";
                            resultRus += Create_CurrentOSConfigRus();

                            Console.WriteLine(resultEng);
                            Console.WriteLine(resultRus);

                            return 0; //Core7 - Non compatible
                        }
                        else
                        {
                            // Core servers: Russian gives 4, English gives 5, Other gives 0; only
                            // the Russian branch also prints Russian text.
                            if (osLanguage == "Russian")
                            {
                                resultEng = "\nServer OS Edition: " + osEdition + "\nwith Language: " + osLanguage +
                                    "\nis Partly Compatible with Updates.\n\n";
                                resultEng += Create_CurrentOSConfig();

                                resultRus = "\nРедакция серверной ОС Windows: " + osEdition + "\nна языке: " + osLanguage +
                                    "\nчастично совместима с обновлениями.\n\n";
                                resultRus += Create_CurrentOSConfigRus();

                                Console.WriteLine(resultEng);
                                Console.WriteLine(resultRus);

                                return 4; //CoreLanguageRus - Partly compatible
                            } 
                            else if (osLanguage == "English")
                            {
                                resultEng = "\nServer OS Edition: " + osEdition + "\nwith Language: " + osLanguage +
                                    "\nis Partly Compatible with Updates.\n\n";
                                resultEng += Create_CurrentOSConfig();

                                Console.WriteLine(resultEng);

                                return 5; //CoreLanguageEng - Partly compatible
                            }
                            else
                            {
                                resultEng = "\nServer OS Edition: " + osEdition + "\nwith Language: " + osLanguage + "\n" +
                                    "\nis Incompatible with Updates.\n\n";
                                resultEng += Create_CurrentOSConfig();

                                Console.WriteLine(resultEng);

                                return 0; //CoreLanguageOther - Non compatible
                            }
                        }
                    }
                    else
                    {
                        // Non-core servers reuse the codes of client editions without the listed
                        // words: Russian 2, English 3, Other 0.
                        if (osLanguage == "Russian")
                        {
                            resultEng = "\nServer OS Edition: " + osEdition + "\nwith Language: " + osLanguage +
                                "\nis Fully Compatible with Updates.\n\n";
                            resultEng += Create_CurrentOSConfig();

                            resultRus = "\nРедакция серверной ОС Windows: " + osEdition + "\nна языке: " + osLanguage +
                                "\nполностью совместима с обновлениями.\n\n";
                            resultRus += Create_CurrentOSConfigRus();

                            Console.WriteLine(resultEng);
                            Console.WriteLine(resultRus);

                            return 2; //NoCoreLanguageRus - Fully compatible
                        }
                        else if (osLanguage == "English")
                        {
                            resultEng = "\nServer OS Edition: " + osEdition + "\nwith Language: " + osLanguage +
                                "\nis Partly Compatible with Updates.\n\n";
                            resultEng += Create_CurrentOSConfig();

                            Console.WriteLine(resultEng);

                            return 3; //NoCoreLanguageEng - Partly compatible
                        }
                        else
                        {
                            resultEng = "\nServer OS Edition: " + osEdition + "\nwith Language: " + osLanguage + 
                                "\n\nis Incompatible with Updates.\n\n";
                            resultEng += Create_CurrentOSConfig();

                            Console.WriteLine(resultEng);

                            return 0; //NoCoreLanguageOhter - Non compatible
                        }
                    }
                }
                else //Client Windows
                {
                    // Substring checks are case-sensitive, so an edition such as "Home Premium"
                    // matches, while "Professional" or "home" does not.
                    if (osEdition.Contains("Home") || osEdition.Contains("Start") || osEdition.Contains("Basic"))
                    {
                        // Editions matching those words get their own codes: Russian 6, English 7,
                        // Other 0.
                        if (osLanguage == "Russian")
                        {
                            resultEng = "\nClient OS Edition: " + osEdition + "\nwith Language: " + osLanguage + 
                                "\nis Partly Compatible with Updates.\n\n";
                            resultEng += Create_CurrentOSConfig();

                            resultRus = "\nРедакция клиетской ОС Windows: " + osEdition + "\nна языке: " + osLanguage +
                                "\nчастично совместима с обновлениями.\n\n";
                            resultRus += Create_CurrentOSConfigRus();

                            Console.WriteLine(resultEng);
                            Console.WriteLine(resultRus);

                            return 6; //EmbededLanguageRus - Partly compatible
                        }
                        else if (osLanguage == "English")
                        {
                            resultEng = "\nClient OS Edition: " + osEdition + "\nwith Language: " + osLanguage +
                                "\nis Partly Compatible with Updates.\n\n";
                            resultEng += Create_CurrentOSConfig();

                            Console.WriteLine(resultEng);

                            return 7; //EmbededLanguageEng - Partly compatible
                        }
                        else
                        {
                            resultEng = "\nClient OS Edition: " + osEdition + "\nwith Language: " + osLanguage +
                                "\n\nis Incompatible with Updates.\n\n";
                            resultEng += Create_CurrentOSConfig();

                            Console.WriteLine(resultEng);

                            return 0; //EmbededLanguageOther - Non compatible
                        }
                    }
                    else
                    {
                        // Remaining client editions: Russian 2, English 3, Other 0.
                        if (osLanguage == "Russian")
                        {
                            resultEng = "\nClient OS Edition: " + osEdition + "\nwith Language: " + osLanguage +
                                "\nis Fully Compatible with Updates.\n\n";
                            resultEng += Create_CurrentOSConfig();

                            resultRus = "\nРедакция клиетской ОС Windows: " + osEdition + "\nна языке: " + osLanguage +
                                "\nполностью совместима с обновлениями.\n\n";
                            resultRus += Create_CurrentOSConfigRus();

                            Console.WriteLine(resultEng);
                            Console.WriteLine(resultRus);

                            return 2; //NotEmbededLanguageRus - Fully compatible
                        }
                        else if (osLanguage == "English")
                        {
                            resultEng = "\nClient OS Edition: " + osEdition + "\nwith Language: " + osLanguage +
                                "\nis Partly Compatible with Updates.\n\n";
                            resultEng += Create_CurrentOSConfig();

                            Console.WriteLine(resultEng);

                            return 3; //NotEmbededLanguageEng - Partly compatible
                        }
                        else
                        {
                            resultEng = "\nClient OS Edition: " + osEdition + "\nwith Language: " + osLanguage +
                                "\n\nis Incompatible with Updates.\n\n";
                            resultEng += Create_CurrentOSConfig();

                            Console.WriteLine(resultEng);

                            return 0; //NotEmbededLanguageOther - Non compatible
                        }
                    }
                }
            }
            else
            {
                // An unsupported version name is reported with the name from OsProductInfo, not the
                // short name that drove the decision.
                resultEng = "\nOS Version Name: " + osCodeName + "\nis Incompatible with Updates.\n\n";
                resultEng += Create_CurrentOSConfig();

                resultRus = "\nВерсия операционной системы Windows: " + osCodeName + "\nнесовместима с обновлениями.\n\n";
                resultRus += Create_CurrentOSConfigRus();

                Console.WriteLine(resultEng);
                Console.WriteLine(resultRus);
            }

            // Only the unsupported-version branch reaches this line; every other path has already
            // returned.
            return 0; //OtherOS - Non compatible
        }

        /// <summary>
        /// Builds fresh OsInfo and OsProductInfo objects and queries everything again instead of
        /// taking Main's values, so the block reflects a second read of the system.
        /// </summary>
        static string Create_CurrentOSConfig()
        {
            OsInfo osInfo = new OsInfo();

            OsProductInfo osProductInfo = new OsProductInfo();

            string osCodeName = osProductInfo.Name;

            bool isServer = osInfo.IsWindowsServer();

            // Computed for every machine, so a client without explorer.exe also shows "Is Core:
            // true" here.
            bool isServerCore = osInfo.IsWindowsServerCore();

            string osEdition = osProductInfo.Edition;

            string osArch = osInfo.GetOSArchitecture();

            string osLanguage = osInfo.GetAndCheckWindowsLanguage();

            string osSettings = "";

            // Order of steps matters only for layout: header, underline, then one "Label: value"
            // line per fact, with a blank line after the last.
            osSettings += "Windows Operation System Details:\n";
            osSettings += "---------------------------------\n";

            osSettings += "Architecture: " + osArch + "\n";
            osSettings += "Version Name: " + osCodeName + "\n";
            osSettings += "Version Edition: " + osEdition + "\n";
            osSettings += "Default Language: " + osLanguage + "\n";
            // Booleans are written as lowercase "true" or "false" text rather than through
            // bool.ToString, which gives "True" or "False".
            osSettings += "Is Server: " + (isServer ? "true" : "false") + "\n";
            osSettings += "Is Core: " + (isServerCore ? "true" : "false") + "\n\n";

            return osSettings;
        }

        /// <summary>
        /// Same queries and order as Create_CurrentOSConfig with Russian labels; the language value
        /// and the true or false flags stay in English as returned by the queries.
        /// </summary>
        static string Create_CurrentOSConfigRus()
        {
            OsInfo osInfo = new OsInfo();

            OsProductInfo osProductInfo = new OsProductInfo();

            string osCodeName = osProductInfo.Name;

            bool isServer = osInfo.IsWindowsServer();

            bool isServerCore = osInfo.IsWindowsServerCore();

            string osEdition = osProductInfo.Edition;

            string osArch = osInfo.GetOSArchitecture();

            string osLanguage = osInfo.GetAndCheckWindowsLanguage();

            string osSettings = "";

            osSettings += "Информация об установленной\n";
            osSettings += "операционной системе Windows:\n";
            osSettings += "-----------------------------\n";

            osSettings += "Архитектура ОС: " + osArch + "\n";
            osSettings += "Имя ОС: " + osCodeName + "\n";
            osSettings += "Редакция ОС: " + osEdition + "\n";
            osSettings += "Язык по умолчанию: " + osLanguage + "\n";
            osSettings += "Является сервером: " + (isServer ? "true" : "false") + "\n";
            osSettings += "Редакция Core: " + (isServerCore ? "true" : "false") + "\n\n";

            return osSettings;
        }
    }
}
