/*
 * Lists installed applications from two sources, registry entries (RegProduct) and then MSI
 * products (MsiProduct), and formats each as one text line using the OutputFormat parameter. Both
 * sources feed one dictionary keyed by application name, or by install location when the name is
 * empty, so an MSI entry with the same key replaces the registry line and is counted as a
 * duplicate. The lines are then written to the trace log, or appended to the UTF-8 file named by
 * the optional DestinationFile parameter. Exceptions from listing or from writing the file are
 * traced and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Caltavex.Utils.Trace;
using Caltavex.Tools.Troubleshooting.SDT.Core.Tasks;
using Microsoft.Win32;
using System.IO;
using System.Text;

namespace Caltavex.Tools.Troubleshooting.SDT.Core.Tasks
{
    public class ListApplications : Task
    {
        #region Fields

        private const string KEY_DESTINATION_FILE = "DestinationFile";
        private const string KEY_OUTPUT_FORMAT = "OutputFormat";

        /// <summary>
        /// for debugging
        /// </summary>
        private int duplicate_;

        #endregion // Fields

        #region Methods

        public ListApplications(XmlElement taskElement, TaskContext context)
            : base(taskElement, context)
        {
        }

        #region Helpers         
        /// <summary>
        /// Turns one product into its output line; each source supplies its own lambda filling the
        /// same nine Format placeholders.
        /// </summary>
        private delegate string FormatProductDelegate<T>(T product);
        #endregion Helpers
        
        protected override bool Execute_()
        {
            tracer_.Info("Listing installed applications:");

            // maps app's name/installLocation to format string 
            Dictionary<string, string> unified = new Dictionary<string, string>();
            // The counter is an instance field that MergeApps_ increments, so it is reset here;
            // otherwise a second run would add to the previous count.
            duplicate_ = 0;
            try
            {
                var apps = ProductUtils.ListProducts<RegProduct>(tracer_, true);
                // Arguments map to placeholders {0} source label, {1} name, {2} version, {3}
                // publisher, {4} install location, {5} install source, {6} product code, {7}
                // architecture and {8} user-specific flag; the registry source leaves version and
                // product code empty.
                this.MergeApps_(apps, unified,
                    (regProduct) =>
                    string.Format(
                    Format,
                    "Reg App",
                    regProduct.Name,
                    string.Empty,
                    regProduct.ProductPublisher,
                    regProduct.InstallLocation,
                    regProduct.InstallSource,
                    string.Empty,
                    regProduct.Is64Bit ? "x64" : "x86",
                    regProduct.IsUserSpecific.ToString()));
                // Merged after the registry apps, so on a key collision the MSI line is the one
                // that remains, since MergeApps_ overwrites.
                var msiApps = ProductUtils.ListProducts<MsiProduct>(tracer_, true);

                this.MergeApps_<MsiProduct>(msiApps, unified,
                    (msiProduct) =>
                    string.Format(
                    Format,
                    "MSI App",
                    msiProduct.Name,
                    msiProduct.ProductVersion,
                    msiProduct.ProductPublisher,
                    msiProduct.InstallLocation,
                    msiProduct.InstallSource,
                    msiProduct.ProductCode,
                    msiProduct.Is64Bit ? "x64" : "x86",
                    msiProduct.IsUserSpecific.ToString()));
            }
            catch (Exception ex)
            {
                tracer_.Error(ex);
                throw;
            }

            if (duplicate_ != 0)
            {
                tracer_.Info("Found {0} duplicates.", duplicate_);
            }

            // Destination is optional, so a missing or empty value sends every line to the tracer
            // instead of a file.
            if (string.IsNullOrEmpty(this.Destination))
            {
                return LogInline_(unified.Values, tracer_);
            }

            tracer_.Info("Saving to file:{0}", this.Destination);
            try
            {
                return LogToFile_(unified.Values, this.Destination);
            }
            catch (Exception ex)
            {
                tracer_.Error(ex);
                throw;
            }
        }

        /// <summary>
        /// Example: a registry app "Foo" followed by an MSI app "Foo" leaves one entry holding the
        /// MSI line, and duplicate_ becomes 1.
        /// </summary>
        private void MergeApps_<T>(IEnumerable<T> apps, IDictionary<string, string> retUnified,
            FormatProductDelegate<T> formatHandler) where T : Product
        {
            string key;
            foreach (T app in apps)
            {
                key = app.Name;
                // trying to save unification line, in some case name is not good enough identifier (malformed data in msi tables?)
                // several apps points to same install location
                if (string.IsNullOrEmpty(key))
                {
                    key = app.InstallLocation;
                }

                // check collision                
                if (retUnified.ContainsKey(key))
                {
                    duplicate_++;
                }

                // The indexer overwrites an existing key, whereas Add would throw on the
                // duplicate.
                retUnified[key] = formatHandler(app);
            }
        }

        private static bool LogInline_(IEnumerable<string> products, Tracer tracer)
        {
            foreach (string productLine in products)
            {
                tracer.Info(productLine);
            }

            return true;
        }

        /// <summary>
        /// Append mode is set, so repeated runs add lines to an existing file instead of replacing
        /// it.
        /// </summary>
        private static bool LogToFile_(IEnumerable<string> products, string targetOutput)
        {
            using (StreamWriter file = new StreamWriter(targetOutput, true, Encoding.UTF8))
            {
                foreach (string product in products)
                {
                    file.WriteLine(product);
                }
            }

            return true;
        }

        #endregion Methods

        #region Properties

        public string Destination
        {
            get
            {
                // this is optional
                return GetParam(KEY_DESTINATION_FILE, true);
            }
        }

        public string Format
        {
            get
            {
                return GetParam(KEY_OUTPUT_FORMAT);
            }
        }

        #endregion // Properties
    }

}
