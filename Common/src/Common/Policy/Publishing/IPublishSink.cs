/*
 * Declares a disposable publishing target with a name and a mandatory flag, which publishes or
 * unpublishes a master DLP policy and its per-type published policies.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Caltavex.Utils.Config;

namespace Caltavex.Common.Policy.Publishing
{
	public interface IPublishSink : IDisposable
	{
		string Name
		{
			get;
		}

		bool IsMandatory
		{
			get;
		}

		/// <summary>
		/// Publish alone takes a target culture.
		/// </summary>
		void Publish(IConfiguration config, DlpPolicy master, Dictionary<PolicyTypes, PublishedPolicy> policies, CultureInfo targetColture, IConfiguration persist);

		void Unpublish(IConfiguration config, DlpPolicy master, Dictionary<PolicyTypes, PublishedPolicy> policies, IConfiguration persist);
	}
}
