using System;
using System.Configuration;
using System.Collections.Generic;
using System.Runtime.Remoting;

using Caltavex.Utils;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Config;
using Caltavex.Utils.TextUtils;

namespace Caltavex {
	/// <summary>
	/// Utility methods for webservices code
	/// </summary>
	public class WebServiceUtils {
		/// <summary>
		/// Gets an instance of a regex name transformer for the input key
		/// </summary>
		/// <remarks>
		/// Does not fail on missing / empty key
		/// </remarks>
		/// <param name="itemName">the item to search for</param>
		/// <param name="config">the configuration whose "source" is a regex name transformer</param>
		/// <returns>A RegexNameTransformer instance, or an empty instance if missing</returns>
		public static RegexSearchReplace GetNameTransformerFromConfiguration(string itemName, IConfiguration config) {
			ArgumentGuard.NotNull(config, "config");
			ArgumentGuard.NotNullOrEmpty(itemName, "itemName");

			// A missing item yields a transformer with an empty rule list instead of an error.
			if (!config.HasItem(itemName)) {
				return new RegexSearchReplace(new List<RegexSearchReplace.RuleGroup>());
			}

			// The item must hold a string, otherwise the cast throws InvalidCastException.
			string script = (string) config[itemName];
			return new RegexSearchReplace(script);
		}

		/// <summary>
		/// Gets a configuration from an appSettings key that refers to a type name
		/// </summary>
		/// <param name="key">A key in the app.settings with value (fullassemblystring,typename)</param>
		/// <returns>An instantiated (and init'ed) configuration</returns>
		[Throws(typeof(TypeLoadException), "Failed to load the configuration class for the input webservice")]
		public static IConfiguration GetConfigurationFromAppSettings(string key) {
			string config = ConfigurationManager.AppSettings[key];
			if (config == null) {
				throw new TypeLoadException(string.Format("Configuration key {0} is undefined", key));
			} else {
				//the web service configuration value has the configuration class's full assembly is prefixed the classname 
				//   e.g. Filter.FilterConfig, FilterImpl == Filter.FilterConfig is the type in the Filter.FilterConfig assembly
				string[] typeLocation = config.Split(new char[] { ',' }, 2);

				// Activator.CreateInstance takes the assembly name first, so the text after the
				// comma is loaded as the assembly and the text before it as the type. For example,
				// "A.Config, AImpl" creates type A.Config from assembly AImpl.
				string assemblyName = typeLocation[0].Trim();
				string assemblyType = typeLocation[1].Trim();
				// Get the assembly and class.
				ObjectHandle handle = Activator.CreateInstance(assemblyType, assemblyName);
				//handle.Unwrap() returns the concrete type
				return (IConfiguration) handle.Unwrap();
			}
		}
	}
}
