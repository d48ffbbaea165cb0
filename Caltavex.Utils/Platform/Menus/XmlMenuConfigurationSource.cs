using System;
using System.Collections.Generic;
using System.Xml;

namespace Caltavex.Utils.Platform.Menus
{
    /// <summary>
    /// A menu configuration read from XML: the document element is the menu, each item element
    /// below it (at any depth) an item, e.g.
    /// &lt;menu name="tray"&gt;&lt;item name="Options" localizationKey="Menu_Options" feature="ShowOptionFrom"
    /// includingContexts="a;b" excludingContexts="c" licensedFeatures="x;y" outOfContext="Hide"/&gt;
    /// &lt;item name="sep1" separator="true"/&gt;&lt;/menu&gt;. Lists are ';'-separated; outOfContext is
    /// Disable when absent.
    /// </summary>
    public class XmlMenuConfigurationSource : IMenuConfigurationSource
    {
        private const string ITEM = "item";
        private const char SEPARATOR = ';';
        private readonly MenuItemConfig root_;

        public XmlMenuConfigurationSource(XmlDocument config)
        {
            ArgumentGuard.NotNull(config, "config");
            root_ = Read_(null, config.DocumentElement);
        }

        public MenuItemConfig GetMenuConfig()
        {
            return root_;
        }

        private static MenuItemConfig Read_(MenuItemConfig parent, XmlElement element)
        {
            MenuItemConfig item = new MenuItemConfig(parent, element.GetAttribute("name"));
            item.IsSeperator = element.GetAttribute("separator") == "true";
            item.LocalizationKey = element.GetAttribute("localizationKey");
            item.FeatureName = element.GetAttribute("feature");
            AddAll_(item.IncludingContexts, element.GetAttribute("includingContexts"));
            AddAll_(item.ExcludingContexts, element.GetAttribute("excludingContexts"));
            AddAll_(item.LicensedFeatures, element.GetAttribute("licensedFeatures"));
            string behavior = element.GetAttribute("outOfContext");
            item.BehaviorOutOfContext = behavior.Length == 0
                ? OutOfContextBehavior.Disable
                : (OutOfContextBehavior)Enum.Parse(typeof(OutOfContextBehavior), behavior);
            foreach (XmlNode child in element.ChildNodes)
            {
                XmlElement childElement = child as XmlElement;
                if (childElement != null && childElement.Name == ITEM)
                {
                    Read_(item, childElement);
                }
            }
            return item;
        }

        private static void AddAll_(IList<string> list, string values)
        {
            foreach (string value in values.Split(new char[] { SEPARATOR }, StringSplitOptions.RemoveEmptyEntries))
            {
                list.Add(value.Trim());
            }
        }
    }
}
