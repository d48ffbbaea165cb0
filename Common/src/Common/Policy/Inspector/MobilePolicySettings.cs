/*
 * Presents a policy body's attributes as typed mobile-device settings. Each property reads its
 * string attribute through the base class's GetAttribute_ and converts it with Enum.Parse or
 * Convert. Each setter writes value.ToString() back through SetAttribute_. The parameterless
 * constructor seeds all five attributes with defaults. The XML-string constructor leaves
 * everything to the base class, so what a getter sees for an attribute missing from that XML
 * depends on what GetAttribute_ returns.
 */
using System;

namespace Caltavex.Common.Policy.Inspector
{
	[Serializable]
	public class MobilePolicySettings : BasePolicyBodySettings
	{
		#region MobileXmlAttributes

		/// <summary>
		/// These are the attribute names the settings are stored under. Renaming one changes which
		/// attribute is read, so documents already written under the old name would no longer
		/// supply that setting.
		/// </summary>
		private abstract class MobileXmlAttributes
		{
			public const string AUTHORIZATION_METHOD = "AuthorizationMethod";
			public const string MULTIPLE_DEVICE_MANUAL_OVERRIDE = "MultipleDeviceManualOverride";
			public const string MULTIPLE_DEVICE_LIMIT = "MultipleDeviceLimit";
			public const string AUTHENTICATION_METHOD = "AuthenticationMethod";
			public const string DISTRIBUTE_CERTIFICATES = "DistributeCertificates";
		}

		#endregion

		#region Ctor

		public MobilePolicySettings()
			: base()
		{
			// The defaults go through the setters, so a freshly built object has every attribute
			// present and each getter has text to parse.
			this.AuthorizationMethod = MobileAuthorizationMethod.Automatic;
			this.UseMultipleDeviceLimit = false;
			this.MultipleDeviceLimit = 2;
			this.AuthenticationMethod = HttpAuthenticationMethod.DomainCredentials;
			this.DistributeCertificatedToDevices = false;
		}

		public MobilePolicySettings(string xmlString)
			: base(xmlString)
		{
		}

		#endregion

		public MobileAuthorizationMethod AuthorizationMethod
		{
			get
			{
				// Enum.Parse is case-sensitive here, and it matches the member names the setter
				// writes with ToString.
				return (MobileAuthorizationMethod)Enum.Parse(typeof(MobileAuthorizationMethod),
					this.GetAttribute_(MobileXmlAttributes.AUTHORIZATION_METHOD));
			}
			set
			{
				this.SetAttribute_(MobileXmlAttributes.AUTHORIZATION_METHOD,  value.ToString());
			}
		}

		public bool UseMultipleDeviceLimit
		{
			get
			{
				// Convert.ToBoolean accepts the "True"/"False" text that the setter writes, in any
				// letter case.
				return Convert.ToBoolean(this.GetAttribute_(MobileXmlAttributes.MULTIPLE_DEVICE_MANUAL_OVERRIDE));
			}
			set
			{
				this.SetAttribute_(MobileXmlAttributes.MULTIPLE_DEVICE_MANUAL_OVERRIDE, value.ToString());
			}
		}

		public long MultipleDeviceLimit
		{
			get
			{
				// Convert.ToInt64 throws on text that is not a whole number in the long range.
				return Convert.ToInt64(this.GetAttribute_(MobileXmlAttributes.MULTIPLE_DEVICE_LIMIT));
			}
			set
			{
				this.SetAttribute_(MobileXmlAttributes.MULTIPLE_DEVICE_LIMIT, value.ToString());
			}
		}

		public HttpAuthenticationMethod AuthenticationMethod
		{
			get
			{
				return (HttpAuthenticationMethod)Enum.Parse(typeof(HttpAuthenticationMethod),
					this.GetAttribute_(MobileXmlAttributes.AUTHENTICATION_METHOD));
			}
			set
			{
				this.SetAttribute_(MobileXmlAttributes.AUTHENTICATION_METHOD, value.ToString());
			}
		}

		public bool DistributeCertificatedToDevices
		{
			get
			{
				return Convert.ToBoolean(this.GetAttribute_(MobileXmlAttributes.DISTRIBUTE_CERTIFICATES));
			}
			set
			{
				this.SetAttribute_(MobileXmlAttributes.DISTRIBUTE_CERTIFICATES, value.ToString());
			}
		}
	}
}
