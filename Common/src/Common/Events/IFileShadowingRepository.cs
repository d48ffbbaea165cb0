using System;
using System.Collections;

namespace Caltavex.Common.Events
{
    /// <summary>
    /// An interface describing a shadowing repository that we write to during shadowing, which will be 
    /// downloaded by SAS Console
    /// </summary>
    public interface IFileShadowingRepository
    {
        /// <summary>
        /// Return the guid uniquely identifying this repository
        /// </summary>
        Guid Id
        {
            get;
        }

        /// <summary>
        /// Active and Writable are separate settings; Init sets Writable to false when it cannot
        /// write.
        /// </summary>
        bool Active
        {
            get;
            set;
        }

        bool Writable
        {
            get;
            set;
        }

        /// <summary>
        /// This flag is set by "SetInfo" when the repository reaches its size limit
        /// </summary>
        bool Full
        {
            get;
            set;
        }

        /// <summary>
        /// Root location of repository
        /// </summary>
        string Location
        {
            get;
        }

        /// <summary>
        /// Initialize the repository (force writable = false if cannot write)
        /// </summary>
        /// <param name="config">Configuration element which may contain all the info we need</param>
        void Init(FileShadowingRepositoryConfiguration config, IDictionary additionalConfig);

        /// <summary>
        /// Writes a file to the repository
        /// </summary>
        /// <param name="fileName">Name of shadowed file</param>
        /// <param name="creationTimeGMT">Creation date of shadowed file</param>
        /// <param name="array">Data of shadowed file</param>
        /// <returns>Information about the shadowed file in the repository</returns>
        FileShadowInfo Write(string fileName, DateTime creationTimeGMT, byte[] array, ref InspectorEntities.EncryptionData encryptionData);

        /// <summary>
        /// Returns one chunk of a file from the repository.
        /// </summary>
        /// <param name="path">The full path of the file</param>
        /// <param name="chunkNumber">The chunk number required</param>
        /// <param name="totalBytes">The amount of returned bytes</param>
        /// <param name="isEof">True of only if reached the end of the file</param>
        /// <returns>An array with chunk content or null if the path does not exist</returns>
        byte[] Read(string path, int chunkNumber, out int totalBytes, out bool isEof);

        /// <summary>
        /// Delete items from the repository according to the number of resolution units required to be kept
        /// </summary>
        /// <param name="resolutionUnitsCount">The number of resolution units required to be left undeleted</param>
        bool Delete(int resolutionUnitsCount);

        /// <summary>
        /// Delete items from the repository older than the specified date (from last resolution unit - ignore the unit itself)
        /// </summary>
        /// <param name="lastDate">The date to which all data files older than should be deleted</param>
        /// <returns>True if the repository status was changed (i.e. was not empty)</returns>
        bool Delete(DateTime lastDate);

        /// <summary>
        /// Test repository (will fail on invalid directory structure)
        /// </summary>
        void Test();

        /// <summary>
        /// Returns repository size in bytes
        /// </summary>
        long GetSize();

        /// <summary>
        /// Return depth of repository (i.e. count of all resolution units which still contains data files)
        /// </summary>
        int GetDepth();

        /// <summary>
        /// Serialize repository to XML (including the last resolution unit)
        /// \ shadowing SizeInMB is synced
        /// </summary>
        System.Xml.XmlElement GetInfo();

        /// <summary>
        /// Read repository (including the last resolution unit)
        /// \ shadowing SizeInMB is synced
        /// \ null is also acceptable (repository is allocated with sizeInMB = 0), SetInfo(null) => empty repository
        /// </summary>
        void SetInfo(System.Xml.XmlElement info);
    }
}
