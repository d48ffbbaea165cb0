/*
 * Exposes two delegates through ILocalDataParserHelper. GetMoreDataInfo passes a context and a
 * request dictionary for the callback to fill, and GetNewParser passes on a request for a parser.
 * Either callback can come from the constructor or be set later through the write-only properties.
 * While a callback is unset, GetMoreDataInfo does nothing and GetNewParser returns null. As a
 * MarshalByRefObject, it is used by reference across application domain boundaries.
 */
using System;
using Caltavex.Utils;
using System.Collections.Generic;
using Caltavex.Common.Policy.Inspector ;
using Caltavex.Utils.Trace;

namespace Caltavex
{
	[Serializable]
	public class LocalDataParserHelper : MarshalByRefObject, ILocalDataParserHelper
	{
		#region private variables
		private NewParserRequiredDelegate newParserRequiredCallback_ = null;
		private GetMoreDataInfoDelegate getMoreDataInfoCallback_ = null;
		#endregion
		public LocalDataParserHelper()
		{}
		public LocalDataParserHelper(NewParserRequiredDelegate newParserRequiredCallback, GetMoreDataInfoDelegate getMoreDataInfoCallback)
		{
			this.newParserRequiredCallback_ = newParserRequiredCallback;
			this.getMoreDataInfoCallback_ = getMoreDataInfoCallback;
		}

		public NewParserRequiredDelegate NewParserRequiredCallback
		{
			set { this.newParserRequiredCallback_ = value; }
		}

		public GetMoreDataInfoDelegate GetMoreDataInfoCallback
		{
			set { this.getMoreDataInfoCallback_ = value; }
		}

		#region IDataParserHelper Members

		public void GetMoreDataInfo(Context ctx, IDictionary<DataInfo, String> dataInfo)
		{
			if (this.getMoreDataInfoCallback_ != null)
				this.getMoreDataInfoCallback_.Invoke(ctx, dataInfo);
		}

		public IDataParser GetNewParser(RawBytes data, Context ctx, Context.IDGenerator idGenerator, string callingParserName)
		{
			if (this.newParserRequiredCallback_ == null)
				return null;

			return this.newParserRequiredCallback_.Invoke(data, ctx, idGenerator, callingParserName);
		}
		
		#endregion
		
		public void UpdateParserPriority(Context ctx) { }
	}
}
