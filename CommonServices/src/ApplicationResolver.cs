/*
 * Resolves an executable's file metadata, hash, certificate data and owning installers against an
 * ApplicationDB cache, which it fills from installed MSI products and registry products. Init
 * starts one background thread that scans every MSI and registry product into the cache and then
 * sets cacheReady_. Resolve, GetProduct and GetExecutablesForApplication wait on that event before
 * touching appDb_. Resolve either reuses a cached row, revalidates it against the file system and
 * MSI timestamps, or resolves the file from disk and inserts it. MSI timestamps stored in the DB
 * decide whether a product's files and MSI record are rewritten, and newly recorded products raise
 * FirstExecutionOfApplication.
 */
namespace Caltavex {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Threading;
    using Caltavex.Common.Policy.Inspector;
    using Caltavex.Utils.Config;
    using Caltavex.Utils.Trace;
    using Caltavex.Utils.Exceptions;

    public class ApplicationResolver : IApplicationResolver {
        /// <summary>
        /// Outcome of comparing a cached MSI's current timestamp with the stored one: DoNothing
        /// when they are equal, UpdateFilesOnly when the file on disk is older, and Update when it
        /// is newer or no row is stored.
        /// </summary>
        private enum MSIDBComparisonResults {
            DoNothing,
            UpdateFilesOnly,
            Update
        }

        private readonly Tracer tracer_;
        /// <summary>
        /// Passed to HasCacheValidationIntervalElapsed to decide whether a row matched by hash may
        /// be reused without checking the file again.
        /// </summary>
        private readonly int    cacheValidationInterval_;
        /// <summary>
        /// Assigned only on the init thread. The public queries rely on waiting for cacheReady_ to
        /// see it set. If ApplicationDB construction fails, it stays null.
        /// </summary>
        private ApplicationDB   appDb_;
        /// <summary>
        /// Manual reset, so once set it stays signalled and every later WaitOne returns at once.
        /// </summary>
        private readonly ManualResetEvent  cacheReady_;
        /// <summary>
        /// 0 until the first Init call swaps it to 1 atomically. It is never reset, so the init
        /// thread starts at most once per instance.
        /// </summary>
        private int             initWasInitiated_;

        public ApplicationResolver(IConfiguration installationConfig) {
            this.tracer_ = TracerFactory.GetTracer(typeof(ApplicationResolver));

            // A missing value converts to 0, and non-numeric text throws FormatException from the
            // constructor.
            this.cacheValidationInterval_ = Convert.ToInt32(installationConfig["ResolverCacheValidationInterval"]);
            this.cacheReady_ = new ManualResetEvent(false);
        }

        /// <summary>
        /// Resolve a specific file/application.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>a populated ApplicationProperties object</returns>
        public ApplicationProperties Resolve(string fileName) {
            // Starts the init thread if needed and blocks until the cache scan has finished, so
            // appDb_ is assigned before the lookup below.
            this.WaitForCacheReady_();
            DateTime  start = DateTime.Now;

            this.tracer_.Info("Resolve file: {0}, Start time: {1}", fileName, start.ToString());

            ApplicationProperties   appProps = new ApplicationProperties(fileName, this.tracer_);

            try {
                this.tracer_.Info("Resolve file: {0},appProps.FullName={1},hash={2} ", fileName, appProps.FullName, appProps.ExeProp.ExecutableHash);

                ResolutionType          type;
                // The out value records whether the row was found by executable hash or by another
                // resolution. That choice drives the validation path in
                // ResolveAlreadyExistingFile_.
                DataTable result = this.appDb_.LookupFile(appProps, out type);

                if (result != null && result.Rows.Count != 0) {
                    // Read before ResolveAlreadyExistingFile_ runs, because filling properties
                    // from the row resets the stored IsFirstTime flag to false.
                    bool isFirstTime = Convert.ToBoolean(result.Rows[0][result.Columns.IndexOf("IsFirstTime")]);

                    this.ResolveAlreadyExistingFile_(result, appProps, type);

                    // Re-resolution drops the stand-alone row keyed by this hash and discards the
                    // installers just read from the cache. It then resolves the file from scratch
                    // and finally clears the reporting indicator on the original rows.
                    if (ShouldReResolve_(appProps, isFirstTime)) {
                        this.tracer_.Info("Re-resolving application {0}", appProps.ExeProp.FullName);

                        this.appDb_.DeleteStandAloneExe(appProps.ExeProp.ExecutableHash);

                        appProps.InstallerPropArray.Clear();
                        this.ResolveFirstTime_(appProps);
                        this.appDb_.UpdateFileReportingIndicator(result, false.ToString());
                    }
                } else {
                    this.ResolveFirstTime_(appProps);
                }
                appProps.TraceApp();
                DateTime  end = DateTime.Now;
                // Truncated rather than rounded. For example, a 2.9 second resolve is logged as 2.
                long totalSeconds = (long)((end - start).TotalSeconds);
                tracer_.Info("Resolve took {0:D} seconds", totalSeconds);

                return appProps;

            } catch (SOperationAbortedException e) {
                this.tracer_.Error(e, "Resolve: exception");
                throw;
            } catch (Exception e) {
                this.tracer_.Error(e);
                throw new SOperationAbortedException(Errors.ERROR_FileResolveFail, e.ToString());
            }
        }

        /// <summary>
        /// Only called in the scenario of MSI installation/removal as part of an attack.
        /// When MSI is removed its cache must be as well in order to understand that it is
        /// a first time execution, both as a part of attack protection and for further file
        /// fetch/reporting.
        /// </summary>
        public Product GetProduct(string applicationName, string productCode, string version) {
            this.WaitForCacheReady_();

            // Only the first matching row is used. FillMsiProductFromTableRow_ itself returns null
            // on failure, so callers must handle null from either path.
            DataTable table = this.appDb_.GetAppMsi(applicationName, productCode, version);

            if (table != null && table.Rows.Count != 0) {
                return this.FillMsiProductFromTableRow_(table, table.Rows[0]);
            } else {
                return null;
            }
        }

        /// <summary>
        /// used to return a list of executables
        /// </summary>
        public IEnumerable<string> GetExecutablesForApplication(string applicationName) {
            // The method is an iterator, so this wait and the lookup run only when the caller
            // starts enumerating, not when the method is called.
            this.WaitForCacheReady_();

            DataTable result = this.appDb_.LookupFilesByProductName(applicationName);

            if (result != null && result.Rows.Count != 0) {
                foreach (DataRow row in result.Rows) {
                    yield return row["FullName"].ToString();
                }
            }
        }

        public void Init() {
            // CompareExchange returns the previous value, so only the caller that sees 0 starts
            // the thread. Later callers return at once even while the scan is still running, and
            // then block on cacheReady_.
            if (Interlocked.CompareExchange(ref this.initWasInitiated_, 1, 0) == 1) {
                // Already initializing creating, do nothing.
                return;
            }

            // The scan runs on its own thread so Init returns immediately. Waiting is left to
            // WaitForCacheReady_.
            new Thread(this.InitInstallerArray_) { Name = "Init MSI table thread" }.Start();
        }

        private static bool ShouldReResolve_(ApplicationProperties appProps, bool isFirstTime) {
            // One hard-coded executable name is always re-resolved. The match is a case-sensitive
            // substring test on the full path.
            if (appProps.ExeProp.FullName.Contains("dropbox.exe")) {
                return true;
            }
            // Otherwise re-resolution happens only for a first-time row whose first installer is
            // Private. The installer list must be non-empty here because index 0 is read directly.
            return isFirstTime && ((InstallerProperties)appProps.InstallerPropArray[0]).InstType == InstallerType.Private;
        }

        private void WaitForCacheReady_() {
            this.Init();
            this.cacheReady_.WaitOne();
        }

        /// <summary>
        /// Full MSI scan run at init. For each product whose stored timestamp differs, every .exe
        /// in its file table is hashed and inserted with the product's details. Only products
        /// classed as Update also get their MSI row replaced and raise the first-execution event.
        /// </summary>
        private void PopulateInstallerArrayWithMSI_() {
            tracer_.Info("MSI Enumerating products...");

            foreach (MsiProduct product in ProductUtils.ListProducts<MsiProduct>(tracer_, true)) {
                try {
                    long msiTimeStamp = MsiUtils.GetMsiTimeStamp(product.CachedMSI);

                    MSIDBComparisonResults dbComparisonResults = this.CompareMSIWithDB_(product);

                    // Equal timestamps mean the cache already reflects this MSI, so its file table
                    // is not read.
                    if (dbComparisonResults == MSIDBComparisonResults.DoNothing) {
                        continue;
                    }
                    var fileTable = product.FileTable;
                    foreach (KeyValuePair<string, FileRecord> entry in fileTable) {
                        FileRecord fileRecord = entry.Value;
                        string filename = fileRecord.LongName();
                        FileInfo file = new FileInfo(filename);

                        // Both sides are lowercased, so a file ending in ".EXE" is still treated
                        // as an executable.
                        if (file.Extension.ToLowerInvariant() != ".exe".ToLowerInvariant()) {
                            continue;
                        }

                        string filepath = product.FindFilePath(fileRecord, filename);
                        // UpdateHash yields an empty string when the path is missing or hashing
                        // fails, so the row can be inserted with no hash.
                        string sha256 = this.UpdateHash(filepath);

                        this.appDb_.InsertFileWithMsi(
                                                      filepath,
                                                      sha256,
                                                      product.Name,
                                                      product.CachedMSI,
                                                      product.ProductCode,
                                                      product.ProductVersion,
                                                      product.ProductPublisher,
                                                      product.HelpLink,
                                                      product.URLInfoAbout,
                                                      msiTimeStamp
                            );
                    }

                    if (dbComparisonResults != MSIDBComparisonResults.Update) {
                        continue;
                    }
                    // The stored row for this cached MSI path is removed before the current one is
                    // inserted, so the old timestamp does not remain alongside the new one.
                    this.appDb_.DeleteMsiByName(product.CachedMSI);
                    this.appDb_.InsertMsi(product.Name,
                                          product.CachedMSI,
                                          product.ProductCode,
                                          product.ProductVersion,
                                          product.ProductPublisher,
                                          product.HelpLink,
                                          product.URLInfoAbout,
                                          msiTimeStamp);
                    this.FireFirstApplicationExecution_(product);

                } catch (Exception e) {
                    tracer_.Error(e);
                } finally {
                    // Runs on every path, including the continue statements above, so each
                    // enumerated product is disposed exactly once.
                    product.Dispose();
                }
            }
        }

        /// <summary>
        /// First resolution reads the exe and certificate from disk, then refreshes the MSI cache
        /// so a newly installed product can claim the file, and looks the file up again. If MSI
        /// rows now match, installers come from those rows and the rows receive the resolved data.
        /// Otherwise installers come from the registry or a placeholder, and a new row is inserted.
        /// </summary>
        private void ResolveFirstTime_(ApplicationProperties appProps) {
            appProps.ExeProp.VerifyExe();
            AppResolve_(appProps, this.tracer_);

            // RefreshMsiCache_ may insert rows for this executable, so the lookup below must come
            // after it.
            this.RefreshMsiCache_();

            ResolutionType type;
            DataTable result = this.appDb_.LookupFile(appProps, out type);

            if (result != null && result.Rows.Count != 0) {
                // Installers are taken from the rows only when none are present yet, which avoids
                // duplicating entries already in the list.
                if (appProps.InstallerPropArray.Count == 0) {
                        FillInstallerFromTable_(result, appProps);
                }
                this.appDb_.UpdateFileAfterExeAndCetificateResolveForTheFirstTime(result, appProps, type);
                
            } else {
                // PopulateInstallerArrayWithNonMSI_ returns 0 when only the placeholder installer
                // was added. For example, a file with no registry match yields 0, and true is
                // passed to InsertFileResolved.
                bool false_only_registery = 0 == this.PopulateInstallerArrayWithNonMSI_(appProps);//the false means we dont want to insert it only to the registery
                appProps.ResolveTimeStamp = DateTime.Now;
                this.appDb_.InsertFileResolved(appProps, false_only_registery);
            }
        }

        /// <summary>
        /// Like the init scan, but it loads each changed product in full by its cached MSI path.
        /// Files go through InsertFileTableToDb_, which updates matching rows instead of always
        /// inserting. For Update, the old MSI row is deleted first, then one MSI row is inserted
        /// and the event is raised for each full product returned.
        /// </summary>
        private void RefreshMsiCache_() {
            tracer_.Info("RefreshMsiCache - Enumerating products...");

            foreach (MsiProduct product in ProductUtils.ListProducts<MsiProduct>(tracer_, false)) {
                try {
                    long msiTimeStamp = MsiUtils.GetMsiTimeStamp(product.CachedMSI);

                    MSIDBComparisonResults dbComparisonResults = this.CompareMSIWithDB_(product);

                    if (dbComparisonResults == MSIDBComparisonResults.DoNothing) {
                        continue;
                    }

                    if (dbComparisonResults == MSIDBComparisonResults.Update) {
                        this.appDb_.DeleteMsiByName(product.CachedMSI);
                    }
                    // The enumeration can yield null entries, which are logged and skipped below.
                    IEnumerable<MsiProduct> fullCachedMsiProducts = ProductUtils.GetProduct<MsiProduct>(tracer_, product.CachedMSI);

                    foreach (MsiProduct p in fullCachedMsiProducts) {
                        if (null == p) {
                            tracer_.Info("Couldn't find product information for {0}", product.CachedMSI);
                            continue;
                        }

                        // Each full product is disposed here. The product from the outer
                        // enumeration is disposed separately in the finally block.
                        using (p) {
                            // Passing null appProps means the returned match flag is always false
                            // and is ignored here.
                            this.InsertFileTableToDb_(p, msiTimeStamp, null);

                            if (dbComparisonResults != MSIDBComparisonResults.Update) {
                                continue;
                            }

                            this.appDb_.InsertMsi(p.Name,
                                                  p.CachedMSI,
                                                  p.ProductCode,
                                                  p.ProductVersion,
                                                  p.ProductPublisher,
                                                  p.HelpLink,
                                                  p.URLInfoAbout,
                                                  msiTimeStamp);
                            this.FireFirstApplicationExecution_(p);
                        }

                    }
                } catch (Exception e) {
                    tracer_.Error(e);
                } finally {
                    product.Dispose();
                }
            }
        }

        /// <summary>
        /// Fills the file, certificate and installer data from the cached rows without reading the
        /// file on disk.
        /// </summary>
        private void FillPropertiesFromTable_(DataTable table, ApplicationProperties appProps) {
            this.FillPropertiesFromTableWithoutInstallerInfo_(table, appProps);
            FillInstallerFromTable_(table, appProps);
        }

        private void FillPropertiesFromTableWithoutInstallerInfo_(DataTable table, ApplicationProperties appProps) {
            DataRowCollection rows = table.Rows;
            DataColumnCollection columns = table.Columns;
            appProps.IsFirstTime = false;
            // The stored value is compared with bool's string form, "True". A first-time row is
            // flagged on appProps and immediately marked as not first-time in the DB, so the next
            // lookup sees false.
            if (rows[0][columns.IndexOf("IsFirstTime")].ToString() == true.ToString()) {
                appProps.IsFirstTime = true;
                this.appDb_.UpdateFileReportingIndicator(table, false.ToString());
            }
            // Parsed with the current culture, and an empty string would throw. Both callers reach
            // this only when the stored timestamp is non-empty.
            appProps.ResolveTimeStamp = Convert.ToDateTime(rows[0][columns.IndexOf("ResolveTimeStamp")].ToString());
            appProps.ExeProp.CompanyName = rows[0][columns.IndexOf("CompanyName")].ToString();
            appProps.ExeProp.FileDescription = rows[0][columns.IndexOf("FileDescription")].ToString();
            appProps.ExeProp.InternalFileName = rows[0][columns.IndexOf("InternalFileName")].ToString();
            appProps.ExeProp.OriginalFileName = rows[0][columns.IndexOf("OriginalFileName")].ToString();
            appProps.ExeProp.ProductVersion = rows[0][columns.IndexOf("ProductVersion")].ToString();
            // An unparsable size becomes -1 through Convert2Long_.
            appProps.ExeProp.Size = this.Convert2Long_(rows[0][columns.IndexOf("Size")].ToString());
            // A hash already computed for this file wins. The stored hash is used only when none
            // is set.
            if (string.IsNullOrEmpty(appProps.ExeProp.ExecutableHash)) {
                appProps.ExeProp.ExecutableHash = rows[0][columns.IndexOf("ExecutableHash")].ToString();
            }
            appProps.CertificProp.IssuedBy = rows[0][columns.IndexOf("IssuedBy")].ToString();
            appProps.CertificProp.IssuedTo = rows[0][columns.IndexOf("IssuedTo")].ToString();
            appProps.CertificProp.SignatureStatus = rows[0][columns.IndexOf("SignatureStatus")].ToString() == true.ToString();
        }

        /// <summary>
        /// Adds one installer per row but keeps only the first Private one. For example, rows MSI
        /// A, Private, Private, MSI B produce the list A, Private, B.
        /// </summary>
        private static void FillInstallerFromTable_(DataTable table, ApplicationProperties appProps) {
            bool arpAlreadyInserted = false; //in case an exe was inserted twice to the installer, because it was installed by several MSIs
            //which is a common case

            foreach (DataRow row in table.Rows) {
                InstallerProperties installerProperties = FillInstallerFromTableRow_(table, row);
                if (installerProperties.InstType==InstallerType.Private) {//private applications should be located once in the installer list in order to appear in the policy once
                    if (!arpAlreadyInserted) {
                        arpAlreadyInserted = true;
                        appProps.InstallerPropArray.Add(installerProperties);
                    }
                } else {//others (MSI) need to be added as we get them since the page show one record for each
                    appProps.InstallerPropArray.Add(installerProperties);
                }
            }
        }

        /// <summary>
        /// Filling an installer object of a certain DB row and return it.
        ///
        /// </summary>
        /// <param name="table"></param>
        /// <param name="row"></param>
        /// <returns>filled installer object</returns>
        private static InstallerProperties FillInstallerFromTableRow_(DataTable table, DataRow row) {
            DataColumnCollection columns = table.Columns;
            string installerType = row[columns.IndexOf("InstallerType")].ToString();
            string msiName = row[columns.IndexOf("MsiName")].ToString();
            string productName = row[columns.IndexOf("ProductName")].ToString();
            string productCode = row[columns.IndexOf("ProductCode")].ToString();
            string version = row[columns.IndexOf("Version")].ToString();
            string publisher = row[columns.IndexOf("Publisher")].ToString();
            string helpLink = row[columns.IndexOf("HelpLink")].ToString();
            string urlInfoAbout = row[columns.IndexOf("URLInfoAbout")].ToString();

            // Enum.Parse is case-sensitive, so an empty or unknown InstallerType value throws
            // ArgumentException to the caller.
            return new InstallerProperties(msiName, productName, productCode, version, publisher, helpLink, urlInfoAbout, (InstallerType)Enum.Parse(typeof(InstallerType), installerType));
        }

        /// <summary>
        /// Builds an MsiProduct from a cached row's MSI path, code and details. Any failure is
        /// logged and null is returned instead.
        /// </summary>
        private Product FillMsiProductFromTableRow_(DataTable table, DataRow row) {
            try {
                DataColumnCollection columns = table.Columns;
                string msiName = row[columns.IndexOf("MsiName")].ToString();
                string productCode = row[columns.IndexOf("ProductCode")].ToString();
                string version = row[columns.IndexOf("Version")].ToString();
                string publisher = row[columns.IndexOf("Publisher")].ToString();
                string helpLink = row[columns.IndexOf("HelpLink")].ToString();
                string urlInfoAbout = row[columns.IndexOf("URLInfoAbout")].ToString();

                MsiProduct msiProduct = new MsiProduct(msiName, productCode, this.tracer_, true);
                msiProduct.ProductVersion = version;
                msiProduct.ProductPublisher = publisher;
                msiProduct.HelpLink = helpLink;
                msiProduct.URLInfoAbout = urlInfoAbout;

                return msiProduct;
            } catch (Exception e) {
                tracer_.Error(e, "Error in FillMsiProductFromTableRow, ignoring MSI product");
            }
            return null;
        }

        /// <summary>
        /// Chooses between reusing a cached row and revalidating it. The fast path applies only to
        /// a hash match with a stored timestamp inside the validation interval. Otherwise the file
        /// must exist, the exe and certificate are re-read unless the hash matched a resolved row,
        /// installers are rebuilt from refreshed or validated MSI data, timestamps are written, and
        /// rows for this path lacking a hash are updated or a new row is inserted.
        /// </summary>
        private void ResolveAlreadyExistingFile_(DataTable table, ApplicationProperties appProps, ResolutionType resolutionType) {
            if (table == null || table.Rows.Count == 0) {
                return;
            }
            DataColumnCollection columns = table.Columns;

            string resolveTimeStamp = table.Rows[0][columns.IndexOf("ResolveTimeStamp")].ToString();

            // An empty stored timestamp skips the fast path and forces exe and certificate
            // resolution below.
            if (resolveTimeStamp != string.Empty) {
                appProps.ResolveTimeStamp = Convert.ToDateTime(resolveTimeStamp);
                if (resolutionType == ResolutionType.ResolvedByExecutableHash && !appProps.HasCacheValidationIntervalElapsed(this.cacheValidationInterval_)) {
                    // No use validating against cache for now. We can return.
                    tracer_.Info("No need to validate cache");
                    this.FillPropertiesFromTable_(table, appProps);
                    return;
                }
            }

            //validation of the cache in case the cache DB is newer
            //this should reduced since we are catching all the data
            //although we will leave it for now to support "updates" and others

            tracer_.Info("Validating Cache for file");
            // Checked before any DB write, so a missing file aborts the resolve without touching
            // the cache.
            if (!File.Exists(appProps.FullName)) {
                throw new SOperationAbortedException(Errors.ERROR_TargetUnreachable, "File doesn't exist");
            }
            // A match by name alone, or a row never resolved, cannot vouch for the file's
            // contents, so they are re-read from disk.
            if (resolutionType != ResolutionType.ResolvedByExecutableHash || resolveTimeStamp == string.Empty) {
                appProps.ExeProp.VerifyExe();
                AppResolve_(appProps, this.tracer_);
            } else {
                this.FillPropertiesFromTableWithoutInstallerInfo_(table, appProps);
            }
            if (resolutionType != ResolutionType.ResolvedByExecutableHash) {
                this.RefreshMsiCache_();
                // The lookup is repeated after the refresh, and resolutionType is overwritten with
                // the new result, which later branches use.
                table = this.appDb_.LookupFile(appProps, out resolutionType);
                if (table.Rows.Count != 0) {
                    resolveTimeStamp = table.Rows[0][columns.IndexOf("ResolveTimeStamp")].ToString();
                }
            } else {
                // Installers are rebuilt only from rows whose MSI still exists with an unchanged
                // timestamp, or whose changed MSI still contains this file.
                this.CacheValidateMSIs_(table, appProps);

                if (appProps.InstallerPropArray.Count == 0) { // Hash validated, but app not longer exists in msis
                    this.RefreshMsiCache_();
                    table = this.appDb_.LookupFile(appProps, out resolutionType);
                    if (table.Rows.Count != 0) {
                        resolveTimeStamp = table.Rows[0][columns.IndexOf("ResolveTimeStamp")].ToString();
                    }
                }

            }
            // An empty list means no MSI vouched for the file. Installers are then taken from the
            // current rows if any exist, or else from the registry with a fresh insert.
            if (appProps.InstallerPropArray.Count == 0) { // Hash validated, but app not longer exists in msis
                if (table.Rows.Count != 0) {
                    FillInstallerFromTable_(table, appProps);
                    appProps.ResolveTimeStamp = DateTime.Now;
                    this.appDb_.UpdateFileTimeStamp(table, appProps.ResolveTimeStamp.ToString());
                } else { // File is new present in file system due to a reason
                    this.tracer_.Info("File no longer in FileTable");
                    this.PopulateInstallerArrayWithNonMSI_(appProps);
                    appProps.ResolveTimeStamp = DateTime.Now;
                    this.appDb_.InsertFileResolved(appProps, false);
                }
            } else { //MSI validated, refresh cache
                // At least one MSI validated, so only the row timestamps are refreshed.
                appProps.ResolveTimeStamp = DateTime.Now;
                this.appDb_.UpdateFileTimeStamp(table, appProps.ResolveTimeStamp.ToString());
            }
            // Uses the possibly updated resolutionType from the re-lookup. Without a hash match,
            // rows for this exact path that still lack a hash receive the resolved exe and
            // certificate data.
            if (resolutionType != ResolutionType.ResolvedByExecutableHash) { // we didn't validate the hash
                bool rowUpdated = false;
                for (int i = 0; i < table.Rows.Count; i++) {
                    // For example, two rows for this path, one with an empty hash, cause only that
                    // row to be updated and no insert. If every row already has a hash, a new row
                    // is inserted.
                    if (table.Rows[i][table.Columns.IndexOf("ExecutableHash")].ToString() == string.Empty &&
                        table.Rows[i][columns.IndexOf("FullName")].ToString() == appProps.FullName) {
                        rowUpdated = true;
                        this.appDb_.UpdateFileAfterExeAndCetificateResolveForTheFirstTime(table, table.Rows[i], appProps, resolutionType);
                    }
                }
                if (!rowUpdated) {
                    this.appDb_.InsertFileResolved(appProps, false);
                }
            } else if (resolveTimeStamp == string.Empty) {
                this.appDb_.UpdateFileAfterExeAndCetificateResolveForTheFirstTime(table, appProps, resolutionType);
            }
        }

        /// <summary>
        /// Checks each cached row's MSI. Rows with no MsiName are skipped. A missing MSI is marked
        /// removed and contributes no installer. A changed timestamp reloads that MSI, and an
        /// unchanged one adds the row's installer directly.
        /// </summary>
        private void CacheValidateMSIs_(DataTable table, ApplicationProperties appProps) {
            this.tracer_.Info("Validating MSIs");
            DataColumnCollection columns = table.Columns;
            foreach (DataRow row in table.Rows) {

                string msiName = row[columns.IndexOf("MsiName")].ToString();

                if (msiName == string.Empty) {
                    continue;
                }
                if (!File.Exists(msiName)) {
                    this.tracer_.Info("Msi no longer exists: {0}", msiName);
                    this.appDb_.MarkMsiAsRemoved(msiName);
                    continue;
                }
                // An unparsable stored value becomes -1, which forces a reload unless the file's
                // timestamp is also -1.
                long msiTimeStampFromTable = this.Convert2Long_(row[columns.IndexOf("MsiTimeStamp")].ToString());
                long msiTimeStamp = MsiUtils.GetMsiTimeStamp(msiName);
                if (msiTimeStamp != msiTimeStampFromTable) {
                    this.tracer_.Info("Msi time same has changed: {0}", msiName);
                    this.UpdateSpecificMsiForSpecificFile_(appProps, msiName);
                } else {
                    this.tracer_.Info("Msi is valid: {0}", msiName);
                    appProps.InstallerPropArray.Add(FillInstallerFromTableRow_(table, row));
                }
            }
        }

        //This function return a bool for attack protection, since in a case where an attack was working and we update the product, we need to update the state of
        //the registery result so that it is not anymore a first execution.
        private bool InsertFileTableToDb_(MsiProduct product, long msiTimeStamp, ApplicationProperties appProps) {
            var fileTable = product.FileTable;
            bool protection_needs_to_be_up_to_date_in_registery = false;
            foreach (KeyValuePair<string, FileRecord> entry in fileTable) {
                try {
                    FileRecord fileRecord = entry.Value;
                    string filename = fileRecord.LongName();
                    FileInfo file = new FileInfo(filename);

                    if (file.Extension.ToLowerInvariant() != ".exe".ToLowerInvariant()) {
                        continue;
                    }

                    string filepath = product.FindFilePath(fileRecord, filename);

                    if (filepath == string.Empty) {//for some reason we didnt find the path
                        continue;
                    }

                    string sha256 = this.UpdateHash(filepath);
                    if (appProps!=null) {
                        // A file matches when the hashes are equal or the lowercased full name
                        // contains the lowercased MSI path. For example, "C:\App\x.exe" matches
                        // "c:\app\x.exe".
                        if (sha256==appProps.ExeProp.ExecutableHash || appProps.FullName.ToLowerInvariant().Contains(filepath.ToLowerInvariant())) {
                            protection_needs_to_be_up_to_date_in_registery = true;
                        }
                    }
                    // Lookup s file
                    DataTable exeList = null;
                    ResolutionType resolutionType = ResolutionType.ResolvedByFileName;
                    // An empty hash skips the hash lookup and goes straight to the lookup by file
                    // name.
                    if (sha256 != string.Empty) {
                        exeList = this.appDb_.LookupFileByExecutableHash(sha256);
                    }
                    if (exeList == null || exeList.Rows.Count == 0) {
                        exeList = this.appDb_.LookupFileByFileName(filepath, true);
                    } else {
                        resolutionType = ResolutionType.ResolvedByExecutableHash;
                    }
                    if (exeList == null || exeList.Rows.Count == 0) {
                        this.appDb_.InsertFileWithMsi(
                                                      filepath,
                                                      sha256,
                                                      product.Name,
                                                      product.CachedMSI,
                                                      product.ProductCode,
                                                      product.ProductVersion,
                                                      product.ProductPublisher,
                                                      product.HelpLink,
                                                      product.URLInfoAbout,
                                                      msiTimeStamp
                            );
                        continue;
                    }
                    if (resolutionType == ResolutionType.ResolvedByExecutableHash) {
                        this.appDb_.UpdateFileWithMsi(
                                                      exeList,
                                                      sha256,
                                                      product.Name,
                                                      product.CachedMSI,
                                                      product.ProductCode,
                                                      product.ProductVersion,
                                                      product.ProductPublisher,
                                                      product.HelpLink,
                                                      product.URLInfoAbout,
                                                      msiTimeStamp
                            );
                        continue;
                    }
                    bool rowUpdated = false;
                    for (int i = 0; i < exeList.Rows.Count; i++) {
                        // Only rows with no hash are claimed. A row for the same path with a
                        // different hash is left alone, and a new row is inserted below.
                        if (exeList.Rows[i][exeList.Columns.IndexOf("ExecutableHash")].ToString() == string.Empty) {
                            rowUpdated = true;
                            this.appDb_.UpdateFileWithMsi(
                                                          exeList,
                                                          exeList.Rows[i],
                                                          sha256,
                                                          product.Name,
                                                          product.CachedMSI,
                                                          product.ProductCode,
                                                          product.ProductVersion,
                                                          product.ProductPublisher,
                                                          product.HelpLink,
                                                          product.URLInfoAbout,
                                                          msiTimeStamp
                                );
                        }
                    }
                    if (!rowUpdated) {
                        this.appDb_.InsertFileWithMsi(
                                                      filepath,
                                                      sha256,
                                                      product.Name,
                                                      product.CachedMSI,
                                                      product.ProductCode,
                                                      product.ProductVersion,
                                                      product.ProductPublisher,
                                                      product.HelpLink,
                                                      product.URLInfoAbout,
                                                      msiTimeStamp
                            );
                    }
                } catch (Exception e) {
                    this.tracer_.Error(e);
                    throw new SOperationAbortedException(Errors.ERROR_FileResolveFail, e.ToString());
                }
            }

            return protection_needs_to_be_up_to_date_in_registery;
        }

        /// <summary>
        /// Returns an empty string when the path is empty or missing, or when hashing throws.
        /// Failures are logged as warnings and never propagate.
        /// </summary>
        public string UpdateHash(string filePath) {
            string hash = string.Empty;

            try {
                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath)) {
                    hash = MsiUtils.GetHash(filePath);
                } else {
                    this.tracer_.Warning("No executable hashes are calculated for {0} file.", filePath);
                }

            } catch (Exception e) {
                this.tracer_.Warning("Ignore exception {0} at prefetch hash calculation", e.ToString());
            }

            return hash;
        }

        /// <summary>
        /// Looks up cached registry rows by exact directory path, which the caller has already
        /// lowercased. Each row becomes an ARP installer, and the row count is returned, 0 when
        /// nothing is found.
        /// </summary>
        private int PopulateInstallerArrayWithCachedRegistry_(ApplicationProperties appProps, DirectoryInfo directoryNameToTest) {

            DataTable fullMatchTable = this.appDb_.LookupRegistryLocation(directoryNameToTest.FullName);

            if (fullMatchTable == null || fullMatchTable.Rows.Count == 0) {
                this.tracer_.Info("No cached registry data was found in the DB for the following location {0}", directoryNameToTest.FullName);
                return 0;
            }

            foreach (DataRow row in fullMatchTable.Rows) {

                string productName = row[fullMatchTable.Columns.IndexOf("ProductName")].ToString();
                string publisher = row[fullMatchTable.Columns.IndexOf("Publisher")].ToString();

                this.tracer_.Info("*** Registry full match ***, Display Name {0}, Publisher {1}", productName, publisher);

                InstallerProperties installer = new InstallerProperties(
                    productName, 
                    publisher, 
                    InstallerType.ARP);

                appProps.InstallerPropArray.Add(installer);
            }

            return fullMatchTable.Rows.Count;
        }

        /// <summary>
        /// Only directories that IsPathPrivate accepts are matched against registry products, with
        /// the DB cache tried before a live registry query. When nothing is found, a default
        /// installer is added so the list is never left empty. The return value counts real matches
        /// only.
        /// </summary>
        private int PopulateInstallerArrayWithNonMSI_(ApplicationProperties appProps) {
            int foundNonMSI = 0;
            // Lowercased so the directory matches the form used for the cached registry lookup.
            var directoryNameToTest = new System.IO.DirectoryInfo(Path.GetDirectoryName(appProps.FullName).ToLowerInvariant());
            if (ProductUtils.IsPathPrivate(directoryNameToTest.FullName,tracer_)) {
                foundNonMSI = this.PopulateInstallerArrayWithCachedRegistry_(appProps,directoryNameToTest);
                if (foundNonMSI <= 0) {
                    foundNonMSI = this.PopulateInstallerArrayWithRegistry_(appProps);
                }
            } else {
                this.tracer_.Warning("The tested application {0} is located in general location {1} -> ignoring registry applications", appProps.FullName, directoryNameToTest);
            }

            if (foundNonMSI <= 0) {
                InstallerProperties installer = new InstallerProperties();

                appProps.InstallerPropArray.Add(installer);
                this.tracer_.Info("Installer info not found for {0}", appProps.FullName);
            } else {
                this.tracer_.Debug("Installer info from Add Remove Program Registry");
            }

            return foundNonMSI;
        }

        /// <summary>
        /// Records every registry product in the DB. The event is raised only when
        /// InsertRegistryIfDoesntExist reports a new insert.
        /// </summary>
        private void FillRegistryCache_() {
            foreach (RegProduct product in ProductUtils.ListProducts<RegProduct>(tracer_, false)) {
                if (this.appDb_.InsertRegistryIfDoesntExist(product.InstallLocation, product.UninstallLocation, product.Name, product.ProductPublisher)) {
                    this.FireFirstApplicationExecution_(product);
                }
            }
        }

        /// <summary>
        /// Queries registry products for the executable's full path. Each returned product is
        /// counted, added as an ARP installer, and cached in the DB, raising the event when newly
        /// inserted. A null result returns 0.
        /// </summary>
        private int PopulateInstallerArrayWithRegistry_(ApplicationProperties appProps) {

            IEnumerable<RegProduct> res = ProductUtils.GetProduct<RegProduct>(tracer_, appProps.FullName);
            if (res == null) {
                return 0;
            }
            int foundArp = 0;
            foreach (RegProduct product in res) {
                foundArp++;
                if (this.appDb_.InsertRegistryIfDoesntExist(product.InstallLocation, product.UninstallLocation, product.Name, product.ProductPublisher)) {
                    this.FireFirstApplicationExecution_(product);
                }

                InstallerProperties installer = new InstallerProperties(product.Name, product.ProductPublisher, InstallerType.ARP);

                appProps.InstallerPropArray.Add(installer);
            }
            return foundArp;
        }

        /// <summary>
        /// Reloads the products of one changed MSI and rewrites its files in the DB. A null entry
        /// ends the whole method, not just that iteration. Exceptions from InsertFileTableToDb_
        /// propagate after the product is disposed.
        /// </summary>
        private void UpdateSpecificMsiForSpecificFile_(ApplicationProperties appProps, string msiName) {
            foreach (MsiProduct product in ProductUtils.GetProduct<MsiProduct>(tracer_, msiName)) {
                if (null == product) {
                    return; //case where no uninstall string for this msi was found - will I even have msis from this category? Doubt it!
                }
                try {
                    long msiTimeStamp = MsiUtils.GetMsiTimeStamp(product.CachedMSI);

                    if (this.InsertFileTableToDb_(product, msiTimeStamp, appProps)) {
                        // Added only when InsertFileTableToDb_ found this file among the product's
                        // executables by hash or path.
                        appProps.InstallerPropArray.Add(new InstallerProperties(product.CachedMSI, product.Name, product.ProductCode, product.ProductVersion, product.ProductPublisher, product.HelpLink, product.URLInfoAbout, InstallerType.MSI));
                    } else { //in the case where aan attack works by replacing the Exe back to non signed version - then update, and then replace the legitimate exe,
                        // we will get the registery response, however we want the stand alone exe to know that the application has changed.
                        //so we have a mechanism that when an attack is being performed - will default this case to a first execution while only updating ExecutableHash and ResolveTimeStamp in registery.
                        this.tracer_.Info("The new MSI of {0} doesn't contain the file {1} that the previous version does", product.Name, appProps.FullName);
                    }
                } finally {
                    product.Dispose();
                }
            }
        }

        /// <summary>
        /// Reads the exe, then the certificate, and marks the properties as a first-time resolution
        /// stamped now. Failures are mapped to error codes by exception type.
        /// </summary>
        private void AppResolve_(ApplicationProperties properties, Tracer tracerIn) {

            try {
                ExeResolve_(properties.ExeProp);
                properties.CertificProp.CertResolve(tracerIn);
                properties.IsFirstTime = true;
                properties.ResolveTimeStamp = DateTime.Now;
            } catch (SOperationAbortedException) {
                throw;
            } catch (FileNotFoundException e) {
                this.tracer_.Error(e);
                throw new SOperationAbortedException(Errors.ERROR_TargetUnreachable, "File doesn't exist" + e);
            } catch (IOException e) {
                this.tracer_.Error(e);
                throw new SOperationAbortedException(Errors.ERROR_FileAccessFailed, e.ToString());
            } catch (Exception e) {
                this.tracer_.Error(e);
                throw new SOperationAbortedException(Errors.ERROR_CertAndExeResolveFailed, e.ToString());
            }
        }

        /// <summary>
        /// The file must exist, and its size is always refreshed. The hash is computed only when
        /// none is set. Null version-info fields become empty strings, so later DB writes never see
        /// null.
        /// </summary>
        private static void ExeResolve_(ExeProperties properties) {

            try {
                if (!File.Exists(properties.FullName)) {
                    throw new SOperationAbortedException(Errors.ERROR_TargetUnreachable, "File doesn't exist");
                }
                FileInfo file = new FileInfo(properties.FullName);
                properties.Size = file.Length;
                if (String.IsNullOrEmpty(properties.ExecutableHash)) {
                    properties.ExecutableHash = MsiUtils.GetHash(properties.FullName);
                }
                FileVersionInfo infoOfFile = FileVersionInfo.GetVersionInfo(properties.FullName);
                properties.CompanyName = infoOfFile.CompanyName ?? string.Empty;
                properties.ProductVersion = infoOfFile.ProductVersion ?? string.Empty;
                properties.FileDescription = infoOfFile.FileDescription ?? string.Empty;
                properties.InternalFileName = infoOfFile.InternalName ?? string.Empty;
                properties.OriginalFileName = infoOfFile.OriginalFilename ?? string.Empty;
            } catch (SOperationAbortedException) {
                throw;
            } catch (Exception e) {
                throw new SOperationAbortedException(Errors.ERROR_FileResolveFail, e.ToString());
            }
        }

        /// <summary>
        /// Runs once on the init thread: it creates the DB if needed, then scans MSI products, then
        /// registry products. Errors are logged and not rethrown.
        /// </summary>
        private void InitInstallerArray_() {

            try {
                if (null == this.appDb_) {
                    this.appDb_ = new ApplicationDB();
                    this.tracer_.Info("Are tables empty {0}", this.appDb_.AreTablesEmptyInDb());
                }

                this.PopulateInstallerArrayWithMSI_();

                this.FillRegistryCache_();
            } catch (Exception e) {
                this.tracer_.Error(e);
            } finally {
                // Waiters are released even when a step above fails, so callers of
                // WaitForCacheReady_ never block forever.
                this.cacheReady_.Set();
            }

            // Force a garbage collection of unused objects
            GC.Collect();
            // Runs after cacheReady_ is set, so waiting callers are released before the
            // collections and finalizer wait.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Returns -1 for anything Int64.Parse rejects, including empty, null and out-of-range
        /// text. For example, "123" gives 123 and "" gives -1.
        /// </summary>
        private long Convert2Long_(string str) {
            try {
                return Int64.Parse(str);
            } catch (FormatException e) {
                this.tracer_.Error(e);
                return -1;
            } catch (Exception e) {
                this.tracer_.Error(e);
                return -1;
            }
        }

        /// <summary>
        /// For example, a disk timestamp of 200 against a stored 150 gives Update, 100 against 150
        /// gives UpdateFilesOnly, and equal values give DoNothing. An unparsable stored value
        /// becomes -1, so any larger disk timestamp yields Update.
        /// </summary>
        private MSIDBComparisonResults CompareMSIWithDB_(MsiProduct product) {
            long msiTimeStamp = MsiUtils.GetMsiTimeStamp(product.CachedMSI);
            DataTable msiList = this.appDb_.LookupMsi(product.CachedMSI);
            if (msiList != null && msiList.Rows.Count != 0) {// we found the msi in the db 
                long dbMsiTimeStamp = this.Convert2Long_(msiList.Rows[0][msiList.Columns.IndexOf("MsiTimeStamp")].ToString());
                if (msiTimeStamp > dbMsiTimeStamp) {
                    return MSIDBComparisonResults.Update;
                }
                if (msiTimeStamp < dbMsiTimeStamp) {
                    return MSIDBComparisonResults.UpdateFilesOnly;
                }
                return MSIDBComparisonResults.DoNothing;
            }
            // if the MSI isn't in the DB we should update since it is new
            return MSIDBComparisonResults.Update;
        }

        /// <summary>
        /// Raised synchronously on whichever thread records the product, which is either the init
        /// thread or a thread calling Resolve.
        /// </summary>
        public event OnFirstExecutionOfApplication FirstExecutionOfApplication;

        private void FireFirstApplicationExecution_(Product product) {
            // Handlers run inline, and an exception from a handler propagates to the code that
            // recorded the product.
            if (this.FirstExecutionOfApplication != null) {
                this.FirstExecutionOfApplication(product);
            }
        }
    }
}
