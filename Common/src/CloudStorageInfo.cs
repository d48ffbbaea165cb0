using System.Collections.Generic;
using Caltavex.Utils;

namespace Caltavex
{
    /// <summary>
    /// Holds the list of cloud storage repositories and executables.
    /// </summary>
    public class CloudStorageInfo
    {

        /// <summary>
        /// a constructor
        /// </summary>
        public CloudStorageInfo()
        {
            Repositories = new List<string>();
            Executables = new List<string>();
        }

        /// <summary>
        /// Cloud storage repositories
        /// </summary>
        public  List<string> Repositories { get; private set; }

        /// <summary>
        /// Cloud storage repository executables
        /// </summary>
        public List<string> Executables { get; private set; }

        /// <summary>
        /// Removes all repositories and exceutables from the container lists.
        /// </summary>
       public void Clear()
       {
           Executables.Clear();
           Repositories.Clear();
       }

       /// <summary>
       /// joins the given configuration with this instance.
       /// </summary>
       /// <param name="configToAppend">configuration to concatinate to to this one</param>
       public void Append(CloudStorageInfo configToAppend)
       {
           // Entries are appended without removing duplicates. A null argument throws.
           Executables.AddRange(configToAppend.Executables);
           Repositories.AddRange(configToAppend.Repositories);
       }     
    }
}
