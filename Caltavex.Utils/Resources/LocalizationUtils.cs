using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace Caltavex.Utils.Resources
{
    /// <summary>
    /// Localized strings: resource managers over the embedded .resources of the product's assemblies,
    /// lookups in the program's culture, and resource keys marked inside texts and files.
    /// </summary>
    public static class LocalizationUtils
    {
        private const string RESOURCES_EXTENSION = ".resources";
        private static CultureInfo cultureInfo_;

        /// <summary>The culture the program shows its texts in; the thread's UI culture until one is set.</summary>
        public static CultureInfo CultureInfo
        {
            get { return cultureInfo_ ?? Thread.CurrentThread.CurrentUICulture; }
            set { cultureInfo_ = value; }
        }

        /// <summary>
        /// The assembly that holds the program's own localized resources; a program sets it once at its
        /// start, for the application domain it runs in (sub-domains keep their own).
        /// </summary>
        public static Assembly ResourceAssembly { get; set; }

        /// <summary>Called when the program's language changes, so that windows show their texts again.</summary>
        public delegate void DefaultConfigurationChangeHandler();

        private static event DefaultConfigurationChangeHandler defaultConfigurationChanged_;

        public static void AddDefaultConfigurationChangeHandler(DefaultConfigurationChangeHandler handler)
        {
            defaultConfigurationChanged_ += handler;
        }

        /// <summary>
        /// Makes the culture the program's language; true when it differs from the one before (the
        /// handlers added by AddDefaultConfigurationChangeHandler are then called).
        /// </summary>
        public static bool SetCulture(CultureInfo culture)
        {
            if (culture == null || culture.Equals(CultureInfo))
            {
                return false;
            }
            CultureInfo = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            DefaultConfigurationChangeHandler handler = defaultConfigurationChanged_;
            if (handler != null)
            {
                handler();
            }
            return true;
        }

        /// <summary>
        /// The languages the program has texts in, by culture name: English, the language of the
        /// embedded resources, and each culture folder beside the program that holds satellite
        /// resources (e.g. bin/fr/*.resources.dll).
        /// </summary>
        public static IDictionary<string, CultureInfo> SupportedLanguages
        {
            get
            {
                SortedDictionary<string, CultureInfo> languages = new SortedDictionary<string, CultureInfo>();
                languages["en"] = CultureInfo.GetCultureInfo("en");
                foreach (string dir in Directory.GetDirectories(AppDomain.CurrentDomain.BaseDirectory))
                {
                    if (Directory.GetFiles(dir, "*.resources.dll").Length == 0)
                    {
                        continue;
                    }
                    try
                    {
                        CultureInfo culture = CultureInfo.GetCultureInfo(Path.GetFileName(dir));
                        languages[culture.Name] = culture;
                    }
                    catch (CultureNotFoundException)
                    {
                    }
                }
                return languages;
            }
        }

        /// <summary>The culture's name in its own language, capitalized ("Français" for fr).</summary>
        public static string ExtractCultureDisplayName(CultureInfo culture)
        {
            string name = culture.NativeName;
            return name.Length == 0 ? name : char.ToUpper(name[0], culture) + name.Substring(1);
        }

        private static System.Drawing.Font[] fonts_;

        /// <summary>
        /// The fonts of the program's language, from the smallest to the largest (the program reads
        /// them from its localized resources); until they are set, sizes 7, 8, 8.25, 10 and 14 of
        /// the system's default font family.
        /// </summary>
        public static void SetFonts(System.Drawing.Font tiny, System.Drawing.Font small, System.Drawing.Font normal,
            System.Drawing.Font large, System.Drawing.Font huge)
        {
            fonts_ = new System.Drawing.Font[] { tiny, small, normal, large, huge };
        }

        public static System.Drawing.Font NormalFont
        {
            get { return Font_(2); }
        }

        public static System.Drawing.Font LargeFont
        {
            get { return Font_(3); }
        }

        public static System.Drawing.Font HugeFont
        {
            get { return Font_(4); }
        }

        private static System.Drawing.Font Font_(int index)
        {
            if (fonts_ == null)
            {
                System.Drawing.FontFamily family = System.Drawing.SystemFonts.DefaultFont.FontFamily;
                fonts_ = Array.ConvertAll(new float[] { 7F, 8F, 8.25F, 10F, 14F }, size => new System.Drawing.Font(family, size));
            }
            return fonts_[index];
        }

        /// <summary>
        /// A resource manager over the embedded resource of that base name (e.g. "Caltavex.Common.Policy.Strings"):
        /// the caller's assembly is searched first, then every assembly loaded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ResourceManager OpenResource(string baseName)
        {
            if (string.IsNullOrEmpty(baseName))
            {
                throw new ArgumentNullException("baseName");
            }
            Assembly caller = Assembly.GetCallingAssembly();
            List<Assembly> candidates = new List<Assembly>();
            candidates.Add(caller);
            candidates.AddRange(AppDomain.CurrentDomain.GetAssemblies());
            foreach (Assembly assembly in candidates)
            {
                if (HasResource_(assembly, baseName + RESOURCES_EXTENSION))
                {
                    return new ResourceManager(baseName, assembly);
                }
            }
            // Lookups through this manager report the missing resource.
            return new ResourceManager(baseName, caller);
        }

        /// <summary>The string of that key in the program's culture.</summary>
        public static string GetString(ResourceManager resourceManager, string key)
        {
            return GetString(resourceManager, CultureInfo, key);
        }

        /// <summary>The string of that key in the program's culture, with the arguments put into its {0}, {1}, ...</summary>
        public static string GetString(ResourceManager resourceManager, string key, params object[] args)
        {
            return string.Format(CultureInfo, GetString(resourceManager, key), args);
        }

        /// <summary>The string of that key in the culture given; a key the resources lack is an error.</summary>
        public static string GetString(ResourceManager resourceManager, CultureInfo cultureInfo, string key)
        {
            if (resourceManager == null)
            {
                throw new ArgumentNullException("resourceManager");
            }
            string text = resourceManager.GetString(key, cultureInfo);
            if (text == null)
            {
                throw new KeyNotFoundException(string.Format("No string '{0}' in the resource {1}", key, resourceManager.BaseName));
            }
            return text;
        }

        /// <summary>The string of an enum value (key "&lt;EnumName&gt;_&lt;Member&gt;") in the program's culture.</summary>
        public static string GetString<T>(ResourceManager resourceManager, T value) where T : struct
        {
            return GetString<T>(resourceManager, CultureInfo, value);
        }

        /// <summary>
        /// The string of an enum value (key "&lt;EnumName&gt;_&lt;Member&gt;") in the culture given; a
        /// combination of flags that no member names is the strings of its flags joined by ", ".
        /// </summary>
        public static string GetString<T>(ResourceManager resourceManager, CultureInfo cultureInfo, T value) where T : struct
        {
            Type type = typeof(T);
            if (!type.IsEnum)
            {
                throw new ArgumentException(type.FullName + " is not an enum");
            }
            if (Enum.IsDefined(type, value) || !type.IsDefined(typeof(FlagsAttribute), false))
            {
                return GetString(resourceManager, cultureInfo, type.Name + "_" + value.ToString());
            }
            List<string> texts = new List<string>();
            foreach (string name in value.ToString().Split(new string[] { ", " }, StringSplitOptions.RemoveEmptyEntries))
            {
                texts.Add(GetString(resourceManager, cultureInfo, type.Name + "_" + name));
            }
            return string.Join(", ", texts.ToArray());
        }

        /// <summary>The string of an enum value (key "&lt;EnumName&gt;_&lt;Member&gt;"), with the arguments put into its {0}, {1}, ...</summary>
        public static string GetString<T>(ResourceManager resourceManager, T value, params object[] args) where T : struct
        {
            return string.Format(CultureInfo, GetString<T>(resourceManager, value), args);
        }

        /// <summary>The strings of the calling assembly: its embedded resource "&lt;AssemblyName&gt;.Strings".</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ResourceManager OpenResource()
        {
            Assembly caller = Assembly.GetCallingAssembly();
            return new ResourceManager(caller.GetName().Name + ".Strings", caller);
        }

        /// <summary>The text of an aborted operation's reason (key "Errors_&lt;Error&gt;_Text"), with the arguments put in.</summary>
        public static string GetErrorText(ResourceManager resourceManager, Caltavex.Utils.Exceptions.SOperationAbortedException ex, params object[] args)
        {
            return GetString(resourceManager, "Errors_" + ex.Error + "_Text", args);
        }

        /// <summary>The title of an aborted operation's reason (key "Errors_&lt;Error&gt;_Title"), with the arguments put in.</summary>
        public static string GetErrorTitle(ResourceManager resourceManager, Caltavex.Utils.Exceptions.SOperationAbortedException ex, params object[] args)
        {
            return GetString(resourceManager, "Errors_" + ex.Error + "_Title", args);
        }

        /// <summary>
        /// The text with each match of the key pattern (its first group being the resource key) replaced
        /// by that key's string in the culture given.
        /// </summary>
        public static string Localize(string text, Regex keyPattern, ResourceManager resourceManager, CultureInfo cultureInfo)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            return keyPattern.Replace(text, delegate(Match match)
            {
                return GetString(resourceManager, cultureInfo, match.Groups[1].Value);
            });
        }

        /// <summary>
        /// Sets the program's culture from its localization file (a file name is taken from the
        /// program's folder): a configuration whose "Culture" item names it (e.g. "en-US"); without
        /// that item the thread's culture stays.
        /// </summary>
        public static void InitLocalizationFromConfigFile(string configFile, Caltavex.Utils.Trace.Tracer tracer)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, configFile);
            XmlDocument document = new XmlDocument();
            document.Load(path);
            System.Collections.Hashtable items = new System.Collections.Hashtable();
            Caltavex.Utils.Config.ConfigurationUtils.FillItemsFromXml(items, document.DocumentElement);
            CultureInfo = items["Culture"] == null ? null : new CultureInfo((string)items["Culture"]);
            tracer.Info("Localization read from {0}: culture {1}", path, CultureInfo.Name);
        }

        /// <summary>Reads an XML file whose text the localizer (when given) localizes before it is parsed.</summary>
        public static XmlDocument ReadLocalizedFile(string filePath, ILocalizer localizer)
        {
            string text = File.ReadAllText(filePath);
            if (localizer != null)
            {
                text = localizer.Localize(text);
            }
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(text);
            return doc;
        }

        private static bool HasResource_(Assembly assembly, string resourceName)
        {
            if (assembly.IsDynamic)
            {
                return false;
            }
            try
            {
                return Array.IndexOf(assembly.GetManifestResourceNames(), resourceName) >= 0;
            }
            catch (NotSupportedException)
            {
                return false;
            }
        }
    }
}
