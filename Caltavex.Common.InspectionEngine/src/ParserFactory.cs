using System;
using System.Collections.Generic;
using Caltavex.Utils.Trace;
using System.Xml;
using System.Runtime.Remoting;


using Caltavex.Common.Policy.Inspector;
using Caltavex.Utils.Exceptions;
using Caltavex.Utils.Xml;
using Caltavex.Utils;

namespace Caltavex
{
	/// <summary>
	/// Factory of Data parsers
	/// </summary>
	public class ParserFactory : IParserFactory, IDisposable
	{
		private Dictionary<string, ParserConfig> parsersConfigTable_;
		private Dictionary<string, IDataParser> parsersTable_;
		private Tracer tracer_;
		private ILocalDataParserHelper helper_;

		/// <summary>
		/// Parser configs come from parsersList, from the parserTypesConf child of configEle, or
		/// both. When both are given, the XML entries are appended to the caller's own list, so
		/// that list is changed. It throws only when a supplied source is empty with nothing else
		/// to fall back on. When both sources are null, the factory is built with no parsers.
		/// </summary>
		public ParserFactory(List<ParserConfig> parsersList, XmlElement configEle, ILocalDataParserHelper helper, Tracer tracer)
		{
			tracer_ = tracer.Clone(this.GetType());
			List<ParserConfig> parserInfo;
			if (configEle != null)
			{
				parserInfo = ParserConfig.ExtractParserConfigList(configEle[ParserConfig.Xml.ParsersTypesConfigTag]);
			}
			else
			{
				parserInfo = null;
			}
			if (parsersList != null)
			{
				if (parserInfo != null)
				{
					if (parserInfo.Count == 0 && parsersList.Count == 0)
					{
						throw new ArgumentException("Parsers list are empty!", "parsersList");
					}
					parsersList.AddRange(parserInfo);
				}
				else
				{
					if (parsersList.Count == 0)
					{
						throw new ArgumentException("Parsers list are empty!", "parsersList");
					}
				}
			}
			else
			{
				if (parserInfo != null)
				{
					if (parserInfo.Count == 0)
					{
						throw new ArgumentException("Parsers list are empty!", "parsersList");
					}
					parsersList = parserInfo;
				}
				else
				{
					parsersList = new List<ParserConfig>();
				}
			}

			parsersTable_ = new Dictionary<string, IDataParser>(parsersList.Count);
			parsersConfigTable_ = new Dictionary<string, ParserConfig>(parsersList.Count);

			helper_ = helper;
			foreach (ParserConfig conf in parsersList)
			{
				// Duplicate parser names throw here, because Dictionary.Add rejects an existing
				// key; names must be unique across the passed list and the XML list.
				parsersConfigTable_.Add(conf.ParserName, conf);
			}

			// One prototype is built per name and kept in parsersTable_. Later requests clone the
			// prototype instead of loading the type again. If creation fails, the name is dropped
			// from both tables, so that parser is not offered.
			foreach (ParserConfig guess in parsersList)
			{
				if (!parsersTable_.ContainsKey(guess.ParserName))
				{
					IDataParser newParser = CreateParser_(guess);
					if (newParser != null)
					{
						parsersTable_.Add(guess.ParserName, newParser);
					}
					else
					{
						parsersConfigTable_.Remove(guess.ParserName);
					}
				}
			}
		}

		#region IParserFactory Members

		public IDataParser GetParser(Context dataCtx, RawBytes data)
		{
			return GetParser(dataCtx, data, null);
		}


		/// <summary>
		/// The context is tried first, then the raw bytes. The parser returned is a fresh clone,
		/// never the stored prototype, so callers own it and may keep state in it.
		/// </summary>
		public IDataParser GetParser(Context dataCtx, RawBytes data, string parserToIgnore)
		{
			ParserConfig conf = null;
			// we can search by context or by data, first trying to conf parser by the context
			if (dataCtx != null)
			{
				conf = FindParserByContext_(dataCtx, parserToIgnore);
				if (conf == null)
				{
					tracer_.Info("GetParser after FindParserByContext: failed");
				}
				else
				{
					tracer_.Info("GetParser after FindParserByContext: Succeeded");
				}
			}
			// can't find conf parser by the context, try finding one by data
			if (conf == null)
			{
				conf = FindParserByData_(data, parserToIgnore, dataCtx);
			}

			if (conf == null)
			{
				tracer_.Info("GetParser after FindParserByData: failed");
				return null;
			}
			else
			{
				
				tracer_.Info("GetParser: trying to creating new parser");
				return CreateParser_(conf);
			}
		}

		public IDataParser GetParserByCtx(Context dataCtx, string parserToIgnore)
		{
			ParserConfig conf = null;
			// we can search by context or by data, first trying to conf parser by the context
			if (dataCtx != null)
			{
				conf = FindParserByContext_(dataCtx, parserToIgnore);
			}
			if (conf == null)
			{
				return null;
			}
			else
			{
				return CreateParser_(conf);
			}
		}

		public IDataParser GetParserByData(RawBytes data, string parserToIgnore, Context ctx)
		{
			ParserConfig conf = FindParserByData_(data, parserToIgnore, ctx);
			if (conf == null)
			{
				tracer_.Debug("GetParserByData: after calling FindParserbydata conf failed.  returning null");
				return null;
			}
			return CreateParser_(conf);
		}

		/// <summary>
		/// The parser chosen by context is tried with StartParse. On success, that same parser is
		/// returned already started. On SuspectedAsTemp, the search stops with null and the data is
		/// not checked. Any other result falls back to detection by data, and that parser is
		/// returned unstarted.
		/// </summary>
		public IDataParser GetParserAndStartParse(Context dataCtx, Context.IDGenerator idGenerator, RawBytes data, string parserToIgnore)
		{
			ParserConfig conf = null;
			tracer_.Debug("GetParserAndStartParse: StartParse: in A ");
			// we can search by context or by data, first trying to conf parser by the context
			if (dataCtx != null)
			{
				conf = FindParserByContext_(dataCtx, parserToIgnore);
					IDataParser parser = (conf != null) ? CreateParser_(conf) : null;
					if (parser != null)
					{
					ExtractionResult result = parser.StartParse(data, dataCtx,idGenerator);
					switch (result)
					{
						case (ExtractionResult.Succeeded):
							{
								
								
									tracer_.Info("GetParserAndStartParse: StartParse succedded. use the same parser");
									return parser;
								// if extraction result is SuspectedAsTemp we will ignore the result. A good parser that find temps quit at the first tmp
							}
						case (ExtractionResult.SuspectedAsTemp):
							{
								tracer_.Info("GetParserAndStartParse: StartParse returned SuspectedAsTemp. now failing");
								return null;
							}
						default:
							{
								tracer_.Info("GetParserAndStartParse: StartParse failed on some other reason. find parser by data");
								// the parser that was configured by the context, failed to extract the data. we will use the payload to find
								// another parser that can extract the data
								conf = FindParserByData_(data, parserToIgnore, dataCtx);
								break;
							}
					}
					}
				
			}
			// can't find conf parser by the context, try finding one by data
			if (conf == null)
			{
				conf = FindParserByData_(data, parserToIgnore, dataCtx);
			}

			if (conf == null)
			{
				return null;
			}
			else
			{
				return CreateParser_(conf);
			}
		}
		// finds by type
		public IDataParser GetParser(string parserName)
		{
			if (parsersConfigTable_.ContainsKey(parserName))
			{
				return CreateParser_(parsersConfigTable_[parserName]);
			}

			tracer_.Error("No registered parser named {0}", parserName);
			return null;
		}




		#endregion

		#region Helper Functions

		/// <summary>
		/// Only configs that have context conditions can match. The first match in dictionary
		/// enumeration order wins, so if two configs both match, the result does not follow the
		/// configured order.
		/// </summary>
		private ParserConfig FindParserByContext_(Context contextToMatch, string parserToIgnore)
		{
			foreach (KeyValuePair<string, ParserConfig> confKeyValuePair in parsersConfigTable_)
			{
				if (parserToIgnore != null)
				{
					// The ignore check compares the parser's own Name, not the config key, so the
					// two are assumed to be the same.
					IDataParser parser = parsersTable_[confKeyValuePair.Key];
					if (parser.Name.Equals(parserToIgnore))
					{
						continue;
					}
				}

				if (confKeyValuePair.Value.ContextConditions != null && MatchParserContext_(confKeyValuePair.Value, contextToMatch))
				{
					return confKeyValuePair.Value;
				}
			}

			return null;
		}

		/// <summary>
		/// Each prototype is asked in turn, and the first that can parse wins. A CanParse that
		/// throws counts as "no" and is only logged.
		/// </summary>
		private ParserConfig FindParserByData_(RawBytes data, string parserToIgnore, Context ctx)
		{
			foreach (IDataParser parser in parsersTable_.Values)
			{
				if (parserToIgnore != null && parser.Name == parserToIgnore)
				{
					continue;
				}
				
				bool isCanParse = false;
				try
				{
					isCanParse = parser.CanParse(data, ctx);
				}
				catch (Exception e)
				{
					tracer_.Error(e, "Failed on CanParse");
				}
				finally
				{
					// ResetState always runs, even after a failure, because the probe uses the
					// shared prototype. Without it, the next caller's clone could inherit probe
					// state.
					try
					{
						parser.ResetState();
					}
					catch (Exception e)
					{
						tracer_.Error(e, "Failed to reset state");
					}
				}

				if (isCanParse)
				{
					// The lookup goes by parser.Name, so it throws if a parser reports a name that
					// differs from its config key.
					return parsersConfigTable_[parser.Name];
				}
			}

			return null;
		}

		/// <summary>
		/// Each condition set is an AND over its keys, and the sets are an OR of each other. Every
		/// context value must occur as a substring of the configured value string. For example,
		/// value "http,smtp" accepts the context value "smtp", and also "tp".
		/// </summary>
		private static bool MatchParserContext_(ParserConfig parserConf, Context contextToMatch)
		{
			foreach (Dictionary<string, string> conditions in parserConf.ContextConditions)
			{
				bool isMatch = true;
				foreach (string conditionKey in conditions.Keys)
				{
					// the condition is a big String of possible values
					// if there is no values possible for this field there is no match
					if (!contextToMatch.Contains(conditionKey))
					{
						isMatch = false;
						break;
					}
					string possibleParserValues = conditions[conditionKey];
					// the context may have One string value or a list of values so we wrap the value with an array
					string[] contextValues = contextToMatch[conditionKey];
					bool foundMismatch = false;
					foreach (string contextValue in contextValues)
					{
						if (!possibleParserValues.Contains(contextValue))
						{
							foundMismatch = true;
							isMatch = false;
							break;
						}
					}
					if (foundMismatch)
					{
						break;
					}
				}
				if (isMatch == false)
				{
					continue;
				}
				//all fields are match
				return true;
			}
			//none of the conditions are match
			return false;
		}

	

		private IDataParser CreateParser_(ParserConfig parserConf)
		{
			try
			{
				IDataParser parser;
				if (!parsersTable_.ContainsKey(parserConf.ParserName))
				{
					// RemoteParser is built directly by name. Any other type is loaded by assembly
					// and type name through Activator.
					if (parserConf.ParserType == typeof(RemoteParser).FullName)
					{
						parser = new RemoteParser(parserConf.ParserName);
						tracer_.Info("CreateParser_: looked like success from scratch:nameof={0}", parserConf.ParserName);
					}
					else
					{
						ObjectHandle handle = Activator.CreateInstance(parserConf.ParserAssembly, parserConf.ParserType);
						parser = (IDataParser)handle.Unwrap();
						tracer_.Info("CreateParser_: looked like success from an old  instance.  name={0}", parserConf.ParserName);
					}
					// Init runs only on new prototypes. Clones are assumed to carry their
					// initialised state.
					parser.Init(parserConf.ParserInitInfo, helper_, tracer_);
				}
				else
				{
					parser = parsersTable_[parserConf.ParserName].Clone();
				}
				
				return parser;
			}
			catch(Exception e)
			{
				// returning into null just in the case the parser was not found. if there is a general problem.
                tracer_.Error(e, "Failed to create parser: {0}", parserConf.ParserName);
				return null;
			}
			
		}
		#endregion
		#region IDisposable Members

		/// <summary>
		/// Only the prototypes are disposed. Clones handed out belong to the callers.
		/// </summary>
		public void Dispose()
		{
			foreach(IDataParser parser in parsersTable_.Values)
			{
				parser.Dispose();
			}
		}

		#endregion
	}
}
