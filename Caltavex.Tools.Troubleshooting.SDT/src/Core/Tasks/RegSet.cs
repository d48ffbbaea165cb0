#region Using

using System;
using System.Xml;
using Microsoft.Win32;
using Caltavex.Tools.Troubleshooting.SDT.Core;
using Caltavex.Utils;

#endregion

namespace Caltavex.Tools.Troubleshooting.SDT.Core.Tasks
{
    public abstract class RegTask : Task
    {
        protected RegTask(XmlElement taskElement, TaskContext context)
                : base(taskElement, context)
        {
        }

        /// <summary>
        /// Full hive names and their short forms are both accepted. Enum.Parse here is case
        /// sensitive, so "hklm" is rejected.
        /// </summary>
        protected enum Hive
        {
            HKEY_CLASSES_ROOT,
            HKCR,
            HKEY_CURRENT_CONFIG,
            HKCC,
            HKEY_CURRENT_USER,
            HKCU,
            HKEY_LOCAL_MACHINE,
            HKLM,
            HKEY_USERS,
            HKU
        }
    
        #region Accessors

        private const string KEY_HIVE = "Hive";

        public RegistryKey Root
        {
            get
            {
                switch ((Hive) Enum.Parse(typeof (Hive), GetParam(KEY_HIVE)))
                {
                    case Hive.HKEY_CLASSES_ROOT:
                    case Hive.HKCR:
                        return Registry.ClassesRoot;
                    case Hive.HKEY_CURRENT_CONFIG:
                    case Hive.HKCC:
                        return Registry.CurrentConfig;
                    case Hive.HKEY_CURRENT_USER:
                    case Hive.HKCU:
                        return Registry.CurrentUser;
                    case Hive.HKEY_LOCAL_MACHINE:
                    case Hive.HKLM:
                        return Registry.LocalMachine;
                    case Hive.HKEY_USERS:
                    case Hive.HKU:
                        return Registry.Users;
                    default:
                        throw new InvalidOperationException(
                                string.Format("The hive {0} is invalid!", GetParam(KEY_HIVE)));
                }
            }
            // value.Name is e.g. "HKEY_LOCAL_MACHINE". That matches an enum member only for the
            // predefined root keys, and any other key throws.
            set { SetParam(KEY_HIVE, Enum.Parse(typeof(Hive),value.Name).ToString()); 
            }
        }
        #endregion
    }

    /// <summary>
    /// Writes one registry value under Root\SubPath with the given kind. It fails without writing
    /// when the key is missing, or when the value is missing and creation was not requested.
    /// </summary>
    public class RegSet : RegTask
    {
        private const string KEY_PATH = "SubPath";
        private const string KEY_VALUE_NAME = "ValueName";
        private const string KEY_VALUE_DATA = "ValueData";
        private const string KEY_CREATE_VALUE_IF_MISSING = "CreateValueIfMissing";
        private const string KEY_DATA_KIND = "DataKind";

        public RegSet(XmlElement taskElement, TaskContext context)
                : base(taskElement, context)
        {
        }

        protected override bool Execute_()
        {
            tracer_.Info("Setting registry value Computer\\{0}\\{1}\\{2} to {3}",Root.Name, SubPath, ValueName, ValueData);

            try
            {
                // Open Key
                using (RegistryKey key = Root.OpenSubKey(SubPath, true))
                {
                    if (key == null)
                    {
                        tracer_.Error("The provided registry key does not exist!");
                        return false;
                    }

                    // Testing for null distinguishes a missing value from an existing one, even an
                    // empty one.
                    if ((key.GetValue(ValueName,null) == null) && !CreateIfMissing)
                    {
                        tracer_.Error("The provided registry value does not exist! (Create if missing is set to false)");
                        return false;
                    }
                    
                    // ValueData is always a string. For numeric kinds, SetValue must convert it
                    // and throws if it cannot.
                    key.SetValue(ValueName, ValueData, DataKind);
                }

                return true;
            }
            catch (Exception ex)
            {
                tracer_.Error("Failed to set registry value data!", ex);
                throw;
            }
        }

        public string SubPath
        {
            get { return GetParam(KEY_PATH); }
            set { SetParam(KEY_PATH, value); }
        }

        public string ValueName
        {
            get { return GetParam(KEY_VALUE_NAME); }
            set { SetParam(KEY_VALUE_NAME, value); }
        }

        public string ValueData
        {
            get { return GetParam(KEY_VALUE_DATA); }
            set { SetParam(KEY_VALUE_DATA, value); }
        }

        public bool CreateIfMissing
        {
            get
            {
                String retVal = GetParam(KEY_CREATE_VALUE_IF_MISSING, true);
                return !string.IsNullOrEmpty(retVal) && bool.Parse(retVal);
            }
            set { SetParam(KEY_CREATE_VALUE_IF_MISSING, value.ToString()); }
        }

        public RegistryValueKind DataKind
        {
            // Parsing ignores case, so "dword" and "DWord" both work; an unknown name throws.
            get { return (RegistryValueKind) Enum.Parse(typeof (RegistryValueKind), GetParam(KEY_DATA_KIND),true); }
            set {SetParam(KEY_DATA_KIND, value.ToString());}
        }

    }
}
