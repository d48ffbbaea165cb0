/*
 * Builds a Qios main menu from a configuration tree, wraps each created item in a QiosMenuItem
 * registered by name, then localizes them all. The constructor runs BuildMenu_, which calls
 * CreateMenuItem_ recursively for every child config; localization follows. Afterwards,
 * feature-manager and UI-context changes call Update on every registered item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

using Qios.DevSuite.Components;

using Caltavex.Utils;
using Caltavex.Utils.Licensing;
using Caltavex.Utils.Platform.Contexts;
using Caltavex.Utils.Platform.Features;
using Caltavex.Utils.Platform.Menus;
using Caltavex.Utils.Resources;

namespace Caltavex.UI.Common.Utils.Platform.Menus
{
	public class QiosMenuManager : IMenuManager
	{
		/// <summary>
		/// Resource base name that LocalizeMenu opens through LocalizationUtils.OpenResource on
		/// each call.
		/// </summary>
		string baseName_;

		/// <summary>
		/// Holds every item created by CreateMenuItem_, keyed by config name; the root config
		/// handed to BuildMenu_ is not registered.
		/// </summary>
		protected Dictionary<string, QiosMenuItem> nameToItem_ = new Dictionary<string, QiosMenuItem>();

		protected Component menu_;
		protected ILicensingInfo licensingInfo_ = null;

		public QiosMenuManager(IMenuConfigurationSource configSource, string baseName)
			: this(configSource, null, baseName)
		{
		}

		public QiosMenuManager(IMenuConfigurationSource configSource, ILicensingInfo licensingInfo, string baseName)
		{
			ArgumentGuard.NotNull(configSource);
			ArgumentGuard.NotNullOrEmpty(baseName);

			this.baseName_ = baseName;
			licensingInfo_ = licensingInfo;

			// Must run before LocalizeMenu, which only reaches items already added to nameToItem_.
			menu_ = BuildMenu_(configSource.GetMenuConfig());

			LocalizeMenu();

			// Either event refreshes all registered items through UpdateItems_.
			FeatureManager.ManagerChanged += new EventHandler(UpdateItems_);
			UIContextManager.ContextChanged += new EventHandler (UpdateItems_);
		}

		#region IMenuManager Members
		
		public object GetMenu()
		{
			return menu_;
		}

		public IMenuItem GetItem(string itemName)
		{
			// Unknown names yield null instead of throwing.
			if (!nameToItem_.ContainsKey(itemName))
				return null;
			return nameToItem_[itemName];
		}

		public void LocalizeMenu()
		{
			ResourceManager resourceManager = LocalizationUtils.OpenResource(baseName_);

			foreach (QiosMenuItem item in nameToItem_.Values)
				item.Localize(resourceManager);
		}

		#endregion

		private void UpdateItems_(object sender, EventArgs e)
		{
			foreach (IMenuItem item in nameToItem_.Values)
				item.Update();
		}

		protected virtual Component BuildMenu_(MenuItemConfig menuConfig)
		{
			QMainMenuWrapper menu = new QMainMenuWrapper();
			
			menu.ColorScheme.MainMenuBorder.SetColor("Default",Color.White,false);
			menu.TabIndex = 0;
			menu.Name = "_mainMenu";
			menu.Text = "MainMenu";
			
			menu.Configuration.CanClose = false;
			menu.Configuration.CanCustomize = false;
			menu.Configuration.CanFloat = false;
			menu.Configuration.CanMove = false;
			menu.Configuration.Stretched = false;
			menu.Configuration.ShowCustomizeBar = false;

			foreach (MenuItemConfig child in menuConfig.Children)
				menu.MenuItems.Add(CreateMenuItem_(child));

			return menu;
		}

		protected QMenuItem CreateMenuItem_(MenuItemConfig config)
		{
			QMenuItem item = new QMenuItem(config.IsSeperator);
			item.ItemName = config.Name;
			if (!config.IsSeperator) 
			{
				item.IconColorToReplace = Color.Empty;
			}

			List<string> enabledFeatures = new List<string>();
			// Without licensing info each item gets an empty feature list; otherwise the enabled
			// features are fetched again for every item.
			if (licensingInfo_ != null)
				enabledFeatures = new List<string>(licensingInfo_.GetEnabledFeatures());
			// Dictionary.Add throws ArgumentException on a repeated name, so names must be unique
			// across the whole tree.
			nameToItem_.Add(config.Name, new QiosMenuItem(item, config, enabledFeatures));

			// Separators never receive children, even if their config lists some.
			if (config.IsSeperator)
				return item;

			if (config.Children.Count == 0)
				return item;

			foreach (MenuItemConfig child in config.Children)
				item.MenuItems.Add(CreateMenuItem_(child));

			return item;
		}
	}
}
