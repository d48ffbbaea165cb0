/*
 * Declares helper types nested inside the options form. ServiceTask wraps a parameterless delegate
 * behind the IServiceTask interface, so a piece of work can be held as a task object and run
 * whenever Run is called. Two delegate types, a table of resource key constants and an enum of
 * policy kinds sit alongside it. The task stores its delegate once, at construction, and keeps no
 * other state, so calling Run again repeats the same work. The constants are only lookup names and
 * carry no text themselves.
 */
using System;
using System.Windows.Forms;
using Caltavex.Common.InspectorEntities;

namespace Agent.UI
{	
  public partial class AgentOptionForm : Form
	{
		#region Nested Types

    /// <summary>
    /// Adapts a TaskDelegate to IServiceTask. Callers can then pass work around as an interface
    /// value instead of a raw delegate.
    /// </summary>
    private class ServiceTask : IServiceTask
    {
      /// <summary>
      /// Set only by the constructor and never replaced, so each ServiceTask runs exactly one piece
      /// of work for its whole lifetime.
      /// </summary>
      private TaskDelegate taskDelegate_ = null;
      /// <summary>
      /// The delegate must be non-null. Nothing checks it here, so a null argument is accepted and
      /// only fails later, when Run invokes it.
      /// </summary>
      public ServiceTask(TaskDelegate taskDelegate)
      {
        taskDelegate_ = taskDelegate;
      }

      #region IServiceTask Members

      /// <summary>
      /// Invokes the stored delegate synchronously on whatever thread calls Run. Any exception
      /// thrown by the work propagates straight to the caller, and nothing is caught or retried.
      /// </summary>
      public void Run()
      {
        taskDelegate_();
      }

      #endregion
    }

    /// <summary>
    /// The single contract a queued or deferred task exposes. Any private implementation with a Run
    /// method can stand in for ServiceTask.
    /// </summary>
    private interface IServiceTask
    {
      void Run();
    }

    /// <summary>
    /// Signature of the work a ServiceTask wraps: it takes no arguments and returns nothing, so any
    /// input must be captured by the delegate itself.
    /// </summary>
    private delegate void TaskDelegate();
   
    /// <summary>
    /// Delegate used to show a security agent error message box on the UI thread.
    /// </summary>
    private delegate void ShowSecurityAgentErrorMessageBoxDelegate(Caltavex.Common.InspectorEntities.SecurityAgentErrors error);	

    /// <summary>
    /// Holds the resource keys used by the form.
    /// </summary>
    private static class Strings
    {
      /// <summary>
      /// For each constant in this table down to the quarantine group, the value is the same text
      /// as the constant's name. The resource entry therefore has to be named exactly like the
      /// constant.
      /// </summary>
      public const string AgentOptionForm_generalTab_name  = "AgentOptionForm_generalTab_name";
      public const string AgentOptionForm_toolTab_name = "AgentOptionForm_toolTab_name";
      public const string AgentOptionForm_aboutTab_name = "AgentOptionForm_aboutTab_name";
      public const string AgentOptionForm_closeBtn_text = "AgentOptionForm_closeBtn_text";
      public const string AgentOptionForm_agentStatusTaskBox_text = "AgentOptionForm_agentStatusTaskBox_text";
      public const string AgentOptionForm_effectivePoliciesTaskBarBox_text = "AgentOptionForm_effectivePoliciesTaskBarBox_text";
      public const string AgentOptionForm_encryptionTaskBarBox_text = "AgentOptionForm_encryptionTaskBarBox_text";
      public const string AgentOptionForm_protectionStatusLbl_text = "AgentOptionForm_protectionStatusLbl_text";
      public const string AgentOptionForm_serverNameLbl_text = "AgentOptionForm_serverNameLbl_text";
      public const string AgentOptionForm_machineNameLbl_text = "AgentOptionForm_machineNameLbl_text";
      public const string AgentOptionForm_lastHandshakeLbl_text = "AgentOptionForm_lastHandshakeLbl_text";
      public const string AgentOptionForm_policyMethodLbl_text = "AgentOptionForm_policyMethodLbl_text";
      public const string AgentOptionForm_policyUpdateLbl_text = "AgentOptionForm_policyUpdateLbl_text";
      public const string AgentOptionForm_serverNameLinkLbl_text = "AgentOptionForm_serverNameLinkLbl_text";
      public const string AgentOptionForm_suspendBtn_text = "AgentOptionForm_suspendBtn_text";
      public const string AgentOptionForm_resumeBtn_text = "AgentOptionForm_resumeBtn_text";
      public const string AgentOptionForm_sendLogsBtn_text = "AgentOptionForm_sendLogsBtn_text";
      public const string AgentOptionForm_updatePolicyBtn_text = "AgentOptionForm_updatePolicyBtn_text";
      public const string AgentOptionForm_removableMediaTaskBox_text = "AgentOptionForm_removableMediaTaskBox_text";
      public const string AgentOptionForm_removableMedialbl_text = "AgentOptionForm_removableMedialbl_text";
      public const string AgentOptionForm_myComputerLinkedLbl_text = "AgentOptionForm_myComputerLinkedLbl_text";
      public const string AgentOptionForm_languageTaskBox_text = "AgentOptionForm_languageTaskBox_text";
      public const string AgentOptionForm_languagelbl_text = "AgentOptionForm_languagelbl_text";
      public const string AgentOptionForm_aboutTopLbl_text = "AgentOptionForm_aboutTopLbl_text";
      public const string AgentOptionForm_aboutMainLbl_text = "AgentOptionForm_aboutMainLbl_text";
      public const string AgentOptionForm_aboutPhoneLbl_text = "AgentOptionForm_aboutPhoneLbl_text";
      public const string AgentOptionForm_aboutWebSiteLbl_text = "AgentOptionForm_aboutWebSiteLbl_text";
      public const string AgentOptionForm_aboutEmailLbl_text = "AgentOptionForm_aboutEmailLbl_text";

      /// <summary>
      /// Keys for the administration tab: the tab title, its three task boxes, and the labels,
      /// buttons and warning shown inside them.
      /// </summary>
      public const string AgentOptionForm_administrationTab_text = "AgentOptionForm_administrationTab_text";
      public const string AgentOptionForm_adminModeTaskBox_text = "AgentOptionForm_adminModeTaskBox_text";
      public const string AgentOptionForm_adminStatusTaskBox_text = "AgentOptionForm_adminStatusTaskBox_text";
      public const string AgentOptionForm_ahklTaskBox_text = "AgentOptionForm_ahklTaskBox_text";
      public const string AgentOptionForm_adminModeTopLbl_text = "AgentOptionForm_adminModeTopLbl_text";
      public const string AgentOptionForm_adminPwdLbl_text = "AgentOptionForm_adminPwdLbl_text";
      public const string AgentOptionForm_adminBtn_text = "AgentOptionForm_adminBtn_text";
      public const string AgentOptionForm_adminWarningText = "AgentOptionForm_adminWarningText";
      public const string AgentOptionForm_adminProtectionStatusLbl_text = "AgentOptionForm_adminProtectionStatusLbl_text";
      public const string AgentOptionForm_adminSuspendBtn_text = "AgentOptionForm_adminSuspendBtn_text";
      public const string AgentOptionForm_ahklLbl_text = "AgentOptionForm_ahklLbl_text";
      public const string AgentOptionForm_resetKeyLoggerBtn_text = "AgentOptionForm_resetKeyLoggerBtn_text";
      /// <summary>
      /// There is one key here for each PolicyTypes member, with the same suffix. A new enum member
      /// needs a matching key added to this group.
      /// </summary>
      public const string AgentOptionForm_PolicyType_Inspector = "AgentOptionForm_PolicyType_Inspector";
      public const string AgentOptionForm_PolicyType_Protector = "AgentOptionForm_PolicyType_Protector";
      public const string AgentOptionForm_PolicyType_Encryptor = "AgentOptionForm_PolicyType_Encryptor";
      public const string AgentOptionForm_PolicyType_Discovery = "AgentOptionForm_PolicyType_Discovery";
      public const string AgentOptionForm_PolicyType_Settings = "AgentOptionForm_PolicyType_Settings";
      public const string AgentOptionForm_PolicyType_Mobile = "AgentOptionForm_PolicyType_Mobile";

      /// <summary>
      /// Three keys for the protection status text: protected, suspended and error.
      /// </summary>
      public const string AgentOptionForm_protectionStatusProtected = "AgentOptionForm_protectionStatusProtected";
      public const string AgentOptionForm_protectionStatusSuspended = "AgentOptionForm_protectionStatusSuspended";
      public const string AgentOptionForm_protectionStatusError = "AgentOptionForm_protectionStatusError";

      public const string AgentOptionForm_ServersForm_Close = "AgentOptionForm_ServersForm_Close";
      public const string AgentOptionForm_ServersForm_Copy = "AgentOptionForm_ServersForm_Copy";
      public const string AgentOptionForm_lastPolicyUpdateDefaultValue = "AgentOptionForm_lastPolicyUpdateDefaultValue";
      public const string AgentOptionForm_lastHandshakeDefaultValue = "AgentOptionForm_lastHandshakeDefaultValue";

      public const string AgentOptionForm_aboutTab_phone = "AgentOptionForm_aboutTab_phone";
      public const string AgentOptionForm_aboutTab_email = "AgentOptionForm_aboutTab_email";
      public const string AgentOptionForm_aboutTab_website = "AgentOptionForm_aboutTab_website";

      /// <summary>
      /// Keys for the message text whose names follow the security agent error pattern, one for
      /// each named error condition plus a generic error key.
      /// </summary>
      public const string AgentOptionForm_securityAgentError_error = "AgentOptionForm_securityAgentError_error";
      public const string AgentOptionForm_securityAgentError_notSupported = "AgentOptionForm_securityAgentError_notSupported";
      public const string AgentOptionForm_securityAgentError_invalidParameter = "AgentOptionForm_securityAgentError_invalidParameter";
      public const string AgentOptionForm_securityAgentError_wrongPassword = "AgentOptionForm_securityAgentError_wrongPassword";
      public const string AgentOptionForm_securityAgentError_suspendNoPassword = "AgentOptionForm_securityAgentError_suspendNoPassword";
      public const string AgentOptionForm_securityAgentError_passwordExpired = "AgentOptionForm_securityAgentError_passwordExpired";
      public const string AgentOptionForm_securityAgentError_licenseExpired = "AgentOptionForm_securityAgentError_licenseExpired";
      public const string AgentOptionForm_securityAgentError_maxPasswordAttempts = "AgentOptionForm_securityAgentError_maxPasswordAttempts";
      public const string AgentOptionForm_SuspensionTimeLeft = "AgentOptionForm_SuspensionTimeLeft";
      /// <summary>
      /// One key for the encryption status label followed by six description keys, covering
      /// encrypted, not encrypted, encrypting, decrypting, and the two restart-required variants.
      /// </summary>
      public const string AgentOptionForm_lblEncryptionStatusLabelText = "AgentOptionForm_lblEncryptionStatusLabelText";
      public const string AgentOptionForm_lblEncryptionStatusDescEncrypted = "AgentOptionForm_lblEncryptionStatusDescEncrypted";
      public const string AgentOptionForm_lblEncryptionStatusDescNotEncrypted = "AgentOptionForm_lblEncryptionStatusDescNotEncrypted";
      public const string AgentOptionForm_lblEncryptionStatusDescEncrypting = "AgentOptionForm_lblEncryptionStatusDescEncrypting";
      public const string AgentOptionForm_lblEncryptionStatusDescEncryptingRestartRequired = "AgentOptionForm_lblEncryptionStatusDescEncryptingRestartRequired";
      public const string AgentOptionForm_lblEncryptionStatusDescDecryptingRestartRequired = "AgentOptionForm_lblEncryptionStatusDescDecryptingRestartRequired";
      public const string AgentOptionForm_lblEncryptionStatusDescDecrypting = "AgentOptionForm_lblEncryptionStatusDescDecrypting";

      /// <summary>
      /// One key for the authentication status label followed by five description keys:
      /// authenticated, not applicable, not authenticated, technician user and blocked.
      /// </summary>
      public const string AgentOptionForm_lblAuthenticationStatusLabelText = "AgentOptionForm_lblAuthenticationStatusLabelText";
      public const string AgentOptionForm_lblAuthenticationStatusDescAuthenticated = "AgentOptionForm_lblAuthenticationStatusDescAuthenticated";
      public const string AgentOptionForm_lblAuthenticationStatusDescNotApplicable = "AgentOptionForm_lblAuthenticationStatusDescNotApplicable";
      public const string AgentOptionForm_lblAuthenticationStatusDescNotAuthenticated = "AgentOptionForm_lblAuthenticationStatusDescNotAuthenticated";
      public const string AgentOptionForm_lblAuthenticationStatusDescTechnicianUser = "AgentOptionForm_lblAuthenticationStatusDescTechnicianUser";
      public const string AgentOptionForm_lblAuthenticationStatusDescBlocked = "AgentOptionForm_lblAuthenticationStatusDescBlocked";

      public const string AgentOptionForm_btnCheckInNowText = "AgentOptionForm_btnCheckInNowText";

      public const string AgentOptionForm_LanguageChangeNotification = "AgentOptionForm_LanguageChangeNotification";

      public const string AgentOptionForm_FormWidth = "AgentOptionForm_FormWidth";
      public const string AgentOptionForm_FormHeight = "AgentOptionForm_FormHeight";
      public const string AgentOptionForm_NoDistributionMethod = "AgentOptionForm_NoDistributionMethod";

      public const string AgentOptionForm_PolicyType = "AgentOptionForm_PolicyType";
      public const string AgentOptionForm_PolicyRevisionFormat = "AgentOptionForm_PolicyRevisionFormat";

      /// <summary>
      /// Unlike the keys above, these three values differ from their constant names: each value
      /// carries an uppercase AGENT_OPTION_FORM_ prefix. Resource entries must use the prefixed
      /// value, not the constant name.
      /// </summary>
      public const string QUARANTINE_BOX_TITLE_KEY = "AGENT_OPTION_FORM_QUARANTINE_BOX_TITLE_KEY";
      public const string QUARANTINE_BOX_DESCRIPTION_KEY = "AGENT_OPTION_FORM_QUARANTINE_BOX_DESCRIPTION_KEY";
      public const string QUARANTINE_BOX_LINK_KEY = "AGENT_OPTION_FORM_QUARANTINE_BOX_LINK_KEY";
    }

    /// <summary>
    /// The members take the default values 0 through 5 in the order declared, with Discovery
    /// numbered before Encryptor. This order differs from the order of the matching keys in
    /// Strings, so reordering the members changes their numeric values.
    /// </summary>
    private enum PolicyTypes
    {
      Inspector,
      Protector,
      Discovery,
      Encryptor,
      Settings,
      Mobile
    }

		#endregion
  }
}
