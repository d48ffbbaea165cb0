/*
 * Reads parser definitions from XML into objects that hold a name, an assembly, a type, init
 * key/value pairs and context conditions. ExtractParserConfigList takes each direct child element
 * named parser and builds one ParserConfig from it through XmlToFields_. Any failure aborts the
 * whole list. Parts of the XML that are absent leave the matching fields null rather than empty,
 * so readers must check for null.
 */
using System;
using System.Collections.Generic;
using Caltavex.Utils.Exceptions;
using System.Xml;
using Caltavex.Utils.Xml;

namespace Caltavex {
	public class ParserConfig {
		#region Xml

		
		

	/// <summary>
	/// Element and attribute names; InitItemXPath and ContextConditionXPath are relative paths
	/// built from them, such as "initArgs/init".
	/// </summary>
	public abstract class Xml {
		
		// Types Config Xml Constants
		public const string ParsersTypesConfigTag = "parserTypesConf";
		// Parser Xml Constants
		public const string ParserRootTag = "parser";
		// parser Attributes
		public const string ParserNameAttr = "name";
		public const string ParserAssemblyAttr = "assembly";
		public const string ParserTypeAttr = "type";
		// Init
		public const string InitArgsRootTag = "initArgs";

		public const string InitArgTag = "init";
		public const string InitItemXPath = InitArgsRootTag + "/" + InitArgTag;
		// init Attributes
		public const string InitKeyAttr = "key";
		public const string InitValueAttr = "value";

		

		// Macth Xml Constants
		public const string MacthingContextTag = "matchingContext";
		
		public const string ContextConditionTag = "contextCondition";
		public const string ContextConditionXPath = MacthingContextTag + "/" + ContextConditionTag;
		
		public const string ConditionTag = "condition";
		// Condition Attributes
		public const string ConditionParamAttr = "param";
		public const string ConditionValueAttr = "value";
	}

		#endregion

		/// <summary>
		/// Each dictionary is one alternative set of param/value pairs; null when the XML has no
		/// non-empty condition set.
		/// </summary>
		private List<Dictionary<string, string>> contextConditions_;
		/// <summary>
		/// Stays null, not empty, when no init elements exist.
		/// </summary>
		private Dictionary<string, string> parserInitInfo_;
		private string parserName_;
		private string parserAssembly_;
		private string parserType_;
		public ParserConfig(XmlElement xmlEle)
		{
			XmlToFields_(xmlEle);
		}

		/// <summary>
		/// Leaves every field null; the object is filled through the property setters instead of
		/// from XML.
		/// </summary>
		public ParserConfig ()
	    { }

		[Throws(Errors.ParserFactoryInitFailed, "Thrown when the method failed to read the Xml")]
		public static List<ParserConfig> ExtractParserConfigList(XmlElement xmlEle)
		{
			if (xmlEle == null)
			{
				return null;
			}
			// A bare name in SelectNodes matches only direct children called parser, not deeper
			// descendants.
			XmlNodeList nodeList = xmlEle.SelectNodes(Xml.ParserRootTag);
			if (nodeList.Count == 0)
			{
				// An absent element and an element with no parser children both give null instead
				// of an empty list.
				return null;
			}
			List<ParserConfig> parserList = new List<ParserConfig>(nodeList.Count);
			foreach (XmlElement parserEle in nodeList)
			{
				try
				{
					ParserConfig pc = new ParserConfig(parserEle);
					parserList.Add(pc);
				}
				catch (Exception e)
				{
					// The first failing parser element stops the loop, and the original exception
					// is kept as the inner exception.
					throw SOperationAbortedException.WithFormat(e, Errors.ParserFactoryInitFailed, "Failed to parse the Xml configuration of the parsers!");
				}
			}

			return parserList;
		}

		#region properties
		public Dictionary<string, string> ParserInitInfo
		{
			get
			{
				return parserInitInfo_;
			}
			set
			{
				this.parserInitInfo_ = value;
			}
		}

		public List<Dictionary<string, string>> ContextConditions
		{
			get
			{
				return contextConditions_;
			}
			set
			{
				this.contextConditions_ = value;
			}
		}
	

		public string ParserType
		{
			get
			{
				return this.parserType_;
			}
			set
			{
				parserType_ = value;
			}
		}
		
		public string ParserAssembly
		{
			get
			{
				return parserAssembly_;
			}
			set
			{
				this.parserAssembly_ = value;
			}
		}
		public string ParserName
		{
			get
			{
				return this.parserName_;
			}
			set
			{
				parserName_ = value;
			}
		}
		#endregion

		/// <summary>
		/// Reads attributes into the fields. Init arguments become one dictionary. Each
		/// contextCondition becomes one dictionary built from its child elements' param and value
		/// attributes.
		/// </summary>
		private void XmlToFields_(XmlElement confEle)
		{
			parserName_ = XmlUtils.GetAttributeValue(confEle, Xml.ParserNameAttr, true);
			parserAssembly_ = XmlUtils.GetAttributeValue(confEle, Xml.ParserAssemblyAttr, true);
			parserType_ = XmlUtils.GetAttributeValue(confEle, Xml.ParserTypeAttr, true);

			XmlNodeList initsList = confEle.SelectNodes(Xml.InitItemXPath);
			if (initsList.Count > 0)
			{
				// Now found mandatory tags, which contain the tags info

				Dictionary<string,string> parserInitArgs = new Dictionary<string,string>(initsList.Count);
				foreach (XmlElement initEle in initsList)
				{
					string key = XmlUtils.GetAttributeValue(initEle, Xml.InitKeyAttr, true);
					string value = XmlUtils.GetAttributeValue(initEle, Xml.InitValueAttr, true);
					// Dictionary.Add throws on a repeated or null key, so two init elements with
					// the same key make the whole parser list fail.
					parserInitArgs.Add(key, value);
				}
				parserInitInfo_ = parserInitArgs;
			}

			XmlNodeList conditionsList = confEle.SelectNodes(Xml.ContextConditionXPath);
			if (conditionsList.Count > 0)
			{
				// Now found mandatory tags, which contain the tags info
				List<Dictionary<string, string>> parserContextConditions = new List<Dictionary<string,string>>(conditionsList.Count);
				foreach (XmlElement conditionEle in conditionsList)
				{
					if (conditionEle != null && conditionsList.Count != 0)
					{
						Dictionary<string, string> condition = new Dictionary<string, string>(conditionEle.ChildNodes.Count);
						// Every child node is cast to XmlElement whatever its tag name, so each
						// child must be an element. A repeated param inside one condition set also
						// throws on Add.
						foreach (XmlElement appCondEle in conditionEle.ChildNodes)
						{
							string param = XmlUtils.GetAttributeValue(appCondEle, Xml.ConditionParamAttr, true);
							string value = XmlUtils.GetAttributeValue(appCondEle, Xml.ConditionValueAttr, true);
							condition.Add(param, value);
						}
						// An empty contextCondition is dropped, so it can never count as an
						// always-matching set.
						if (condition.Count > 0)
						{
							parserContextConditions.Add(condition);
						}
					}
				}
				// If every condition set was empty, contextConditions_ keeps its previous value,
				// which is null for a new object.
				if (parserContextConditions.Count > 0)
				{
					contextConditions_ = parserContextConditions;
				}
			}
		}
	}
}
