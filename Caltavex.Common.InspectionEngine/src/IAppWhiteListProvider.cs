namespace Caltavex
{
    /// <summary>
    /// Interface for application white list provider 
    /// </summary>
    public interface IAppWhiteListProvider
    {
        /// <summary>
        /// Retrieves white list that was generated recoridng a given application
        /// </summary>        
        /// <param name="appId">the application for which to retrieve the white list</param>
        /// <param name="userSID">user sid the environment should be provided for</param>
        /// <returns>The white list content</returns>
        string GetWhiteList(string appId, string userSID);

        /// <summary>
        /// Called when a application record start
        /// </summary>        
        /// <param name="appId">the application recorded</param>
        /// <param name="runId">the id of recording</param>
        /// <param name="userSID">user's sid that launched the application</param>        
        void StartRecording(string appId, string runId, string userSID);
        
        /// <summary>
        /// Called when the recoding of a application accessing certain file
        /// </summary> 
        /// <param name="appId">the application recorded</param>
        /// <param name="userSID">user's sid that launched the application</param>
        /// <param name="filePath">the file accessed</param>
        void RecordFile(string appId, string userSID, string filePath);

        /// <summary>
        /// Called when a application recording did not end normally
        /// </summary> 
        /// <param name="appId">the application recorded</param>
        /// <param name="runId">the id of recording</param>
        /// <param name="userSID">user's sid that launched the application</param>        
        void EndRecording(string appId, string runId, string userSID);

        /// <summary>
        /// Deletes all records
        /// </summary> 
        void DeleteAllRecords();

        /// <summary>
        /// Deletes all records for a given applicaton
        /// </summary> 
        /// <param name="appId">the id of the application for which to delete records</param>
        void DeleteApplicationRecords(string appId);

        /// <summary>
        /// Retrieves a string depidcting the local records
        /// </summary> 
        string DumpRecords();
    }
}
