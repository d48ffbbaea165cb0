using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Caltavex.Utils.Trace;
using Microsoft.Win32;

namespace Caltavex
{
    /// <summary>
    /// Lists the installed products: RegProduct from the registry's uninstall keys, MsiProduct from
    /// the Windows Installer (msi.dll).
    /// </summary>
    public static class ProductUtils
    {
        private const string UNINSTALL_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string UNINSTALL_KEY_32 = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
        private const uint ERROR_SUCCESS = 0;
        private const uint ERROR_MORE_DATA = 234;
        private const uint ERROR_NO_MORE_ITEMS = 259;
        private const uint MSIINSTALLCONTEXT_MACHINE = 4;
        private const uint MSIINSTALLCONTEXT_ALL = 7;

        /// <summary>The products of that kind; with includeUserProducts also those installed for the current user only.</summary>
        public static IEnumerable<T> ListProducts<T>(Tracer tracer, bool includeUserProducts) where T : Product
        {
            List<Product> products = new List<Product>();
            if (typeof(T) == typeof(MsiProduct))
            {
                ListMsiProducts_(tracer, includeUserProducts, products);
            }
            else
            {
                bool is64BitOS = Environment.Is64BitOperatingSystem;
                using (RegistryKey machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, is64BitOS ? RegistryView.Registry64 : RegistryView.Default))
                {
                    ListRegProducts_(tracer, machine, UNINSTALL_KEY, is64BitOS, false, products);
                    if (is64BitOS)
                    {
                        ListRegProducts_(tracer, machine, UNINSTALL_KEY_32, false, false, products);
                    }
                }
                if (includeUserProducts)
                {
                    ListRegProducts_(tracer, Registry.CurrentUser, UNINSTALL_KEY, false, true, products);
                }
            }
            return products.OfType<T>();
        }

        /// <summary>
        /// The products of a path: for MsiProduct, the products whose cached package is that path;
        /// for RegProduct, the products whose install location holds that file.
        /// </summary>
        public static IEnumerable<T> GetProduct<T>(Tracer tracer, string path) where T : Product
        {
            List<T> found = new List<T>();
            foreach (T product in ListProducts<T>(tracer, true))
            {
                MsiProduct msi = product as MsiProduct;
                bool matches = msi != null
                    ? string.Equals(msi.CachedMSI, path, StringComparison.OrdinalIgnoreCase)
                    : !string.IsNullOrEmpty(product.InstallLocation) &&
                      path.StartsWith(product.InstallLocation.TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase);
                if (matches)
                {
                    found.Add(product);
                }
                else if (msi != null)
                {
                    msi.Dispose();
                }
            }
            return found;
        }

        /// <summary>
        /// Whether the folder belongs to one application rather than being a general location: the
        /// system folders, the program and common files roots, the profile, desktop and temporary
        /// folders, and a drive's root are general.
        /// </summary>
        public static bool IsPathPrivate(string folder, Tracer tracer)
        {
            string full = System.IO.Path.GetFullPath(folder).TrimEnd('\\', '/');
            if (System.IO.Path.GetPathRoot(full).TrimEnd('\\', '/') == full)
            {
                return false;
            }
            Environment.SpecialFolder[] general =
            {
                Environment.SpecialFolder.Windows, Environment.SpecialFolder.System, Environment.SpecialFolder.SystemX86,
                Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86,
                Environment.SpecialFolder.CommonProgramFiles, Environment.SpecialFolder.CommonProgramFilesX86,
                Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolder.UserProfile,
                Environment.SpecialFolder.DesktopDirectory, Environment.SpecialFolder.CommonDesktopDirectory
            };
            List<string> generalFolders = new List<string> { System.IO.Path.GetTempPath().TrimEnd('\\', '/') };
            foreach (Environment.SpecialFolder special in general)
            {
                string path = Environment.GetFolderPath(special);
                if (!string.IsNullOrEmpty(path))
                {
                    generalFolders.Add(path.TrimEnd('\\', '/'));
                }
            }
            foreach (string generalFolder in generalFolders)
            {
                if (string.Equals(full, generalFolder, StringComparison.OrdinalIgnoreCase))
                {
                    tracer.Debug("{0} is a general location", folder);
                    return false;
                }
            }
            return true;
        }

        private static void ListRegProducts_(Tracer tracer, RegistryKey root, string path, bool is64Bit, bool userSpecific, List<Product> products)
        {
            using (RegistryKey uninstall = root.OpenSubKey(path, false))
            {
                if (uninstall == null)
                {
                    tracer.Debug("No uninstall key {0}\\{1}", root.Name, path);
                    return;
                }
                foreach (string name in uninstall.GetSubKeyNames())
                {
                    using (RegistryKey entry = uninstall.OpenSubKey(name, false))
                    {
                        if (entry == null) continue;
                        products.Add(new RegProduct
                        {
                            Name = entry.GetValue("DisplayName") as string,
                            ProductPublisher = entry.GetValue("Publisher") as string,
                            InstallLocation = entry.GetValue("InstallLocation") as string,
                            InstallSource = entry.GetValue("InstallSource") as string,
                            UninstallLocation = entry.GetValue("UninstallString") as string,
                            Is64Bit = is64Bit,
                            IsUserSpecific = userSpecific
                        });
                    }
                }
            }
        }

        private static void ListMsiProducts_(Tracer tracer, bool includeUserProducts, List<Product> products)
        {
            uint context = includeUserProducts ? MSIINSTALLCONTEXT_ALL : MSIINSTALLCONTEXT_MACHINE;
            for (uint index = 0; ; index++)
            {
                StringBuilder code = new StringBuilder(39);
                StringBuilder sid = new StringBuilder(256);
                uint sidLength = (uint)sid.Capacity;
                uint installedContext;
                uint result = MsiEnumProductsEx(null, null, context, index, code, out installedContext, sid, ref sidLength);
                if (result != ERROR_SUCCESS)
                {
                    if (result != ERROR_NO_MORE_ITEMS)
                    {
                        tracer.Error("Enumerating the installed products failed, error {0}", result);
                    }
                    return;
                }
                string productCode = code.ToString();
                string userSid = installedContext == MSIINSTALLCONTEXT_MACHINE ? null : sid.ToString();
                products.Add(new MsiProduct
                {
                    ProductCode = productCode,
                    Name = GetProductInfo_(productCode, userSid, installedContext, "InstalledProductName"),
                    ProductVersion = GetProductInfo_(productCode, userSid, installedContext, "VersionString"),
                    ProductPublisher = GetProductInfo_(productCode, userSid, installedContext, "Publisher"),
                    InstallLocation = GetProductInfo_(productCode, userSid, installedContext, "InstallLocation"),
                    InstallSource = GetProductInfo_(productCode, userSid, installedContext, "InstallSource"),
                    Is64Bit = Is64BitMsi_(productCode),
                    IsUserSpecific = userSid != null
                });
            }
        }

        private static string GetProductInfo_(string productCode, string userSid, uint context, string property)
        {
            uint length = 256;
            StringBuilder value = new StringBuilder((int)length);
            uint result = MsiGetProductInfoEx(productCode, userSid, context, property, value, ref length);
            if (result == ERROR_MORE_DATA)
            {
                value = new StringBuilder((int)++length);
                result = MsiGetProductInfoEx(productCode, userSid, context, property, value, ref length);
            }
            return result == ERROR_SUCCESS ? value.ToString() : string.Empty;
        }

        /// <summary>A 64-bit product has its uninstall entry in the 64-bit view of a 64-bit OS.</summary>
        private static bool Is64BitMsi_(string productCode)
        {
            if (!Environment.Is64BitOperatingSystem) return false;
            using (RegistryKey machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey entry = machine.OpenSubKey(UNINSTALL_KEY + "\\" + productCode, false))
            {
                return entry != null;
            }
        }

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiEnumProductsEx(string productCode, string userSid, uint context, uint index,
            StringBuilder installedProductCode, out uint installedContext, StringBuilder sid, ref uint sidLength);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiGetProductInfoEx(string productCode, string userSid, uint context, string property,
            StringBuilder value, ref uint valueLength);
    }
}
