/*
 * Turns log and event-query actions into named feature calls. Each method passes its constant from
 * Features to the inherited ExecuteFeature with the "logs" area and the Read right, followed by
 * any extra arguments the feature needs. The methods differ only in feature name and extra
 * arguments. GetRecentlyViewedQueries is the only one that uses ExecuteFeature's return value.
 */
using System.Collections;
using Caltavex.Common.Events;
using Caltavex.Common.Login;

namespace Caltavex.UI.Common.Features
{
	public class EventWorldFeaturesInvoker : BaseFeaturesInvoker
	{
		/// <summary>
		/// The string values, not the constant names, are what ExecuteFeature receives, so a
		/// changed value changes which feature is requested.
		/// </summary>
		public class Features
		{
			public const string ActivateLogsWorld = "ActivateLogsWorld";
			public const string NewAllClientEventsQuery = "NewAllClientEventsQuery";
			public const string NewDataEventsQuery = "NewDataEventsQuery";
			public const string NewDeviceEventsQuery = "NewDeviceEventsQuery";
			public const string NewHdeEventsQuery = "NewHdeEventsQuery";
			public const string NewMediaEncriptionQuery = "NewMediaEncriptionQuery";
			public const string NewAdminEventsQuery = "NewAdminEventsQuery";
			public const string NewServerEventsQuery = "NewServerEventsQuery";
			public const string OpenEventQuery = "OpenEventQuery";
			public const string OpenEventQueryWithTree = "OpenEventQueryWithTree";
			public const string GetRecentlyViewedQueries = "GetRecentlyViewedQueries";
            public const string OpenEventQueryWithQueryData = "OpenEventQueryWithQueryData";
        }

		public void ActivateLogsWorld(  )
		{
			// Every log feature here is gated on the "logs" area with the Read right. The check
			// and the dispatch both happen inside ExecuteFeature.
			ExecuteFeature( Features.ActivateLogsWorld, "logs", AccessRights.Rights.Read );
		}

		public void NewAllClientEventsQuery(  )
		{
			ExecuteFeature( Features.NewAllClientEventsQuery, "logs", AccessRights.Rights.Read );
		}

		public void NewDataEventsQuery(  )
		{
			ExecuteFeature( Features.NewDataEventsQuery, "logs", AccessRights.Rights.Read );
		}

		public void NewDeviceEventsQuery(  )
		{
			ExecuteFeature( Features.NewDeviceEventsQuery, "logs", AccessRights.Rights.Read );
		}
		
		public void NewHdeEventsQuery()
		{
			ExecuteFeature(Features.NewHdeEventsQuery, "logs", AccessRights.Rights.Read);
		}

        public void NewMediaEncriptionQuery()
        {
            ExecuteFeature(Features.NewMediaEncriptionQuery, "logs", AccessRights.Rights.Read);
        }
        
        public void NewAdminEventsQuery(  )
		{
			ExecuteFeature(Features.NewAdminEventsQuery, "logs", AccessRights.Rights.Read );
		}

		public void NewServerEventsQuery(  )
		{
			ExecuteFeature(Features.NewServerEventsQuery, "logs", AccessRights.Rights.Read );
		}

		public void OpenEventQuery( Caltavex.Common.Queries.DataSource.Types type, Caltavex.Common.Queries.Query query )
		{
			// The query type and query are passed as extra arguments after the right, in that
			// order, so the receiving feature gets them by position.
			ExecuteFeature(Features.OpenEventQuery, "logs", AccessRights.Rights.Read, 
				type, 
				query );
		}
	
		public void OpenEventQueryWithTree( Caltavex.Common.Queries.DataSource.Types type, Caltavex.Common.Queries.Query query,
            object exTreeState)
        {
			// exTreeState is typed as object and is passed on as the third extra argument, after
			// type and query.
			ExecuteFeature(Features.OpenEventQueryWithTree, "logs", AccessRights.Rights.Read, 
				type, 
				query , 
				exTreeState );
		}

		public SortedList GetRecentlyViewedQueries(  )
		{
			// The cast throws InvalidCastException if the result is a non-null object of another
			// type; a null result is returned as null.
			return (SortedList)ExecuteFeature( Features.GetRecentlyViewedQueries, "logs", AccessRights.Rights.Read );
		}

        public void OpenEventQueryWithQueryData(QueryData queryData)
        {
            // The whole QueryData object is the single extra argument, in place of the separate
            // type and query used by OpenEventQuery.
            ExecuteFeature(Features.OpenEventQueryWithQueryData, "logs", AccessRights.Rights.Read, queryData);
        }
    }
}
