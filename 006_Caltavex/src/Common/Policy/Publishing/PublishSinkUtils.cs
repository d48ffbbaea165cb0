using ICSharpCode.SharpZipLib.Zip;
using Caltavex.Utils.Crypto;
using Caltavex.Utils.Xml;

using Caltavex.Common;
using Caltavex.Common.ApplicationShell;
using Caltavex.Common.Database;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common.Policy.OpenSSL;
using Caltavex.Common.Policy.Publishing;
using Caltavex.Common.Queries;
using Caltavex.Utils.Config;
using Caltavex.Utils.Exceptions;
using Caltavex.Framework.Libraries;
using PF = PolicyFormatter;
using Caltavex.Common.Policy.Memory;


namespace Caltavex.Common.Policy.Publishing
{
	public static class PublishSinkUtils
	{
		/// <summary>
		/// A Protector body takes precedence over an Encryptor body; returns null when neither is
		/// present.
		/// </summary>
		public static SecurityPolicyFormatter GetPolicyBody(DlpPolicy policy)
		{
			if (policy.HasBody(DlpPolicyBodyTypes.Protector))
			{
				return new SecurityPolicyFormatter(policy.GetBody(DlpPolicyBodyTypes.Protector).GetLegacyBody());
			}

			if (policy.HasBody(DlpPolicyBodyTypes.Encryptor))
			{
				return new SecurityPolicyFormatter(policy.GetBody(DlpPolicyBodyTypes.Encryptor).ToString());
			}

			return null;
		}

		/// <summary>
		/// True only when the publishPolicyRegFiles flag is set, the master has at least one of the
		/// four listed bodies and a shared folder setting exists.
		/// </summary>
		public static bool RegistryPublishingEnabled(DlpPolicy master, IConfiguration config)
		{
			// The flag value is cast to bool, so any other stored type throws.
			if (!config.HasItem("publishPolicyRegFiles") || !(bool)config["publishPolicyRegFiles"])
			{
				return false;
			}

			if (!master.HasBody(DlpPolicyBodyTypes.Protector) &&
				!master.HasBody(DlpPolicyBodyTypes.Settings) &&
				!master.HasBody(DlpPolicyBodyTypes.Encryptor) &&
				!master.HasBody(DlpPolicyBodyTypes.AgentProtector))
			{
				return false;
			}

			if (!config.HasItem("PublishingToSharedFolder"))
			{
				return false;
			}

			return true;
		}
	}
}
