using System;
using System.Collections.Generic;

using Caltavex.Utils.Trace;
using Caltavex.Utils;
using System.IO;

using Caltavex.Utils.Resources;

namespace Caltavex
{
    public abstract class IncidentDataWriter
    {
        protected abstract String ConvertIncidentDataToString_( Object incident );
        protected abstract Dictionary<int, string> RetrieveIncidentFileNames_( Object incident );
        
        /// <summary>
        /// Process the incident by storing it in the application data folder under incident__data folder     
        /// </summary>
        /// <param name="incident"></param>
        public void Process(Object incident)
        {
            // Each step stops processing on failure, so a partial incident folder may remain on
            // disk.
            try
            {
                // 1st - create new folder dir
                String incidentFolder = Path.Combine( CommonIncFolderName_, CurrentIncidentFolderName_ );
                bool success = CreateIncidentFolder_( incidentFolder );
                if (!success)
                    return;

                // 2nd - create incident.xml and save the incident info in incident.xml
                success = WriteIncidentXml_(Path.Combine(incidentFolder, IncidentXmlName), incident);
                if(!success)
                    return;

                // 3rd - maybe there are some additional data to save as well - retrieving a list with these files
                Dictionary<int, string> lstOfFileNames = RetrieveIncidentFileNames_( incident );
                // A null map means the incident has no attached files.
                if (lstOfFileNames == null)
                    return;
                // 4th - store files 
                SaveAdditionalFiles_( incidentFolder, lstOfFileNames );
            }
            catch (Exception e)
            {
                //for simlicity, consider this event uncritical, ignore it
                tracer_.Warning( e, "Could not save incident, continuing..." );
                return;
            }
        }
        
        protected IncidentDataWriter( Tracer tracer )
		{
			tracer_ = tracer;
		}

        protected void SaveAdditionalFiles_(String stringCurrIncFolder, Dictionary<int, string> dictFileNames)
        {
            String stringFilesPrefix = null;
            
            foreach( KeyValuePair<int, string> itemData in dictFileNames )
            {
                // store each file as ID_ followed by its extension
                // i.e. 1_.txt - inspected item with inspectedItemID=1
                stringFilesPrefix = itemData.Key.ToString();
                stringFilesPrefix += UnderscoreStr;
                stringFilesPrefix += Path.GetExtension( itemData.Value );
                
                // copy the file
                bool success = FileUtils.CopyFile( itemData.Value, Path.Combine( stringCurrIncFolder, stringFilesPrefix ) );
				// The first failed copy stops the loop, leaving later files uncopied without any
				// trace.
				if( !success )
					return;
            }
        }

        protected bool CreateIncidentFolder_( String folderPath )
        {
            // check that folder does not exist
            if (!Directory.Exists(folderPath))
            {
                try
                {
                    Directory.CreateDirectory(folderPath);
                }
                catch (Exception e)
                {
                    tracer_.Error( e, "Failed to create incident data directory: {0}", folderPath );
                    return false;
                }
            }
            return true;
        }

        protected bool WriteIncidentXml_( String fPath, Object incident )
        {
            // The writer is created outside the try, so a failure to open the file escapes to
            // Process's catch.
            using (StreamWriter fileSW = new StreamWriter(fPath))
            {
                try
                {
                    fileSW.Write(ConvertIncidentDataToString_(incident));
                    return true;
                }
                catch (Exception e)
                {
                    tracer_.Error( e, "Given message is an invalid XML!" );
                    return false;
                }
            }
        }
        // common incident folder, being the root folder for the incidents structure
        protected String CommonIncFolderName_
        {
            get
            {
                return Path.Combine( BrandingUtils.GetApplicationDataFolder(), IncidentDataFolderName );
            }
        }

        protected String CurrentIncidentFolderName_
        {
            get
            {
                DateTime dtTmpStartTime = DateTime.Now;
                DateTime dtTmpZeroDate = DateTime.Now.Date;

                // Ticks since midnight are appended to make names from the same second distinct.
                TimeSpan tsTmpDiff = dtTmpStartTime - dtTmpZeroDate;

                string currDateTimeStr = dtTmpStartTime.ToString(DTFormat);
                // Colons from the round-trip format are replaced because they are not allowed in
                // Windows paths.
                string tPath = currDateTimeStr.Replace(ColumnChar, UnderscoreChar);
                string strRetVal = tPath + UnderscoreStr + tsTmpDiff.Ticks.ToString();
                tracer_.Debug( strRetVal );

                return strRetVal;
            }
        }

        private const String IncidentDataFolderName = "incident_data";
        private const Char ColumnChar = ':';
        private const Char UnderscoreChar = '_';
        private const String UnderscoreStr = "_";
        private const String DTFormat = "o";
        private const String IncidentXmlName = "incident.xml";

        private Tracer tracer_;
    }
}
