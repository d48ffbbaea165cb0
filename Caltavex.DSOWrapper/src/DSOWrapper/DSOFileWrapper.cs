/*
 * Reads a file's OLE document properties through the DSOFile COM library and returns them as a map
 * from property name to text. GetFileMetadata opens the file, hands its summary and custom
 * property sets to _FillMetadata, and closes the document in its finally block whether filling
 * succeeds or throws.
 */
using DSOFile;

using Caltavex;


namespace Caltavex.DSOWrapper
{
    public class DSOFileWrapper
    {
        /// <summary>
        /// Keys under which the summary properties appear in the returned map; a custom property
        /// with one of these names cannot replace a value already stored under it.
        /// </summary>
        public static class FixedProperties
        {
            public const string Author = "Author";
            public const string Company = "Company";
            public const string DateCreated = "DateCreated";
            public const string DateLastSaved = "DateLastSaved";
            public const string Subject = "Subject";
            public const string Template = "Template";
            public const string Title = "Title";
        }

        public static System.Collections.Generic.IDictionary<string, string> GetFileMetadata(string fileName)
        {
            DSOFile.OleDocumentProperties documentProperties = null;

            try
            {
                documentProperties = new DSOFile.OleDocumentPropertiesClass();

                // The true argument opens the file read-only.
                documentProperties.Open(fileName, true, DSOFile.dsoFileOpenOptions.dsoOptionDefault);

                DSOFile.SummaryProperties fileProperties = documentProperties.SummaryProperties;

                return _FillMetadata(fileProperties, documentProperties.CustomProperties);
            }
            finally
            {
                // Passing false closes without saving, so nothing is written back to the file.
                documentProperties.Close(false);
            }
        }

        static System.Collections.Generic.IDictionary<string, string> _FillMetadata(
            DSOFile.SummaryProperties fileProperties,
            DSOFile.CustomProperties customProperties)
        {
            // Dictionary.Add throws on a repeated key; the fixed keys below are all distinct, and
            // the custom loop checks ContainsKey before adding.
            System.Collections.Generic.IDictionary<string, string> metadata = new System.Collections.Generic.Dictionary<string, string>();

            // Text properties are stored only when non-null and non-empty, so Author "" with Title
            // "Plan" yields just {Title: Plan}.
            if (fileProperties.Author != null && fileProperties.Author != string.Empty)
            {
                metadata.Add(FixedProperties.Author, fileProperties.Author);
            }
            if (fileProperties.Company != null && fileProperties.Company != string.Empty)
            {
                metadata.Add(FixedProperties.Company, fileProperties.Company);
            }
            // Dates get no emptiness check: any non-null value is stored as its ToString text.
            if (fileProperties.DateCreated != null)
            {
                metadata.Add(FixedProperties.DateCreated, fileProperties.DateCreated.ToString());
            }
            if (fileProperties.DateLastSaved != null)
            {
                metadata.Add(FixedProperties.DateLastSaved, fileProperties.DateLastSaved.ToString());
            }
            if (fileProperties.Subject != null && fileProperties.Subject != string.Empty)
            {
                metadata.Add(FixedProperties.Subject, fileProperties.Subject);
            }
            if (fileProperties.Template != null && fileProperties.Template != string.Empty)
            {
                metadata.Add(FixedProperties.Template, fileProperties.Template);
            }
            if (fileProperties.Title != null && fileProperties.Title != string.Empty)
            {
                metadata.Add(FixedProperties.Title, fileProperties.Title);
            }

            // Custom names share one map with the fixed keys, so a custom property named like one
            // of them (e.g. "Title") or a repeated name is skipped and the earlier value is kept.
            foreach (DSOFile.CustomProperty customProperty in customProperties)
            {
                // Custom properties with a null or empty name, or with a null value, are left out;
                // other values are stored as their ToString text.
                if (!string.IsNullOrEmpty(customProperty.Name))
                {
                    object value = customProperty.Value;

                    if (value != null && !metadata.ContainsKey(customProperty.Name))
                    {
                        metadata.Add(customProperty.Name, value.ToString());
                    }
                }
            }

            return metadata;
        }
    }
}
