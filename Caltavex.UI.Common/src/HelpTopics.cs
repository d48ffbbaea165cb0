/*
 * Groups string keys that identify help topics, nested under static classes by UI area.
 */
namespace Caltavex.UI.Common
{
    public static class HelpTopics
    {
        public static class CommonControls
        {
            /// <summary>
            /// These are mutable static fields rather than constants, so any code can reassign a
            /// key at run time; Base uses the General prefix, unlike its siblings.
            /// </summary>
            public static string Base = "HelpTopics_General_Base";
            public static string AlertDestinationReposMailSendersList = "HelpTopics_CommonControls_AlertDestinationReposMailSendersList";
            public static string AlertDestinationReposAddMailSender = "HelpTopics_CommonControls_AlertDestinationReposAddMailSender";
            public static string PolicyOptions = "HelpTopics_CommonControls_PolicyOptions";
            public static string AdminPasswordChange = "HelpTopics_CommonControls_AdminPasswordChange";
            public static string ChooseQueryFields = "HelpTopics_CommonControls_ChooseQueryFields";
            public static string ExportClients = "HelpTopics_CommonControls_ExportClients";
        }
    }
}
