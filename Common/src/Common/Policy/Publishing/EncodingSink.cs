/*
 * Publish sink that turns each policy's plain text into bytes and stores them on its
 * PublishedPolicy, deflating them first if the sink was built with zip set. It encodes the
 * definitions text too, but only when registry publishing is enabled for the master policy and the
 * configuration. Unpublish does nothing, and the sink reports itself as mandatory.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using Caltavex.Utils.Config;
using Caltavex.Utils.Exceptions;

namespace Caltavex.Common.Policy.Publishing
{
  /// <summary>
  /// Encodes policies text.
  /// </summary>
  public class EncodingSink : IPublishSink
  {
    private bool shouldZip_;

    public EncodingSink(bool zip)
    {
      shouldZip_ = zip;
    }

    public EncodingSink()
    : this(false)
    {
    }

    public void Dispose()
    {
    }

    #region IPublishSink Members

    public string Name
    {
      // Returns the runtime type's name, so a derived sink reports its own name.
      get { return this.GetType().Name; }
    }

    public void Publish(IConfiguration config, DlpPolicy master, Dictionary<PolicyTypes, PublishedPolicy> policies, CultureInfo targetCulture, IConfiguration persist)
    {
      bool registryPublishingEnabled = PublishSinkUtils.RegistryPublishingEnabled(master, config);

      foreach (KeyValuePair<PolicyTypes, PublishedPolicy> policy in policies)
      {
        // A failure on one policy stops the loop. Policies encoded before it keep their new bytes.
        try
        {
          policy.Value.Encoding = this.EncodeString(policy.Value.PlainText);

          if (registryPublishingEnabled)
          {
            policy.Value.DefinitionsEncoding = this.EncodeString(policy.Value.DefinitionsPlainText);
          }
        }
        catch (Exception e)
        {
          throw SOperationAbortedException.WithFormat(e, Errors.POLICY_COMPLIANCE_ERROR, "Failed to encode {0}", policy.Key);
        }
      }
    }

    public void Unpublish(IConfiguration config, DlpPolicy master, Dictionary<PolicyTypes, PublishedPolicy> policies, IConfiguration persist)
    {
      // Do not assign an encoding to the policy.
    }

    public bool IsMandatory
    {
      get
      {
        return true;
      }
    }

    #endregion

    #region private methods

    private byte[] EncodeString(string plainText)
    {
      if (string.IsNullOrEmpty(plainText))
      {
        // Empty text is rejected as well as null. Publish wraps this exception with the key of the
        // failing policy.
        throw new ArgumentNullException("plainText", "Missing string to encode");
      }

      // UTF-16 little-endian with no byte-order mark, two bytes per character: "abc" becomes 6
      // bytes before any deflation.
      byte[] encoding = Encoding.Unicode.GetBytes(plainText);

      if (shouldZip_)
      {
        encoding = PolicyUtils.DeflatePolicy(encoding);
      }

      return encoding;
    }
    #endregion private methods
  }
}
