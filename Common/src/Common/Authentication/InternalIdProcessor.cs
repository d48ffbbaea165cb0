using System;
using System.IO;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

using Caltavex.Utils.Collections;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Xml;

namespace Caltavex.Common.Authentication {

	/// <summary>
	/// class to manage a list of UPN cracker processor instances
	/// 
	///	loads IListProcessors from xml (no need for the * prefix)
	///	&lt;plugInProcessorsConfig&gt;
	///		&lt;plugInProcessors&gt;
	///			&lt;plugInProcessor name="UPN.idProcessor.TimeFilter" type="TimeFilter" assembly="UPN.dll"&gt;
	///				&lt;param name="FromTime" type="Int32" value="-1"/&gt; == no filter
	///				&lt;param name="ToTime" type="Int32" value="-1"/&gt; ==no filter
	///				&lt;!-- when "-1" is set for both from and to (or they don't exist) there is no filter applied. no filtering means all times pass! --&gt;
	///  
	///			&lt;/plugInProcessor&gt;
	///		&lt;/plugInProcessors&gt;
	///	&lt;/plugInProcessorsConfig&gt;
	/// </summary>
	public class InternalIdProcessor {
		#region Members
		/// <summary>
		/// lists processors consumers
		/// </summary>
		protected ListProcessor internalIdProcessors_;
		/// <summary>
		/// tracer instance
		/// </summary>
		protected Tracer tracer_;
		#endregion

		#region Construction

		/// <summary>
		/// Constructs a new InternalIdProcessor
		/// </summary>
		/// <param name="tracer">Tracer instance</param>
		public InternalIdProcessor(Tracer tracer) {
			if (tracer == null) {
				throw new ArgumentNullException("tracer");
			}
			tracer_ = tracer;

			// The list exists from construction, so GetProcessor and ErrorEventHandler can be used
			// before Load.
			internalIdProcessors_ = new ListProcessor(tracer);
		}
		#endregion

		#region Methods
		/// <summary>
		/// Loads the list of processors
		/// </summary>
		/// <param name="processorsConfig">The xml to load the plug-ins from</param>
		/// <param name="config">The processor's context</param>
		/// <param name="internalIdProcessorConfigKey">The key to access the instance in the configuration with</param>
		/// <returns>Whether loading was successful</returns>
		public bool Load(XmlElement processorsConfig, System.Collections.Generic.IDictionary<string, object> config, string internalIdProcessorConfigKey) {
			if (processorsConfig == null) {
				throw new ArgumentNullException("processorsConfig");
			}
			
			if (internalIdProcessorConfigKey == null) {
				throw new ArgumentNullException("internalIdProcessorConfigKey");
			}
			
			if (config == null) {
				config = new Dictionary<string, object>();
			}
			// This instance is stored under the given key so loaded processors can reach it
			// through the configuration. An existing entry is overwritten. When config was null,
			// the new dictionary is seen only by the processors, not the caller.
			config[internalIdProcessorConfigKey] = this;
			
			// The result of loading is returned as is, without further checking.
			return internalIdProcessors_.Load(processorsConfig, config);
		}

		/// <summary>
		/// Returns the processor whose name is the input
		/// </summary>
		/// <param name="name">The name of the processor</param>
		/// <returns>A processor or null if not found</returns>
		public IListProcessor GetProcessor(string name) {
			return internalIdProcessors_.GetProcessor(name);
		}
		#endregion

		#region Properties

		/// <summary>
		/// An event handler to notify parent component of errors in the processing of internal ids
		/// </summary>
		public ListProcessor.ProcessingErrorEventHandler ErrorEventHandler {
			// ErrorEventHandler passes straight through to the underlying list processor.
			get { return internalIdProcessors_.ErrorEventHandler; }
			set { internalIdProcessors_.ErrorEventHandler = value; }
		}
		#endregion

		#region Internal Processing
		/// <summary>
		/// This method process internal id update, 
		/// for each processor update itself acording to input context
		/// </summary>
		/// <param name="context">internal id  to process</param>
		public void ProcessUpdateInternalId(UpdateInternalIdContext context) {
			if(context == null) {
				throw new ArgumentNullException("context");
			}
			// The returned list is discarded. Processors are run only for their effect on the
			// context and their own state.
			IList returnList = new ArrayList();
			
			internalIdProcessors_.Process(returnList,context);
		}
		#endregion
	}
}
