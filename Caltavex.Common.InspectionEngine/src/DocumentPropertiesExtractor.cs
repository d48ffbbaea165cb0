/*
 * Reads a file's document properties on a dedicated STA thread and copies them into an inspection
 * Context. GetFileMetadata packs the tracer, file name and context into a container, starts the
 * worker and waits for it. Calls are serialized by a static lock, and the worker is aborted if it
 * runs past 5000 ms. The worker calls DSOFileWrapper.GetFileMetadata and passes the returned
 * dictionary to AddMetadataToContext_, which renames some keys and records each property.
 * Exceptions thrown during extraction are caught and traced on the worker thread.
 */
using System;
using System.Collections.Generic;
using Caltavex.Common.Policy.Inspector;
using Caltavex.DSOWrapper;
using Caltavex.Utils.Trace;
using System.Threading;


namespace Caltavex
{
    public class DocumentPropertiesExtractor
    {
        /// <summary>
        /// Shared by every caller, so only one extraction thread is started and awaited at a time;
        /// other callers block for up to the timeout.
        /// </summary>
        private static object _lock = new object();
        /// <summary>
        /// Milliseconds passed to Thread.Join.
        /// </summary>
        private const int PROPERTIES_EXTRACTOR_TIMEOUT = 5000;

        public static void GetFileMetadata(Tracer tracer, string fileName, Context context)
        {
            lock (_lock)
            {
                _PropertiesExtractorContainer c = new _PropertiesExtractorContainer(tracer, fileName, context); //IN
                Thread th = new Thread(_GetFileMetadataThreadFunc);
                // The apartment state must be set before Start; SetApartmentState throws once the
                // thread is running.
                th.SetApartmentState(ApartmentState.STA);
                th.Start(c);
                // Join returns false if the worker is still running after 5000 ms; the context may
                // already hold some of the properties when the abort is requested.
                if (!th.Join(PROPERTIES_EXTRACTOR_TIMEOUT))
                {
                    tracer.Error("DocumentPropertiesExtractor thread was aborted after {0}ms", PROPERTIES_EXTRACTOR_TIMEOUT);
                    th.Abort();
                }
            }
        }

        private static void _GetFileMetadataThreadFunc(Object o)
        {
            //This method will run in its own STA thread
            _PropertiesExtractorContainer c = o as _PropertiesExtractorContainer;
            Tracer tracer = c.tracer;
            try
            {
                AddMetadataToContext_(tracer, c.context, DSOFileWrapper.GetFileMetadata(c.fileName)); //OUT
            }
            catch (Exception e)
            {
                c.tracer.Error("failed extracting properties for: " + c.fileName + ": " + e);
            }
        }

        /// <summary>
        /// Each property is written twice. For example, Author = "x" becomes
        /// AddInfo("AuthorUserName", "x", true) and AddInfo("AllFileProperties", "AuthorUserName",
        /// false), so the renamed key is also listed under "AllFileProperties".
        /// </summary>
        private static void AddMetadataToContext_(Tracer tracer, Context context, IDictionary<string, string> properties)
        {
            foreach (var kvp in properties)
            {
                string key = GetParameterNameFromKey_(kvp.Key);
                tracer.Info("AddMetadataToContext_:key={0},value={1}", key, kvp.Value);
                context.AddInfo(key, kvp.Value, true);
                context.AddInfo("AllFileProperties", key, false);
            }
        }

        /// <summary>
        /// Seven known names are mapped; any other key is returned unchanged, e.g. "Category" stays
        /// "Category".
        /// </summary>
        private static string GetParameterNameFromKey_(string key)
        {
            switch (key)
            {
                case "Author":
                    return "AuthorUserName"; //Our table uses "AuthorUserName" instead of "Author"
                case "Company":
                    return "FileCompany"; //Our table uses "FileCompany" instead of "Company"
                case "DateCreated":
                    return "FileCreationTime"; //Our table uses "FileCreationTime" instead of "DateCreated"
                case "DateLastSaved":
                    return "FileModificationTime"; //Our table uses "FileModificationTime" instead of "DateLastSaved"
                case "Subject":
                    return "FileSubject"; //Our table uses "FileSubject" instead of "Subject"
                case "Template":
                    return "FileTemplate"; //Our table uses "FileTemplate" instead of "Template"
                case "Title":
                    return "FileTitle"; //Our table uses "FileTitle" instead of "Title"
            }
            return key;
        }

        /// <summary>
        /// Carries the three inputs through the single object parameter of Thread.Start.
        /// </summary>
        private class _PropertiesExtractorContainer
        {
            public string fileName;
            public Context context;
            public Tracer tracer;

            public _PropertiesExtractorContainer(Tracer tracer, string fileName, Context context)
            {
                this.tracer = tracer;
                this.fileName = fileName;
                this.context = context;
            }
        }
    }
}
