/*
 * Finds an MSI-installed product by name and copies its install location or install source into
 * the task's Result parameter, chosen by the Property parameter. Only the first product whose name
 * matches decides the outcome.
 */
using System;
using System.Xml;
using Caltavex.Tools.Troubleshooting.SDT.Core;
using Caltavex.Tools.Troubleshooting.SDT.Core.Tasks;
using Caltavex.Utils.Trace;
using Microsoft.Win32;

namespace Caltavex.Tools.Troubleshooting.SDT.Core.Tasks
{
    public class MSIInstallationData : Task
    {
        #region Constants

        #region Keys
        
        private const string INSTALL_SOURCE_PROPERY = "InstallSource";
        private const string INSTALL_LOCATION_PROPERTY = "InstallLocation";
        private const string KEY_PRODUCT_NAME = "ProductName";
        private const string KEY_PROPERTY = "Property";
        private const string KEY_RESULT = "Result";
        
        #endregion // Keys
        
        #endregion // Constants

        #region Methods

        public MSIInstallationData(XmlElement taskElement, TaskContext context) : base(taskElement, context)
        {
        }

        protected override bool Execute_()
        {
            string property = this.GetParam(KEY_PROPERTY);
            string productName = this.GetParam(KEY_PRODUCT_NAME);
            this.tracer_.Info("Search {0} for {1} productName", property, productName);

            try
            {
                var apps = ProductUtils.ListProducts<MsiProduct>(tracer_, true);
                foreach (MsiProduct app in apps)
                {
                    // The comparison is exact and case-sensitive.
                    if (app.Name != productName)
                    {
                        continue;
                    }
	                
                    // The Property parameter must equal one of the two constants exactly; any
                    // other value falls through the switch.
                    switch (property)
	                {
		                case INSTALL_LOCATION_PROPERTY:                            
                                this.Result = app.InstallLocation;
                                return true;
                        
                        case INSTALL_SOURCE_PROPERY:
                            this.Result = app.InstallSource;
                            return true;
                    }
                    // This line is reached only for the first product with a matching name, so an
                    // unknown property ends the search with false without checking other products.
                    this.tracer_.Error("Unknow property {0}",property);
                    return false;
                }

                // No product has that name, so false is returned and Result is left as it was.
                return false;
            }
            catch (Exception ex)
            {
                tracer_.Error(ex);
                throw;
            }
        }      

        #endregion // Methods

        #region Properties

        /// <summary>
        /// Backed by the task parameter under KEY_RESULT, so the value set by Execute_ is kept with
        /// the task's other parameters.
        /// </summary>
        public string Result
        {
            get
            {
                return this.GetParam(KEY_RESULT);
            }

            set
            {
                this.SetParam(KEY_RESULT, value);
            }
        }
        #endregion // Properties
    }
}
