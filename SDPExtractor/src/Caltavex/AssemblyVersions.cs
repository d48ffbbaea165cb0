using System;

namespace Caltavex
{
  static class AssemblyVersions
  {
    public const string Description = "3.4.10111.0";
    public const string SDK = "3.4.10111.0";
    public const string Personal = "1.0.12839.0";
    public const string StressLab = "3.4.10111.0";
    public const string ProtesterServer = "3.4.10111.0";
    public const string ProtesterClient = "3.4.20000.0";
    public const string Reporting = "1.0.195.0";

    const char _VersionPartsSeparator = '.';

    /// <exception cref="ArgumentNullException">if <paramref name="version"/> is null.</exception>
    /// <exception cref="ArgumentException">if <paramref name="version"/> is not of the format 'Major.Minor.Build.Revision'.</exception>
    public static void ParseVersion(string version, out string major, out string minor, out string build, out string revision)
    {
      if (version == null)
        throw new ArgumentNullException("version");

      string[] parts = version.Split(_VersionPartsSeparator);
      if (parts.Length != 4)
        throw new ArgumentException(String.Format("input version ({0}) is not of the format 'major.minor.build.revision'", version), "version");

      major    = parts[0];
      minor    = parts[1];
      build    = parts[2];
      revision = parts[3];
    }

    /// <exception cref="ArgumentNullException">if <paramref name="version"/> is null.</exception>
    /// <exception cref="ArgumentException">if <paramref name="version"/> is not of the format 'Major.Minor.Build.Revision'.</exception>
    public static void ParseVersion(string version, out string majorMinor, out string build)
    {
      string major;
      string minor;
      string revision;
      ParseVersion(version, out major, out minor, out build, out revision);

      // putting both major and minor into a single out parameter; its a workaround since C# does not return multiple values
      majorMinor = major + _VersionPartsSeparator + minor;
    }
  }
}
