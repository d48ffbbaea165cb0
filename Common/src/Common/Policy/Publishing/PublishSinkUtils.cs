/*
 * Picks which body of a policy gets formatted and decides whether registry files are published for
 * a policy.
 */
using ICSharpCode.SharpZipLib.Zip;
using Caltavex.Utils.Crypto;
using Caltavex.Utils.Xml;

using Caltavex.Common;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common.Policy.Publishing;
using Caltavex.Common.Queries;
using Caltavex.Utils.Config;
using Caltavex.Utils.Exceptions;


namespace Caltavex.Common.Policy.Publishing
{
	public static class PublishSinkUtils
	{
		public static SecurityPolicyFormatter GetPolicyBody(DlpPolicy policy)
		{
			// A protector body wins and is formatted from its legacy form; an encryptor body is
			// used only when there is no protector body, and null means neither exists.
			if (policy.HasBody(SecurityFeatures.PROTECTOR))
			{
				return new SecurityPolicyFormatter(policy.GetBody(SecurityFeatures.PROTECTOR).GetLegacyBody());
			}

			if (policy.HasBody(SecurityFeatures.ENCRYPTOR))
			{
				return new SecurityPolicyFormatter(policy.GetBody(SecurityFeatures.ENCRYPTOR).ToString());
			}

			return null;
		}

		public static bool RegistryPublishingEnabled(DlpPolicy master, IConfiguration config)
		{
			// The flag is read only after HasItem confirms it exists, and its value must be a bool
			// for the cast to work. PublishingToSharedFolder below only has to exist; its value is
			// not read.
			if (!config.HasItem("publishPolicyRegFiles") || !(bool)config["publishPolicyRegFiles"])
			{
				return false;
			}

			if (!master.HasBody(SecurityFeatures.PROTECTOR) &&
				!master.HasBody(SecurityFeatures.SETTINGS) &&
				!master.HasBody(SecurityFeatures.ENCRYPTOR) &&
				!master.HasBody(SecurityFeatures.PROTECTOR_AGENT))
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
