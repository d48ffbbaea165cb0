/*
 * Reads the agent's work mode from a config file and builds the agent controllers listed in the
 * service configuration. Load parses the Controllers value as XML. For each Controller element it
 * loads the named type from its dll under binPath and creates it with its parameterless
 * constructor. It then hands the new controller the service configuration plus a private in-memory
 * configuration filled from that element. The nested Xml class holds the element and attribute
 * names both methods look up.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using Caltavex.Common.Agent;
using Caltavex.Utils.Config;
using Caltavex.Utils.Xml;

namespace Caltavex
{
    #region ControllerLoader

    public static class ControllerLoader
    {
        public static AgentWorkMode GetAgentWorkMode(string binPath, string configFileName)
        {
            string configPath = Path.Combine(binPath, configFileName);
            IConfiguration config = new ReadOnlyXmlFileBasedConfiguration(configPath, "Common");
            object workModeStr = config[Xml.WORK_MODE];
            // Enum.Parse throws if the stored text is not an AgentWorkMode name, and a null value
            // fails earlier on ToString.
            return (AgentWorkMode)System.Enum.Parse(typeof(AgentWorkMode), workModeStr.ToString());
        }

        /// <summary>
        /// Loads all the controllers
        /// </summary>
        /// <param name="binPath">
        /// Where to find the controllers' dlls
        /// </param>
        /// <param name="config">
        /// The service's configuration
        /// </param>
        /// <returns>
        /// A list of all the controllers
        /// </returns>
        public static ICollection<IAgentController> Load(
            string binPath,
            IConfiguration config)
        {
            ICollection<IAgentController> res = new List<IAgentController>();

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(config[Xml.CONTROLLERS].ToString());
            // Only direct children of the root are read, in document order, so the returned
            // collection keeps the configured order.
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.Element)
                {
                    XmlElement elem = (XmlElement)node;
                    // Other element names, like the comment and whitespace nodes skipped above,
                    // are ignored without error.
                    if (elem.Name != Xml.CONTROLLER)
                        continue;

                    string controllerName = XmlUtils.GetAttributeValue(elem, Xml.NAME, true);
                    string controllerDll = XmlUtils.GetAttributeValue(elem, Xml.DLL, true);

                    // create the controller's config
                    IDictionary dict = new Hashtable();
                    ConfigurationUtils.FillItemsFromXml(dict, elem);
                    IConfiguration controllerConfig = new ReadWriteMemoryConfiguration(dict);

                    // Path.Combine returns the dll attribute unchanged if it is already rooted,
                    // and Assembly.LoadFile needs the combined path to be absolute.
                    string dllPath = Path.Combine(binPath, controllerDll);
                    Assembly controllerAssembly = Assembly.LoadFile(dllPath);
                    // GetType returns null when the name is not in that assembly; CreateInstance
                    // then throws and the whole load ends with no partial result.
                    System.Type controllerType = controllerAssembly.GetType(controllerName);

                    IAgentController controller
                        = (IAgentController)System.Activator.CreateInstance(controllerType);

                    // Initializes the controller with its config
                    controller.Init(config, controllerConfig);
                    res.Add(controller);
                }
            }
            return res;
        }

        public static class Xml
        {
            public const string CONTROLLERS = "Controllers";
            public const string CONTROLLER = "Controller";
            public const string NAME = "name";
            public const string DLL = "dll";
            public const string WORK_MODE = "WorkMode";
        }
    }
    #endregion
}
