/*
 * Contract for managing policy definitions and their items. It covers reading items by id or in
 * chunks, checking names and values, and creating, checking out, committing, releasing and
 * deleting definitions. It also commits item trees and policies, reads changes between revisions,
 * and exports, imports and checks collisions through zip paths. It extends IDisposable, so an
 * instance is released through Dispose or a using block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Caltavex.Common.Policy.Inspector;

using Caltavex.Utils.Exceptions;

namespace Caltavex.Common.Policy
{
	/// <summary>
	/// Handler shape for definition manager events, carrying a DefinitionManagerEventArgs.
	/// </summary>
	public delegate void DefItemCreateEventHandler(object sender, DefinitionManagerEventArgs e);

	public interface IDefinitionManager : IDisposable
	{
		// Get item/s

		IList<DefItem> GetDefItems(object definitionId, IList<object> itemIds, uint? revision, bool validateNewestVersion, out PolicyDefinition definition);
		
		/// <summary>
		/// Same as the overload above, but it starts from a PolicyDefinition already in hand, so
		/// there is no out definition; the uint? type allows a null revision.
		/// </summary>
		IList<DefItem> GetDefItems(PolicyDefinition definition, IList<object> itemIds, uint? revision, bool validateNewestVersion);

		// Get all - chunky

		IList<DefItem> GetAllDefItemsFirstChunk(object definitionId, ulong chunkSize, bool? builtIn, out bool moreItems, out uint revision, out PolicyDefinition definition);
		/// <summary>
		/// Each chunk reader comes in a pair, one adding an out list named corruptedItems. The
		/// first-chunk calls output the revision that the later GetAllDefItems calls take as input.
		/// </summary>
		IList<DefItem> GetAllDefItemsFirstChunk(object definitionId, ulong chunkSize, bool? builtIn, out bool moreItems, out uint revision, out PolicyDefinition definition, out IList<object> corruptedItems);

		IList<DefItem> GetAllDefItemsFirstChunk(PolicyDefinition definition, ulong chunkSize, bool? builtIn, out bool moreItems, out uint revision);
		IList<DefItem> GetAllDefItemsFirstChunk(PolicyDefinition definition, ulong chunkSize, bool? builtIn, out bool moreItems, out uint revision, out IList<object> corruptedItems);

		/// <summary>
		/// Reads chunk chunkNumber at the revision from the first-chunk call; moreItems tells
		/// whether another chunk follows.
		/// </summary>
		IList<DefItem> GetAllDefItems(object definitionId, ulong chunkSize, uint chunkNumber, uint revision, bool mustBeNewest, bool? builtIn, out bool moreItems, out PolicyDefinition definition);
		IList<DefItem> GetAllDefItems(object definitionId, ulong chunkSize, uint chunkNumber, uint revision, bool mustBeNewest, bool? builtIn, out bool moreItems, out PolicyDefinition definition, out IList<object> corruptedItems);

		IList<DefItem> GetAllDefItems(PolicyDefinition definition, ulong chunkSize, uint chunkNumber, uint revision, bool mustBeNewest, bool? builtIn, out bool moreItems);
		IList<DefItem> GetAllDefItems(PolicyDefinition definition, ulong chunkSize, uint chunkNumber, uint revision, bool mustBeNewest, bool? builtIn, out bool moreItems, out IList<object> corruptedItems);

		// Stuff
		int GetDefValuesCount(object definitionId, uint? revision);
		/// <summary>
		/// The two CheckValueExistsInDef overloads mirror each other: this one outputs the revision
		/// it checked, and the other takes one in.
		/// </summary>
		IList<object> CheckValueExistsInDef(object definitionId, string value, CompareModes compareMod, out uint revision);

		/// <summary>
		/// Checks if @name already exists at the database
		/// </summary>
		/// <param name="name">The name to check</param>
		/// <returns>
		/// <value>true</value> if name already exists and <value>false</value> else
		/// </returns>
		bool IsItemNameUsed(object definitionId, string name);

		IList<object> CheckValueExistsInDef(object definitionId, uint revision, string value, CompareModes compareMod);
	
		// Create/delete/etc. policy definition

		IList<PolicyDefinition> GetDefsMetadata(params object[] defIds);

		PolicyDefinition GetDefMetadata(object defId, uint? revision);

		IList<PolicyDefinition> GetDefsMetadata(params string[] defNames);

		PolicyDefinition GetDefMetadata(string defName, uint? revision);

		PolicyDefinition CreateDef(PolicyDefinition def, bool checkOut);
		
		bool IsDefNameUsed(string defName);

		bool IsValidDefName(string defName);

		void DeleteDef(PolicyDefinition def);

		/// <summary>
		/// CheckoutDef, IsCheckedOut, ReleaseDef and CommitDef form the edit cycle; CommitDef's
		/// release flag lets a commit also release in one call.
		/// </summary>
		PolicyDefinition CheckoutDef(PolicyDefinition def);

		bool IsCheckedOut(PolicyDefinition def);

		void ReleaseDef(PolicyDefinition def);
		
		PolicyDefinition CommitDef(PolicyDefinition def, bool force, bool release);

		// Commit items

		DefItem CommitItemTree(DefItem tree, bool force, bool release);

		/// <summary>
		/// The commit calls share the force and release flags of CommitDef.
		/// </summary>
		IList<DefItem> CommitItemTrees(IList<DefItem> trees, bool force, bool release);

		DlpPolicy CommitPolicyWithDefinitions(DlpPolicy policy, IList<DefItem> trees, bool force, bool release);

		// Get modifications
		PolicyDefinition GetDefModifications(object defId, uint fromRevision, uint? toRevision);

		// Get definitions by feature
		IList<PolicyDefinition> GetDefsByFeature(string securityFeature);

		// Import/export stuff

		void ExportDefItem(
			object itemId,
			object definitionId,
			string zipPath
			);

		void ExportDefinition(
			object definitionId,
			string zipPath
			);

		void ExportPolicy(
			object policyId,
			string zipPath
			);
		
		/// <summary>
		/// The export calls write to zipPath; the import calls read from a path and apply an
		/// ImportSettingsMap.
		/// </summary>
		void ImportDefItem(string zipPath, ImportSettingsMap importSettingsMap);

		void ImportDefinition(string zipPath, ImportSettingsMap importSettingsMap);

		void ImportPolicy(string filePath, ImportSettingsMap importSettingsMap);

		/// <summary>
		/// Takes a CollisionsCheckList and returns one, so read the result from the return value.
		/// </summary>
		CollisionsCheckList CheckCollisions(CollisionsCheckList check);
	}
}
