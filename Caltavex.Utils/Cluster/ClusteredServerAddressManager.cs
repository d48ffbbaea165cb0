using System;
using System.Collections.Generic;

namespace Caltavex.Utils.Cluster
{
    /// <summary>
    /// The servers of a cluster given as one setting: addresses separated by ';', ',' or white
    /// space, tried in the order written.
    /// </summary>
    public class ClusteredServerAddressManager : IServerAddressManager
    {
        private readonly List<string> addresses_;
        private int current_;

        public ClusteredServerAddressManager(string addresses)
        {
            addresses_ = new List<string>((addresses ?? string.Empty).Split(new[] { ';', ',', ' ', '\t', '\r', '\n' },
                                                                             StringSplitOptions.RemoveEmptyEntries));
        }

        public string CurrentAddress
        {
            get { return current_ < addresses_.Count ? addresses_[current_] : null; }
        }

        public bool MoveNext()
        {
            if (current_ < addresses_.Count)
            {
                current_++;
            }
            return current_ < addresses_.Count;
        }
    }
}
