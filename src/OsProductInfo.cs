using Microsoft.Win32;

namespace SolleRel
{
    class OsProductInfo
    {
        /// <summary>
        /// Registry key where Windows keeps the product name and edition of the running system.
        /// </summary>
        const string CurrentVersionKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        /// <summary>
        /// Returns the product name, such as "Windows 7 Home Premium" or "Windows Server 2012 R2
        /// Standard". Main only prints it; the version checks use OsInfo.GetOSInfo.
        /// </summary>
        public string Name
        {
            get { return (string)Registry.GetValue(CurrentVersionKey, "ProductName", ""); }
        }

        /// <summary>
        /// Returns the edition ID, such as "HomePremium", "Starter", "HomeBasic", "Professional"
        /// or "ServerStandard". Main sorts clients by whether it contains Home, Start or Basic.
        /// </summary>
        public string Edition
        {
            get { return (string)Registry.GetValue(CurrentVersionKey, "EditionID", ""); }
        }
    }
}
