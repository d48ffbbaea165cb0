// Stand-in for the DSOFile COM object (OleDocumentProperties), which Mono cannot create: it opens an
// OLE compound document with OpenMcdf and reads its summary and custom properties from the
// "\u0005SummaryInformation" and "\u0005DocumentSummaryInformation" property set streams.
using System;
using System.Collections.Generic;
using System.IO;
using OpenMcdf;

namespace DSOFile
{
    public enum dsoFileOpenOptions
    {
        dsoOptionDefault = 0
    }

    public interface OleDocumentProperties
    {
        void Open(string sfilename, bool ReadOnly, dsoFileOpenOptions Options);
        void Close(bool SaveBeforeClose);
        SummaryProperties SummaryProperties { get; }
        CustomProperties CustomProperties { get; }
    }

    /// <summary>
    /// Reads the properties once, on Open; nothing is written back, so Close only drops them.
    /// </summary>
    public class OleDocumentPropertiesClass : OleDocumentProperties
    {
        private static readonly Guid SummaryInformation = new Guid("F29F85E0-4FF9-1068-AB91-08002B27B3D9");
        private static readonly Guid DocumentSummaryInformation = new Guid("D5CDD502-2E9C-101B-9397-08002B2CF9AE");
        private static readonly Guid UserDefinedProperties = new Guid("D5CDD505-2E9C-101B-9397-08002B2CF9AE");

        private SummaryProperties summary_;
        private CustomProperties custom_;

        public SummaryProperties SummaryProperties
        {
            get { return Opened_(summary_); }
        }

        public CustomProperties CustomProperties
        {
            get { return Opened_(custom_); }
        }

        /// <summary>
        /// Throws for a file that is not a compound document (OpenMcdf's FileFormatException), as the
        /// COM object fails to open it.
        /// </summary>
        public void Open(string sfilename, bool ReadOnly, dsoFileOpenOptions Options)
        {
            Dictionary<Guid, PropertySection> sections = new Dictionary<Guid, PropertySection>();
            using (RootStorage root = RootStorage.OpenRead(sfilename))
            {
                ReadStream_(root, "\u0005SummaryInformation", sections);
                ReadStream_(root, "\u0005DocumentSummaryInformation", sections);
            }

            PropertySection summary = Section_(sections, SummaryInformation);
            PropertySection document = Section_(sections, DocumentSummaryInformation);
            summary_ = new SummaryProperties(
                summary.GetString(2), summary.GetString(3), summary.GetString(4), summary.GetString(7),
                summary.GetValue(12), summary.GetValue(13), document.GetString(15));

            PropertySection user = Section_(sections, UserDefinedProperties);
            List<CustomProperty> custom = new List<CustomProperty>();
            foreach (KeyValuePair<uint, string> name in user.Names)
            {
                custom.Add(new CustomProperty(name.Value, user.GetValue(name.Key)));
            }
            custom_ = new CustomProperties(custom);
        }

        public void Close(bool SaveBeforeClose)
        {
            summary_ = null;
            custom_ = null;
        }

        private static void ReadStream_(RootStorage root, string name, Dictionary<Guid, PropertySection> sections)
        {
            CfbStream stream;
            if (!root.TryOpenStream(name, out stream))
            {
                return;
            }
            using (stream)
            using (MemoryStream bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                foreach (KeyValuePair<Guid, PropertySection> section in PropertySetReader.Read(bytes.ToArray()))
                {
                    sections[section.Key] = section.Value;
                }
            }
        }

        private static PropertySection Section_(Dictionary<Guid, PropertySection> sections, Guid fmtid)
        {
            PropertySection section;
            return sections.TryGetValue(fmtid, out section) ? section : PropertySection.Empty;
        }

        private static T Opened_<T>(T value) where T : class
        {
            if (value == null)
            {
                throw new InvalidOperationException("No document is open.");
            }
            return value;
        }
    }
}
