using System;
using System.IO;
using Microsoft.Win32;

namespace Caltavex.Common.Agent {
	/// <summary>
	/// A class with static functions to access the agent's environment constants.
	/// </summary>
	public static class AgentEnvironmentUtils {
		private const string DEV_MODE_ENABLED_REG_KEY = @"SOFTWARE\Caltavex\Data Protection Agent";
		private const string DEV_MODE_ENABLED_REG_NAME = "DevModeEnabled";

		private static readonly bool devMode_;

		static AgentEnvironmentUtils() {
			// devMode_ is only ever set to false here, so DevMode is false and AdaptPath returns
			// its input.
			devMode_ = false;
		}

		/// <summary>
		/// Gets whether DevMode is enabled
		/// </summary>
		public static bool DevMode {
			get {
				return devMode_;
			}
		}

		/// <summary>
		/// Path to DEV folder within agent installation path 
		/// </summary>
		private static readonly string DevFolder = "DEV";
		
		/// <summary>
		/// Reads the input path and modifies it if the DevMode flag is enabled
		/// </summary>
		/// <param name="path">The file/folder to adapt</param>
		/// <returns>The modified path if needed</returns>
		public static string AdaptPath(string path) {
			if (!DevMode) {
				return path;
			}
			
			// With dev mode on, DEV is appended as a subfolder, e.g. "C:\Agent" becomes
			// "C:\Agent\DEV".
			return Path.Combine(path, DevFolder);
		}

		private static bool IsDevModeEnabled_() {
			using (RegistryKey devRegKey = Registry.LocalMachine.OpenSubKey(DEV_MODE_ENABLED_REG_KEY)) {
				// A missing value converts to 0, not 1. A value that cannot be converted to an
				// integer throws.
				return (devRegKey != null && Convert.ToInt32(devRegKey.GetValue(DEV_MODE_ENABLED_REG_NAME)) == 1);
			}
		}
	}
}
