/*
 * Collects the registry value names and key paths used when policies are published and read back.
 * Every path is a static field computed once, when its class is first used, from BrandingUtils
 * text plus fixed segments. DPSRegistryKeys joins segments with Path.Combine, which inserts the
 * platform separator (a backslash on Windows, matching registry syntax). RegistryKeys concatenates
 * strings with explicit backslashes and relies on trailing separators. Paths that start with
 * Registry.LocalMachine.Name or Registry.CurrentUser.Name include the hive name; the others are
 * relative subkey paths meant to be opened under a hive.
 */
using System.IO;

using Caltavex.Utils.Resources;
using Microsoft.Win32;

namespace Caltavex.Common.Policy
{
  /// <summary>
  /// Serves as the choose our policy publishers.
  /// </summary>
  public abstract class PublishConstants
  {
    public const string NoPolicyMergerSubKey = "__NOMERGE__";

    public const string PolicySizeValueName = "PolicySize";
    public const string PolicyValueName = "Policy";
    public const string SignatureValueName = "Signature";
    public const string PolicyDistanceValueName = "Distance";

    public const string DefinitionsSizeValueName = "DefinitionsSize";
    public const string DefinitionsValueName = "Definitions";
    public const string DefinitionsSignatureValueName = "DefinitionsSignature";

    /// <summary>
    /// Copied once from ClientConstants when the type is initialized.
    /// </summary>
    public static readonly int MaxPolicyChunkLengthInBytes = ClientConstants.POLICY_CHUNK_SIZE;

    public const string PoliciesHash = "PoliciesHash";

    /// <summary>
    /// int.MaxValue, so any distance actually stored compares as less than or equal to this
    /// default.
    /// </summary>
    public const int DefaultPolicyDistance = int.MaxValue;

    public const string NotApplicable = "Not_Applicable";
    public const string NotApplicableURL = "https://127.0.0.1/not_applicable";

    #region DPSRegistryKeys
    public static class DPSRegistryKeys
    {
      /// <summary>
      /// Static initializers run in textual order. The fields below read these four and
      /// PoliciesSubKeyName, so moving a field above one it depends on would pass null to
      /// Path.Combine, which throws ArgumentNullException.
      /// </summary>
      private static readonly string ProtectorVer3_4_4 = BrandingUtils.GetText("ProtectorRegKeyVer3_4_4");
      private static readonly string EncryptorVer3_4_4 = BrandingUtils.GetText("EncryptorRegKeyVer3_4_4");
      private static readonly string SettingsVer3_4_4 = BrandingUtils.GetText("SettingsRegKeyVer3_4_4");
      private static readonly string ProtectorAgentVer3_4_4 = BrandingUtils.GetText("ProtectorAgentRegKeyVer3_4_4");

      /// <summary>
      /// Joins SOFTWARE, the branded company name, ClientConstants.DataProtectionAgentKey and
      /// Policies with the separator. No hive is included, so the plain keys built from this path
      /// are relative.
      /// </summary>
      private static readonly string PoliciesSubKeyName = Path.Combine(
        "SOFTWARE",
        Path.Combine(BrandingUtils.GetText("REGISTRY_COMPANY_NAME"),
        Path.Combine(ClientConstants.DataProtectionAgentKey, "Policies")));

      /// <summary>
      /// Registry.LocalMachine.Name and Registry.CurrentUser.Name are the full hive names
      /// HKEY_LOCAL_MACHINE and HKEY_CURRENT_USER, so these two paths are absolute.
      /// </summary>
      private static readonly string MachineKeyName = Path.Combine(Registry.LocalMachine.Name, PoliciesSubKeyName);
      private static readonly string UserKeyName = Path.Combine(Registry.CurrentUser.Name, PoliciesSubKeyName);

      /// <summary>
      /// Relative form, meant to be opened under a hive key. The Machine and User variants below
      /// hold the same subkey with the hive name in front.
      /// </summary>
      public static readonly string ProtectorKey = Path.Combine(
        PoliciesSubKeyName,
        ProtectorVer3_4_4);

      public static readonly string EncryptorKey = Path.Combine(
        PoliciesSubKeyName,
        EncryptorVer3_4_4);

      public static readonly string SettingsKey = Path.Combine(
        PoliciesSubKeyName,
        SettingsVer3_4_4);

      public static readonly string ProtectorAgentKey = Path.Combine(
         PoliciesSubKeyName,
         ProtectorAgentVer3_4_4);

      public static readonly string ProtectorUserKey = Path.Combine(
        UserKeyName,
        ProtectorVer3_4_4);

      public static readonly string ProtectorMachineKey = Path.Combine(
        MachineKeyName,
        ProtectorVer3_4_4);

      public static readonly string EncryptorMachineKey = Path.Combine(
        MachineKeyName,
        EncryptorVer3_4_4);

      public static readonly string SettingsUserKey = Path.Combine(
        UserKeyName,
        SettingsVer3_4_4);

      public static readonly string SettingsMachineKey = Path.Combine(
        MachineKeyName,
        SettingsVer3_4_4);

      public static readonly string ProtectorAgentMachineKey = Path.Combine(
        MachineKeyName,
        ProtectorAgentVer3_4_4);
    }
    #endregion DPSRegistryKeys

    #region RegistryKeys
    public static class RegistryKeys
    {
      public static readonly string Ver3_4 = BrandingUtils.GetText("RegKeyVer3_4");
      public static readonly string Ver3_3H = BrandingUtils.GetText("RegKeyVer3_3H");
      public static readonly string Ver3_3 = BrandingUtils.GetText("RegKeyVer3_3");
      public static readonly string Ver3_2 = BrandingUtils.GetText("RegKeyVer3_2");
      public static readonly string Ver3_1 = BrandingUtils.GetText("RegKeyVer3_1");
      public static readonly string Ver3 = BrandingUtils.GetText("RegKeyVer3");
      public static readonly string Ver2 = BrandingUtils.GetText("RegKeyVer2");
      /// <summary>
      /// Must stay below Ver3_4. If the order were reversed, Ver3_4 would be read before it is set,
      /// and this field would stay null.
      /// </summary>
      public static readonly string VerLatest = Ver3_4;

      public static readonly string MachinePoliciesSubKeyName = "Machine";
      /// <summary>
      /// The write path puts Policies after the company name, while the read path puts it before.
      /// These are two different keys; both are relative and end in a backslash.
      /// </summary>
      public static readonly string AgentWritePoliciesSubKeyPath = @"SOFTWARE\" + BrandingUtils.GetText("REGISTRY_COMPANY_NAME") + @"\Policies\";
      public static readonly string AgentReadPoliciesSubKeyPath = @"SOFTWARE\Policies\" + BrandingUtils.GetText("REGISTRY_COMPANY_NAME") + @"\";

      public static readonly string DlpPoliciesSubKeyName = "DlpPolicies";
      /// <summary>
      /// Unlike Path.Combine, string concatenation turns a null segment into empty text instead of
      /// throwing, so an ordering mistake here silently yields a wrong path.
      /// </summary>
      public static readonly string DlpPoliciesSubKeyPath = AgentReadPoliciesSubKeyPath +
                                                            VerLatest + @"\" + DlpPoliciesSubKeyName + @"\";

      /// <summary>
      /// Gives HKEY_CURRENT_USER, a backslash, then SOFTWARE\Policies\ and the company name with a
      /// trailing backslash. That trailing backslash is what lets the version text below be
      /// appended directly.
      /// </summary>
      public static readonly string UserPoliciesContainer = Registry.CurrentUser.Name +
                                                            @"\" + AgentReadPoliciesSubKeyPath;

      public static readonly string UserPolicies = UserPoliciesContainer +
                                                   VerLatest;

      public static readonly string UserDlpPolicies = UserPolicies + @"\" +
                                                   DlpPoliciesSubKeyName + @"\";

      public static readonly string UserPolicies3_3H = UserPoliciesContainer +
                                                   Ver3_3H;

      public static readonly string UserPolicies3_3 = UserPoliciesContainer +
                                                   Ver3_3;

      public static readonly string UserPolicies3_2 = UserPoliciesContainer +
                                                   Ver3_2;

      public static readonly string UserPolicies3_1 = UserPoliciesContainer +
                                                   Ver3_1;

      public static readonly string UserPolicies3 = UserPoliciesContainer +
                                                    Ver3;


      public static readonly string UserPolicies2 = UserPoliciesContainer +
                                                    Ver2;

      /// <summary>
      /// Same layout as the user container, but rooted at HKEY_LOCAL_MACHINE. Each MachinePolicies
      /// field appends one version text with no trailing separator, while MachineDlpPolicies adds
      /// DlpPolicies and a final backslash.
      /// </summary>
      public static readonly string MachinePoliciesContainer = Registry.LocalMachine.Name +
                                                               @"\" + AgentReadPoliciesSubKeyPath;

      public static readonly string MachinePolicies = MachinePoliciesContainer +
                                                      VerLatest;

      public static readonly string MachineDlpPolicies = MachinePolicies + @"\" +
                                                         DlpPoliciesSubKeyName + @"\";

      public static readonly string MachinePolicies3_3H = MachinePoliciesContainer +
                                                      Ver3_3H;

      public static readonly string MachinePolicies3_3 = MachinePoliciesContainer +
                                                      Ver3_3;

      public static readonly string MachinePolicies3_2 = MachinePoliciesContainer +
                                                      Ver3_2;

      public static readonly string MachinePolicies3_1 = MachinePoliciesContainer +
                                                      Ver3_1;

      public static readonly string MachinePolicies3 = MachinePoliciesContainer +
                                                      Ver3;

      public static readonly string MachinePolicies2 = MachinePoliciesContainer +
                                                      Ver2;
    }
    #endregion RegistryKeys

    /// <summary>
    /// Protected, so the abstract class can only be derived from; all its members are static.
    /// </summary>
    protected PublishConstants()
    {
    }
  }
}
