using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Caltavex.Utils;
using Caltavex.Utils.Users;
using Caltavex.Utils.WinOS;

namespace Caltavex.Common.Agent.Plugins
{
  public class PluginsUtils
  {
    /// <summary>
    /// Full path to Adobe's MMS configuration file
    /// </summary>
    public static readonly string FLASH_PATH_WINDOWS_32 = Path.Combine(
      Environment.GetFolderPath(Environment.SpecialFolder.System), 
      string.Format("Macromed{0}Flash{0}mms.cfg", Path.DirectorySeparatorChar)
      );

    public static readonly string FLASH_PATH_WINDOWS_64 = Path.Combine(
      Path.Combine(Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.System)), "SysWow64"), 
      string.Format("Macromed{0}Flash{0}mms.cfg", Path.DirectorySeparatorChar)
      );

    /// <summary>
    /// Used to construct full Outlook extend.dat paths per user profiles
    /// </summary>
    private const string EXTEND_DAT_FILE_NAME = "extend.dat";

    /// <summary>
    /// Internet Explorer process name
    /// </summary>
    private const string INTERNET_EXPLORER_PROCESS_NAME = "iexplore.exe";

    /// <summary>
    /// Format that Flash uses in its configuration file when restricting (or unrestricting) application(s)
    /// </summary>
    private const string FLASH_CONFIG_ENTRY_FORMAT = "DisableNetworkAndFilesystemInHostApp = {0}";

    public const string PLUGIN_MANAGER_REG_KEY = "PluginManager";

    public static IList GetAllOutlookExtendDatFilePaths()
    {
      /*
       * 01 - grab all user profiles
       * 02 - form extend.dat path based on profiles; pick only the ones that exist on disk
       * 03 - return list
       */
      IEnumerable<UserProfile> userProfiles = UserUtils.GetUserProfiles();
      const string OUTLOOK_BASE_PATH = "\\Microsoft\\Outlook\\";
      IList extendDatFilePaths = new ArrayList();
      string extendDatFilePath;
      foreach (UserProfile profile in userProfiles)
      {
        extendDatFilePath = profile.LocalAppData + OUTLOOK_BASE_PATH + EXTEND_DAT_FILE_NAME;
        if (File.Exists(extendDatFilePath))
        {
          extendDatFilePaths.Add(extendDatFilePath);
        }
      }

      return extendDatFilePaths;
    }

    public static void ToggleIExplorerFlashRestriction(bool restrict)
    {
      ToggleFlashRestriction(restrict, INTERNET_EXPLORER_PROCESS_NAME);
    }

    public static void ToggleFlashRestriction(bool restrict, string processName)
    {
      if (string.IsNullOrEmpty(processName))
      {
         // invalid
        return;
      }

      string applicationSection = string.Format(FLASH_CONFIG_ENTRY_FORMAT, processName.Trim());

#if DEBUG
      Console.WriteLine("ToggleFlashRestriction: " +
        "\nrestrict = " + restrict.ToString() +
        "\nprocessName = " + processName +
        "\nentryString = " + applicationSection);
#endif

      string flashPath = GetFlashPath_();
      if (!File.Exists(flashPath))      // create
      {  
        if (!restrict)
        {
          return;
        }
        
        // make sure Windows directory exists
        if (!Directory.Exists(Path.GetDirectoryName(flashPath)))
        {
          return;
        }

        File.WriteAllText(flashPath, applicationSection);
        return;
      }

      UpdateFlashConfiguration_(applicationSection, flashPath, restrict);
    }

    private static string GetFlashPath_()
    {
      string flashPath;
      if (EnvironmentUtils.IsUnix())
      {
        flashPath = string.Empty;
      }
      else
      {
        flashPath = WinEnvUtils.Is64BitOperatingSystem() ? FLASH_PATH_WINDOWS_64 : FLASH_PATH_WINDOWS_32;
      }
      return flashPath;
    }
    
    private static void UpdateFlashConfiguration_(string line, string flashConfPath, bool addLine)
    {
      string lowerCaseEntry = line.ToLowerInvariant();

      StringBuilder newFlashConf = new StringBuilder();
      
      using (StreamReader reader = new StreamReader(flashConfPath))
      {
        
        while (true)
        {
          string currLine = reader.ReadLine();
          if (currLine == null)
          {
            break;
          }

          if (String.Compare(currLine.ToLowerInvariant().Trim(), lowerCaseEntry) == 0)
          {
            if (addLine)
            {
              /*
               * Escape this since entry exists
               */
              return;
            }

            /*
             * Remove line since restriction should be lifted
             */
            continue;
          }

          newFlashConf.AppendLine(currLine);
        }
      }

      if (addLine)
      {
        newFlashConf.AppendLine(line);
      }
      
      File.WriteAllText(flashConfPath, newFlashConf.ToString());
    }
  }
}
