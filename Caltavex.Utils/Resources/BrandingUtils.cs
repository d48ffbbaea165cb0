using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Caltavex.Utils.Resources
{
    /// <summary>
    /// The brand's texts and images. They come from an embedded resource named Branding.xml in the
    /// brand assembly (Text elements by Key), or in this library where that assembly has none;
    /// an image is the embedded resource Images.&lt;Key&gt;.* beside it.
    /// </summary>
    public static class BrandingUtils
    {
        private const string BRANDING_RESOURCE = "Branding.xml";
        private const string IMAGES_PREFIX = ".Images.";
        private static Assembly brandAssembly_;
        private static Dictionary<string, string> texts_;

        /// <summary>The assembly that holds the brand's resources.</summary>
        public static Assembly BrandAssembly
        {
            set
            {
                lock (typeof(BrandingUtils))
                {
                    brandAssembly_ = value;
                    texts_ = null;
                }
            }
        }

        /// <summary>Loads the brand of the program that runs, unless one was set.</summary>
        public static void InitBranding()
        {
            lock (typeof(BrandingUtils))
            {
                if (brandAssembly_ == null)
                {
                    brandAssembly_ = Assembly.GetEntryAssembly();
                }
                Texts_();
            }
        }

        public static string GetText(string key)
        {
            string text;
            if (!Texts_().TryGetValue(key, out text))
            {
                throw new KeyNotFoundException("No branding text " + key);
            }
            return text;
        }

        /// <summary>
        /// The machine's data folder of the product, &lt;common application data&gt;\COMPANY_NAME\PRODUCT_NAME;
        /// on Unix, where the common folder belongs to root, the user's local data folder stands for it.
        /// </summary>
        public static string GetApplicationDataFolder()
        {
            Environment.SpecialFolder root = EnvironmentUtils.IsWindows()
                ? Environment.SpecialFolder.CommonApplicationData
                : Environment.SpecialFolder.LocalApplicationData;
            return Path.Combine(Path.Combine(Environment.GetFolderPath(root), GetText("COMPANY_NAME")), GetText("PRODUCT_NAME"));
        }

        /// <summary>Replaces each {{KEY}} in the text with the brand's text of that key.</summary>
        public static string BrandText(string text)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf("{{", StringComparison.Ordinal) < 0)
            {
                return text;
            }
            foreach (KeyValuePair<string, string> entry in Texts_())
            {
                text = text.Replace("{{" + entry.Key + "}}", entry.Value);
            }
            return text;
        }

        public static byte[] GetImage(string key)
        {
            Assembly assembly = ResourceAssembly_();
            foreach (string name in assembly.GetManifestResourceNames())
            {
                int at = name.IndexOf(IMAGES_PREFIX + key + ".", StringComparison.Ordinal);
                if (at >= 0 && name.IndexOf('.', at + IMAGES_PREFIX.Length + key.Length + 1) < 0)
                {
                    using (Stream stream = assembly.GetManifestResourceStream(name))
                    using (MemoryStream copy = new MemoryStream())
                    {
                        stream.CopyTo(copy);
                        return copy.ToArray();
                    }
                }
            }
            throw new KeyNotFoundException("No branding image " + key);
        }

        private static Assembly ResourceAssembly_()
        {
            Assembly brand = brandAssembly_;
            if (brand != null && FindResource_(brand, BRANDING_RESOURCE) != null)
            {
                return brand;
            }
            return typeof(BrandingUtils).Assembly;
        }

        private static string FindResource_(Assembly assembly, string suffix)
        {
            if (assembly == null) return null;
            foreach (string name in assembly.GetManifestResourceNames())
            {
                if (name.EndsWith(suffix, StringComparison.Ordinal)) return name;
            }
            return null;
        }

        private static Dictionary<string, string> Texts_()
        {
            lock (typeof(BrandingUtils))
            {
                if (texts_ == null)
                {
                    Assembly assembly = ResourceAssembly_();
                    XmlDocument doc = new XmlDocument();
                    using (Stream stream = assembly.GetManifestResourceStream(FindResource_(assembly, BRANDING_RESOURCE)))
                    {
                        doc.Load(stream);
                    }
                    Dictionary<string, string> texts = new Dictionary<string, string>();
                    foreach (XmlElement text in doc.DocumentElement.SelectNodes("Text"))
                    {
                        texts[text.GetAttribute("Key")] = text.InnerText;
                    }
                    texts_ = texts;
                }
                return texts_;
            }
        }
    }
}
