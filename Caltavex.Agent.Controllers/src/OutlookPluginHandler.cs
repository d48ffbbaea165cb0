/*
 * Watches the add-in's installed state through OS monitors: per-user Addins keys for each user
 * hive present, the plugin DLL files, and the machine-wide COM class, type library and Addins
 * registration for the 32-bit and, in a 64-bit process, 64-bit plugin. CreateMonitors_ rebuilds
 * the whole set; SetCurrentUserProfile later adds monitors for a user not yet covered and starts
 * them if the handler is running. userMonitors_, keyed by SID, keeps any user from getting a
 * second set. Install and uninstall are handed to OutlookPluginInstaller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using Caltavex.Common.Agent.Plugins;
using Caltavex.Utils;
using Caltavex.Utils.OS.WinOS;
using Caltavex.Utils.Trace;
using Caltavex.Utils.Users;
using Caltavex.Utils.WinOS;

namespace Caltavex
{
	using BaseMonitors = List<BaseOSMonitor>;

	public class OutlookPluginHandler : BasePluginHandler
	{
		private const string DLL32_NAME = @"OutlookSDPPlugin.dll";
		private const string DLL64_NAME = @"OutlookSDPPlugin64.dll";

		private const string PLUGIN_CLSID = "{F7A9E3A1-9D13-4D56-933D-5E5D798CB042}";
		private const string PLUGIN_TYPELIB_ID = "{BE895505-BEB0-4CF5-AD15-5A5484ECD336}";

		/// <summary>
		/// SID to the monitors made for that user; the same monitors are also held in monitors_.
		/// </summary>
		private readonly Dictionary<string, BaseMonitors> userMonitors_;

		public OutlookPluginHandler(Tracer tracer, IApplicationResolver resolver,
			PluginInstallManager.CanInstallDelegate canInstallMethod)
			: base(tracer, resolver, canInstallMethod)
		{
			userMonitors_ = new Dictionary<string, BaseMonitors>();
		}

		public override string Application
		{
			get
			{
				return @"Outlook";
			}
		}

		public override void SetCurrentUserProfile(UserProfile userProfile)
		{
			try // to keep partially backwards-compatible
			{
				BaseMonitors monitors;
				// Only creation runs under lock_; the returned monitors are started after it is
				// released.
				lock (lock_)
				{
					monitors = CreateUserRegistryMonitors_(userProfile.SID, ProcessUtils.Is64BitProcess());
				}
				// Null means the user already had monitors, so nothing is started twice; when not
				// running, the new monitors are only added to monitors_.
				if (running_ && monitors != null)
					monitors.ForEach(StartMonitor_);
			}
			catch (Exception e)
			{
				tracer_.Error(e, "Error handling current user profile for {0}", userProfile.SID);
			}
		}

		protected override string[] ApplicationMsiName_
		{
			get { return new[] { @"Microsoft Office ", @"Office" }; }
		}

		protected override InstallResults Install_(out string config)
		{
			// there is no custom configuration for the outlook plugin
			config = "installed";

			return OutlookPluginInstaller.Install();
		}

		protected override void Uninstall_()
		{
			OutlookPluginInstaller.Uninstall();
		}

		protected override void UpdateApplicationProperties_(Product properties)
		{
			InitX86Location_(properties);
		}

		protected override void CreateMonitors_()
		{
			// Both collections are cleared so a rebuild never keeps or duplicates monitors from an
			// earlier one; users are then re-added from scratch.
			monitors_.Clear();
			userMonitors_.Clear();

			bool bits64 = ProcessUtils.Is64BitProcess();

			tracer_.Info("Recreating monitors for Outlook Plugin, 64bit={0}", bits64);

			foreach (var profile in UserUtils.GetUserProfiles())
			{
				using (var key = Registry.Users.OpenSubKey(profile.SID))
				{
					// Profiles with no key under HKU are skipped here; SetCurrentUserProfile can
					// add them later.
					if (key != null)
						CreateUserRegistryMonitors_(profile.SID, bits64);
				}
			}

			string installationFolder = AgentUtils.GetInstallationFolder();
			// In a 64-bit process the 32-bit DLL is expected in the 32-bit install folder,
			// otherwise in the main one.
			string dll32Path = Path.Combine(bits64 ? AgentUtils.GetInstallationFolder32Bit() : installationFolder,
				DLL32_NAME);
			monitors_.Add(new FileExistsMonitor(dll32Path));
			string regRoot32 = @"HKEY_LOCAL_MACHINE\SOFTWARE\";
			if (bits64)
			{
				string dll64Path = Path.Combine(installationFolder, DLL64_NAME);
				monitors_.Add(new FileExistsMonitor(dll64Path));
				CreateRegistryMonitors_(regRoot32, dll64Path, @"OutlookSDPPlugin64", @"win64");
				// After the 64-bit registration is checked under HKLM\SOFTWARE\, the prefix
				// becomes HKLM\SOFTWARE\Wow6432Node\ so the 32-bit one is checked in the
				// redirected view; a 32-bit process checks it under HKLM\SOFTWARE\ directly.
				regRoot32 += @"Wow6432Node\";
			}
			CreateRegistryMonitors_(regRoot32, dll32Path, @"OutlookSDPPlugin", @"win32");
		}

		private void CreateRegistryMonitors_(string keyPrefix, string dllPath, 
			string pluginName, string typeLibOS)
		{
			// A null value name targets the key's default value; the two DLL path checks compare
			// ignoring case.
			string regClasses = keyPrefix + @"Classes\";
			// HKLM\SOFTWARE\(Wow6432Node\)Classes\CLSID\{F7A9E3A1-9D13-4D56-933D-5E5D798CB042}
			monitors_.Add(new RegistryKeyValueExistsMonitor(string.Format(@"{0}CLSID\{1}", regClasses, PLUGIN_CLSID), null, @"Connect Class"));
			// HKLM\SOFTWARE\(Wow6432Node\)Classes\CLSID\{F7A9E3A1-9D13-4D56-933D-5E5D798CB042}\InprocServer32
			monitors_.Add(new RegistryKeyValueExistsMonitor(string.Format(@"{0}CLSID\{1}\InprocServer32", regClasses, PLUGIN_CLSID), null,
				dllPath, RegistryKeyValueMonitor.StringComparisonIgnoreCase));
			// HKLM\SOFTWARE\(Wow6432Node\)Classes\CLSID\{F7A9E3A1-9D13-4D56-933D-5E5D798CB042}\InprocServer32\ThreadingModel
			monitors_.Add(new RegistryKeyValueExistsMonitor(string.Format(@"{0}CLSID\{1}\InprocServer32", regClasses, PLUGIN_CLSID),
				@"ThreadingModel", @"Apartment"));
			// HKLM\SOFTWARE\(Wow6432Node\)Classes\CLSID\{F7A9E3A1-9D13-4D56-933D-5E5D798CB042}\ProgID
			monitors_.Add(new RegistryKeyValueExistsMonitor(string.Format(@"{0}CLSID\{1}\ProgID", regClasses, PLUGIN_CLSID), null,
				string.Format(@"{0}.Connect", pluginName))); 
			// HKLM\SOFTWARE\(Wow6432Node\)Classes\CLSID\{F7A9E3A1-9D13-4D56-933D-5E5D798CB042}\Programmable
			monitors_.Add(new RegistryKeyValueExistsMonitor(string.Format(@"{0}CLSID\{1}\Programmable", regClasses, PLUGIN_CLSID), null, null));
			// HKLM\SOFTWARE\(Wow6432Node\)Classes\CLSID\{F7A9E3A1-9D13-4D56-933D-5E5D798CB042}\TypeLib
			monitors_.Add(new RegistryKeyValueExistsMonitor(string.Format(@"{0}CLSID\{1}\TypeLib", regClasses, PLUGIN_CLSID), null,
				PLUGIN_TYPELIB_ID));
			// TypeLib\{BE895505-BEB0-4CF5-AD15-5A5484ECD336}\1.0
			string typeLibPath = string.Format(@"{0}TypeLib\{1}\1.0", regClasses, PLUGIN_TYPELIB_ID);
			monitors_.Add(new RegistryKeyValueExistsMonitor(typeLibPath, null, @"OutlookSDPPlugin 1.0 Type Library")); 
			// TypeLib\{BE895505-BEB0-4CF5-AD15-5A5484ECD336}\1.0\0\win32
			// TypeLib\{BE895505-BEB0-4CF5-AD15-5A5484ECD336}\1.0\0\win64
			monitors_.Add(new RegistryKeyValueExistsMonitor(string.Format(@"{0}\0\{1}", typeLibPath, typeLibOS), null,
				dllPath, RegistryKeyValueMonitor.StringComparisonIgnoreCase));
			// TypeLib\{BE895505-BEB0-4CF5-AD15-5A5484ECD336}\1.0\FLAGS
			monitors_.Add(new RegistryKeyValueExistsMonitor(typeLibPath + @"\FLAGS", null, @"0"));

			// HKLM\SOFTWARE\(Wow6432Node\)Microsoft\Office\Outlook\Addins\(OutlookSDPPlugin|OutlookSDPPlugin64).Connect
			string outlookAddinsPath = string.Format(@"{0}Microsoft\Office\Outlook\Addins\{1}.Connect",
				keyPrefix, pluginName);
			monitors_.Add(new RegistryKeyValueExistsMonitor(outlookAddinsPath, @"Description", pluginName));
			monitors_.Add(new RegistryKeyValueExistsMonitor(outlookAddinsPath, @"FriendlyName", pluginName)); 
			// LoadBehavior is expected as the integer 3, not as a string.
			monitors_.Add(new RegistryKeyValueExistsMonitor(outlookAddinsPath, @"LoadBehavior", 3)); 
			// HKLM\SOFTWARE\Classes\(OutlookSDPPlugin|OutlookSDPPlugin64).Connect

			keyPrefix = string.Format(@"HKEY_LOCAL_MACHINE\SOFTWARE\Classes\{0}.Connect", pluginName);
			// The parameter was reassigned to a fixed HKLM\SOFTWARE\Classes path, so both the
			// 32-bit and 64-bit passes check their ProgID keys there, without Wow6432Node.
			monitors_.Add(new RegistryKeyValueExistsMonitor(keyPrefix, null, @"Connect Class"));
			monitors_.Add(new RegistryKeyValueExistsMonitor(keyPrefix + @"\CLSID", null, PLUGIN_CLSID));
		}

		/// <summary>
		/// Creates appropriate monitors for the user.
		/// Validates that no other monitors are active for the user before creating.
		/// Returns null if monitors for the user exist
		/// </summary>
		private BaseMonitors CreateUserRegistryMonitors_(string sid, bool is64BitProcess)
		{
			// Returning null tells SetCurrentUserProfile there is nothing new to start;
			// CreateMonitors_ ignores the result.
			if (userMonitors_.ContainsKey(sid))
				return null;

			var monitors = new BaseMonitors();
			// A 64-bit process gets three monitors per user (64-bit name, 32-bit name under
			// Wow6432Node, 32-bit name in the native view); a 32-bit process gets only the last.
			if (is64BitProcess)
			{
				monitors.Add(CreateUserRegistryMonitor_(sid, @"SOFTWARE\Microsoft\Office\Outlook\Addins\{0}.Connect", "OutlookSDPPlugin64"));
				monitors.Add(CreateUserRegistryMonitor_(sid, @"SOFTWARE\Wow6432Node\Microsoft\Office\Outlook\Addins\{0}.Connect", "OutlookSDPPlugin"));
			}
			monitors.Add(CreateUserRegistryMonitor_(sid, @"SOFTWARE\Microsoft\Office\Outlook\Addins\{0}.Connect", "OutlookSDPPlugin"));
			userMonitors_.Add(sid, monitors);
			monitors_.AddRange(monitors);
			return monitors;
		}

		private static BaseOSMonitor CreateUserRegistryMonitor_(string sid, string regKey, string pluginName)
		{
			// For "OutlookSDPPlugin64" this yields
			// HKEY_USERS\<sid>\SOFTWARE\Microsoft\Office\Outlook\Addins\OutlookSDPPlugin64.Connect;
			// no value name is given to the monitor.
			regKey = string.Format(@"HKEY_USERS\{0}\{1}", sid, string.Format(regKey, pluginName));
			return new RegistryKeyValueDoesNotExistMonitor(regKey);
		}
	}
}
