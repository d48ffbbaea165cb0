/*
 * Drives a Qios menu item's Enabled and Visible state from its configuration: an optional named
 * feature, lists of including and excluding UI contexts, and licensing. The constructor decides
 * licensing once, by comparing licensed features with enabled ones, hooks activation for leaf
 * items only, and calls Update. Update rebinds to the feature and reruns whenever that feature's
 * availability changes. Activation looks the feature up again and passes it to the click handler,
 * which by default executes it.
 */
using System;
using System.Collections.Generic;
using Qios.DevSuite.Components;
using Caltavex.Utils;
using Caltavex.Utils.Collections;
using Caltavex.Utils.Platform.Contexts;
using Caltavex.Utils.Platform.Features;
using Caltavex.Utils.Platform.Menus;
using Caltavex.Utils.Resources;
using ResourceManager = System.Resources.ResourceManager;


namespace Caltavex.UI.Common.Utils.Platform.Menus
{
	public class QiosMenuItem : IMenuItem
	{
		private QMenuItem           item_;
		private MenuItemConfig      config_;
		private MenuItemClickHandler clickHandler_;
		private Feature             feature_;

		private List<string> includingContexts_;
		private List<string> excludingContexts_;

		private bool enableLicense_;

		public QiosMenuItem(QMenuItem item, MenuItemConfig config, List<string> enabledFeatures)
		{
			ArgumentGuard.NotNull(item);
			ArgumentGuard.NotNull(config);

			config_ = config;
			item_   = item;

			clickHandler_ = DefaultClickHandler_;

			includingContexts_ = new List<string>(config_.IncludingContexts);
			excludingContexts_ = new List<string>(config_.ExcludingContexts);

			IList<string> licensedFeatures = new List<string>(config_.LicensedFeatures);
			IList<string> feturesOverlap   = ListUtils.GetOverlappingElements(licensedFeatures, enabledFeatures);

			// The item is licensed if it names no licensed features, no features are enabled, or
			// the two lists share one. Example: licensed {A,B} and enabled {C} gives false, and
			// the item is hidden.
			enableLicense_ = licensedFeatures.Count == 0 || enabledFeatures.Count == 0 || feturesOverlap.Count != 0;

			if (!config_.HasChildren())
			{
				// Only leaf items react to activation; the ClickHandler setter rejects items with
				// children for the same reason.
				item_.MenuItemActivated += item_MenuItemActivated_;
			}

			Update();
		}

		public object Item
		{
			get { return item_; }
		}

		public bool Enabled
		{
			get { return item_.Enabled; }
		}

		public bool Visible
		{
			get { return item_.Visible; }
		}

		public MenuItemClickHandler ClickHandler
		{
			set
			{
				ArgumentGuard.NotNull(value);
				if (config_.HasChildren())
				{
					throw new InvalidOperationException("It is not possible to attach a click handler to a menu item with children.");
				}
				clickHandler_ = value;
			}
		}


		public void Localize(ResourceManager resourceManager)
		{
			// Separators and items without a parent keep their title.
			if (config_.IsSeperator || config_.Parent == null)
			{
				return;
			}

			item_.Title = LocalizationUtils.GetString(resourceManager, config_.LocalizationKey);
		}

		public void Update()
		{
			// With no feature, no contexts and a valid license, the item keeps whatever state it
			// already has.
			if (string.IsNullOrEmpty(config_.FeatureName) &&
			    includingContexts_.Count == 0 &&
			    excludingContexts_.Count == 0 &&
			    enableLicense_)
			{
				return;
			}

			// The old availability subscription is removed first, so repeated Update calls do not
			// stack handlers.
			InitializeFeature_();

			if (!enableLicense_)
			{
				// An unlicensed item is hidden whatever its feature or context says.
				item_.Visible = false;
				return;
			}

			if (!string.IsNullOrEmpty(config_.FeatureName) &&
			    includingContexts_.Count == 0 &&
			    excludingContexts_.Count == 0)
			{
				item_.Enabled = TestFeature_();
				return;
			}
			else if (string.IsNullOrEmpty(config_.FeatureName) &&
			         (includingContexts_.Count != 0 || excludingContexts_.Count != 0))
			{
				// Hide means an out-of-context item disappears; otherwise it stays visible but
				// disabled.
				if (OutOfContextBehavior.Hide == config_.BehaviorOutOfContext)
				{
					item_.Enabled = true;
					item_.Visible = TestContexts_();
				}
				else
				{
					item_.Visible = true;
					item_.Enabled = TestContexts_();
				}

				return;
			}

			// Both a feature and contexts: with Hide, the feature sets Enabled and the contexts
			// set Visible; otherwise the item is shown and enabled only when both pass.
			if (OutOfContextBehavior.Hide == config_.BehaviorOutOfContext)
			{
				item_.Enabled = TestFeature_();
				item_.Visible = TestContexts_();
			}
			else
			{
				item_.Visible = true;
				item_.Enabled = TestFeature_() && TestContexts_();
			}
		}

		private bool TestFeature_()
		{
			return feature_ != null && feature_.Available;
		}

		private bool TestContexts_()
		{
			// An excluding match wins. Otherwise the item is in context when it names no including
			// context or one of its including contexts is present.
			if ((excludingContexts_.Count > 0) && (UIContextManager.ContainsAny(excludingContexts_)))
			{
				return false;
			}

			if ((includingContexts_.Count == 0) || (UIContextManager.ContainsAny(includingContexts_)))
			{
				return true;
			}

			return false;
		}

		private void InitializeFeature_()
		{
			if (feature_ != null)
			{
				feature_.AvailableChanged -= feature_AvailableChanged_;
			}

			if (!string.IsNullOrEmpty(config_.FeatureName))
			{
				feature_ = FeatureManager.GetFeature(config_.FeatureName);

				// If the name is not found, feature_ is now null, so TestFeature_ reports the item
				// unavailable.
				if (feature_ == null)
				{
					return;
				}

				feature_.AvailableChanged += feature_AvailableChanged_;
			}
		}

		private void feature_AvailableChanged_(object sender, EventArgs e)
		{
			Update();
		}

		private void item_MenuItemActivated_(object sender, QMenuEventArgs e)
		{
			if (string.IsNullOrEmpty(config_.FeatureName))
			{
				return;
			}

			// Nothing happens on activation when no feature is named or the lookup finds nothing.
			Feature f = FeatureManager.GetFeature(config_.FeatureName);

			if (f != null)
			{
				clickHandler_.Invoke(f);
			}
		}

		private void DefaultClickHandler_(Feature feature)
		{
			feature.Execute();
		}
	}
}
