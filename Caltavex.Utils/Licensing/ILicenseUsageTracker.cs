using System.Collections.Generic;

namespace Caltavex.Utils.Licensing
{
    /// <summary>
    /// Counts the licence seats that clients hold, per feature. A seat is keyed by client id and
    /// hardware type; the limit of seats comes from the caller's licence.
    /// </summary>
    public interface ILicenseUsageTracker
    {
        /// <summary>Gives the client a seat of the feature unless the limit is reached.</summary>
        /// <returns>Whether the client holds a seat of the feature afterwards.</returns>
        bool ServeSeat(string featureName, int hardwareType, string clientId, int limit);

        /// <summary>Releases the clients' seats of the features (of all features when null).</summary>
        /// <returns>The number of clients that released a seat.</returns>
        int UnserveSeats(IList<string> featureNames, int hardwareType, string[] clientIds);

        /// <summary>Whether the client holds a seat of any of the features (of any feature when null).</summary>
        bool IsSeatServed(string clientId, int hardwareType, IList<string> featureNames);

        /// <summary>Moves the seats of a client to its new id.</summary>
        void RenameSeat(int hardwareType, string oldClientId, string newClientId);

        /// <summary>The number of clients that hold a seat.</summary>
        int GetServedSeatCount();

        /// <summary>The number of clients that hold a seat of any of the features.</summary>
        int GetServedSeatCount(IList<string> featureNames);
    }
}
