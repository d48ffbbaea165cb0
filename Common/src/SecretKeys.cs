using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Xml;

using Caltavex.Utils.Xml;

namespace Caltavex
{
    namespace Common
    {
        namespace Secrets
        {
            /// <summary>
            /// A wrapper class for dealing with the various shared secrets. Encapsulates the
            /// server secrets info in an XML stream. May also be chunked per agent's needs.
            /// </summary>
            public class SecretKeys
            {
                public static readonly int Version = 1;

                private XmlDocument _secretsXml;

                // XML scema: <serverSecrets version="1"<secret name="$(type)">$(secret_data)</secret></serverSecrets>
                public abstract class Xml
                {
                    public const string TagServerSecrets = "serverSecrets";
                    public const string TagSecret = "secret";

                    public const string AtrVersion = "version";
                    public const string AtrName = "name";
                }

                public abstract class Secrets
                {
                    public const string EventsRsaKey = "eventsRsa";
                    public const string PolicyRsaKey = "policyRsa";
                    public const string PolicySymKey = "policySym";
                    public const string DBInfo = "dbInfo";

                    public const string StorageSymKey = "storageSymKey";
                    public const string StorageSym256Key = "storageSymKey256";
                    public const string StorageSymIV = "storageSymIV";

                    public const string AuthenticationMachineMasterKey = "AuthenticationMachineMasterKey";
                    public const string AuthenticationUserMasterKey = "AuthenticationUserMasterKey";
                    public const string AuthenticationSymKey = "AuthenticationSymKey";

                    public const string SecretsExchangeSymKey = "secretsExchangeSymKey";
                }


                /// <summary>
                /// Create a blank set.
                /// </summary>
                public SecretKeys()
                {
                    _secretsXml = new XmlDocument();
                    _secretsXml.AppendChild(_secretsXml.CreateElement(Xml.TagServerSecrets));
                    XmlUtils.SetAttributeValue(
                            _secretsXml.DocumentElement, 
                            Xml.AtrVersion, Version.ToString(), false);
                }

                /// <summary>
                /// Create instance with the XML doc
                /// </summary>
                /// <param name="secretsXml">The XML secrets fragment</param>
                [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int",
                    Justification = "Better define parameter type than generic method")]
                public SecretKeys(XmlDocument secretsXml)
                {
                    if (secretsXml == null)
                    {
                        throw new ArgumentNullException("secretsXml");
                    }

                    _secretsXml = (XmlDocument)secretsXml.Clone();
                    int docVersion = int.Parse(
                            XmlUtils.GetAttributeValue(_secretsXml.DocumentElement, Xml.AtrVersion,
                                                       true)); // throw if no version attr

                    // if versions don't match, refuse to load (increment this only if retrace is for some reason in any way blocked)
                    if (docVersion > SecretKeys.Version)
                    {
                        throw new ArgumentException(String.Format("Unsupported ServerSecrets version: {0}", docVersion));
                    }

                    if (_secretsXml.DocumentElement.Name != Xml.TagServerSecrets)
                    {
                        throw new ArgumentException("Invalid secret bytes");
                    }
                }

                /// <summary>
                /// Create instance with a byte array
                /// </summary>
                /// <param name="secrets">All the secrets to be used</param>
                public SecretKeys(byte[] secrets):
                    this(Encoding.Unicode.GetString(secrets))
                {
                }

                /// <summary>
                /// Create instance with the XML doc
                /// </summary>
                /// <param name="secretsFragment">The XML secrets fragment</param>
                public SecretKeys(string secretsFragment):
                    this(XmlUtils.LoadXml(secretsFragment, false))
                {
                }



                /// <summary>
                /// Secrets indexer.
                /// </summary>
                public string this[string secret]
                {
                    get
                    {
                        XmlElement elm = _GetSecretElement(secret);
                        if (elm == null) return null;

                        return elm.InnerXml;
                    }
                    set
                    {
                        if (value == null) throw new ArgumentNullException("value");

                        XmlElement elm = _GetSecretElement(secret);
                        if (elm == null)
                        {
                            elm = _secretsXml.CreateElement(Xml.TagSecret);
                            XmlUtils.SetAttributeValue(elm, Xml.AtrName, secret, false);
                            _secretsXml.DocumentElement.AppendChild(elm);
                        }

                        elm.InnerXml = value;
                    }
                }


                /// <summary>
                /// Get secrets as raw bytes
                /// </summary>
#if DEBUG
                [Obsolete("Debug Only. Get SecretKeys instance instead.")]
#endif
                public byte[] GetBytes()
                {
                    return (Encoding.Unicode.GetBytes(ToString()));
                }

                /// <summary>
                /// Get XML text.
                /// </summary>
                [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate",
                    Justification = "This method actually builds and returns the data, it is not a simple accessor")]
                public override string ToString()
                {
                    return XmlUtils.ToString(_secretsXml.DocumentElement, true);
                }


                private XmlElement _GetSecretElement(string secret)
                {
                    return
                        XmlUtils.GetFirstMatchingChildXmlElement(_secretsXml.DocumentElement, Xml.TagSecret, Xml.AtrName,
                                                                 secret, false);
                }
            }
        }
    }
}
