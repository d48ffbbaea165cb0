using System;
using System.Xml;
using System.Collections.Generic;
using System.Collections;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Collections;
using Caltavex.Utils.Exceptions;

namespace Caltavex.Common.Events
{
	/// <summary>
	/// Processes events
	/// </summary>
	public abstract class BaseEventProcessor
	{
		#region members

		/// <summary>
		/// tracer
		/// </summary>
		protected Tracer tracer_;

		/// <summary>
		/// event processors
		/// </summary>
		protected ListProcessor eventProcessors_;

		#endregion

		#region methods

		/// <summary>
		/// constructor
		/// </summary>
		public BaseEventProcessor(
			Tracer tracer)
		{
			if (tracer == null)
			{
				throw new ArgumentNullException("tracer");
			}
			this.tracer_ = tracer;
			// Every lookup and the error handler go through this list, so it exists from
			// construction on.
			this.eventProcessors_ = new ListProcessor(tracer);
		}

		/// <summary>
		/// loads config
		/// </summary>
		/// <param name="processorsConfig">processors config</param>
		/// <param name="config">general configuration</param>
		/// <param name="eventProcessorConfigKey">key in config for event processor
		/// </param>
		/// <returns>true if no errors</returns>
		public bool Load(
			XmlElement processorsConfig,
			IDictionary<string, object> config,
			string eventProcessorConfigKey)
		{
			if (processorsConfig == null)
			{
				throw new ArgumentNullException("processorsConfig");
			}
			if (eventProcessorConfigKey == null)
			{
				throw new ArgumentNullException("eventProcessorConfigKey");
			}

			// With no settings given, a fresh dictionary is used, so the registration is seen only
			// by the processors loaded here, not by the caller.
			if (config == null)
			{
				config = new Dictionary<string, object>();
			}

			// Registered before the processors load so each one can find this instance in the
			// settings under the key; an entry already under the key is overwritten.
			config[eventProcessorConfigKey] =
				this;
			
			// The result of the list load is passed on as is; false means errors during load.
			return this.eventProcessors_.Load(processorsConfig, config);
		}

		/// <summary>
		/// gets an event processor from name
		/// </summary>
		/// <param name="name">name</param>
		/// <returns>processor</returns>
		public IListProcessor GetProcessor(
			string name)
		{
			return this.eventProcessors_.GetProcessor(name);
		}

		/// <summary>
		/// returns processing error handler
		/// </summary>
		public ListProcessor.ProcessingErrorEventHandler ErrorEventHandler
		{
			get
			{
				return this.eventProcessors_.ErrorEventHandler;
			}
			set
			{
				// Stored on the list, so setting it before or after Load reaches the same list.
				this.eventProcessors_.ErrorEventHandler = value;
			}
		}

		#endregion
	}
}
