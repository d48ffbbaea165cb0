using System;
using System.Collections.Generic;
using System.Data;
using Caltavex.Utils.DB;

namespace Caltavex.Utils.Licensing
{
    /// <summary>
    /// Keeps the licence seats in the database table licenseusage: one row per client id and
    /// hardware type, whose Features column holds the bits of the features the client has a seat
    /// of. The bit of a feature comes from the caller's mapping of feature names.
    /// </summary>
    public class LicenseUsageDBTracker : ILicenseUsageTracker
    {
        public const string TABLE = "licenseusage";
        public const string COLUMN_CLIENT_ID = "ClientId";
        public const string COLUMN_HARDWARE_TYPE = "HardwareType";
        public const string COLUMN_FEATURES = "Features";

        private readonly Func<IList<string>, ulong> featureNamesToBitMask_;
        private readonly IDBManagerFactory dbManagerFactory_;

        public LicenseUsageDBTracker(Func<IList<string>, ulong> featureNamesToBitMask, IDBManagerFactory dbManagerFactory)
        {
            ArgumentGuard.NotNull(featureNamesToBitMask);
            ArgumentGuard.NotNull(dbManagerFactory);
            featureNamesToBitMask_ = featureNamesToBitMask;
            dbManagerFactory_ = dbManagerFactory;
        }

        public bool ServeSeat(string featureName, int hardwareType, string clientId, int limit)
        {
            ulong bit = featureNamesToBitMask_(new[] { featureName });
            return InTransaction_((dbManager, builder) =>
            {
                ulong? held = GetFeatures_(dbManager, builder, clientId, hardwareType);
                if (held.HasValue && (held.Value & bit) != 0)
                {
                    return true;
                }
                if (CountServed_(dbManager, builder, bit) >= limit)
                {
                    return false;
                }
                if (held.HasValue)
                {
                    SetFeatures_(dbManager, builder, clientId, hardwareType, held.Value | bit);
                }
                else
                {
                    dbManager.Insert(builder.InsertFromValues(TABLE,
                        new[] { builder.ColumnName(COLUMN_CLIENT_ID), builder.ColumnName(COLUMN_HARDWARE_TYPE), builder.ColumnName(COLUMN_FEATURES) },
                        new[] { builder.Value(clientId), builder.Value(hardwareType), builder.Value(unchecked((long)bit)) }));
                }
                return true;
            });
        }

        public int UnserveSeats(IList<string> featureNames, int hardwareType, string[] clientIds)
        {
            ulong bits = featureNames == null ? ulong.MaxValue : featureNamesToBitMask_(featureNames);
            return InTransaction_((dbManager, builder) =>
            {
                int released = 0;
                foreach (string clientId in clientIds)
                {
                    ulong? held = GetFeatures_(dbManager, builder, clientId, hardwareType);
                    if (!held.HasValue || (held.Value & bits) == 0)
                    {
                        continue;
                    }
                    ulong left = held.Value & ~bits;
                    if (left == 0)
                    {
                        dbManager.Delete(builder.DeleteWhere(TABLE, SeatPredicate_(builder, clientId, hardwareType)));
                    }
                    else
                    {
                        SetFeatures_(dbManager, builder, clientId, hardwareType, left);
                    }
                    released++;
                }
                return released;
            });
        }

        public bool IsSeatServed(string clientId, int hardwareType, IList<string> featureNames)
        {
            ulong bits = featureNames == null ? ulong.MaxValue : featureNamesToBitMask_(featureNames);
            ulong? held = dbManagerFactory_.ExecuteDBMethod((dbManager, builder) => GetFeatures_(dbManager, builder, clientId, hardwareType));
            return held.HasValue && (held.Value & bits) != 0;
        }

        public void RenameSeat(int hardwareType, string oldClientId, string newClientId)
        {
            dbManagerFactory_.ExecuteDBMethod((dbManager, builder) =>
            {
                dbManager.Update(builder.UpdateFromValues(TABLE,
                    new[] { builder.ColumnAssignment(COLUMN_CLIENT_ID, builder.Value(newClientId)) },
                    SeatPredicate_(builder, oldClientId, hardwareType)));
            });
        }

        public int GetServedSeatCount()
        {
            return dbManagerFactory_.ExecuteDBMethod((dbManager, builder) => CountServed_(dbManager, builder, ulong.MaxValue));
        }

        public int GetServedSeatCount(IList<string> featureNames)
        {
            ulong bits = featureNamesToBitMask_(featureNames);
            return dbManagerFactory_.ExecuteDBMethod((dbManager, builder) => CountServed_(dbManager, builder, bits));
        }

        private T InTransaction_<T>(Func<DBManager, IQueryBuilder, T> work)
        {
            return dbManagerFactory_.ExecuteDBMethod((dbManager, builder) =>
            {
                dbManager.StartTransaction(IsolationLevel.Serializable);
                try
                {
                    T result = work(dbManager, builder);
                    dbManager.Commit();
                    return result;
                }
                catch
                {
                    dbManager.Rollback();
                    throw;
                }
            });
        }

        private static IPredicate SeatPredicate_(IQueryBuilder builder, string clientId, int hardwareType)
        {
            return PredicateUtils.CombinePredicates(builder, BinOperators.And,
                PredicateUtils.CreateEqualsPredicate(builder, COLUMN_CLIENT_ID, clientId),
                PredicateUtils.CreateEqualsPredicate(builder, COLUMN_HARDWARE_TYPE, hardwareType));
        }

        private static ulong? GetFeatures_(DBManager dbManager, IQueryBuilder builder, string clientId, int hardwareType)
        {
            object features = dbManager.ExecuteScalar(builder.Select(
                new[] { builder.ColumnName(COLUMN_FEATURES) },
                new IFromClause[] { builder.FromClause(TABLE) },
                SeatPredicate_(builder, clientId, hardwareType)));
            return features == null || features is DBNull ? (ulong?)null : unchecked((ulong)Convert.ToInt64(features));
        }

        private static void SetFeatures_(DBManager dbManager, IQueryBuilder builder, string clientId, int hardwareType, ulong features)
        {
            dbManager.Update(builder.UpdateFromValues(TABLE,
                new[] { builder.ColumnAssignment(COLUMN_FEATURES, builder.Value(unchecked((long)features))) },
                SeatPredicate_(builder, clientId, hardwareType)));
        }

        private static int CountServed_(DBManager dbManager, IQueryBuilder builder, ulong bits)
        {
            object count = dbManager.ExecuteScalar(builder.Select(
                new[] { builder.FuncCount(builder.ColumnName(COLUMN_CLIENT_ID)) },
                new IFromClause[] { builder.FromClause(TABLE) },
                PredicateUtils.CreateMaskPredicate(builder, COLUMN_FEATURES, bits)));
            return Convert.ToInt32(count);
        }
    }
}
