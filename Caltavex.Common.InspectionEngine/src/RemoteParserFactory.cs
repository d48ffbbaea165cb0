/*
 * Creates parsers by name from a list of ParserConfig entries. The constructor keys the configs by
 * ParserName, so a duplicate name makes Dictionary.Add throw, and then builds one instance per
 * config through InitParsers_. Later GetParser calls return a Clone of the stored instance, while
 * the overloads taking a context or data always throw NotSupportedException. Failures while
 * creating or cloning are logged and give null.
 */
using System;
using System.Collections.Generic;
using Caltavex.Utils.Trace;
using Caltavex.Common.Policy;
using Caltavex.Common.Policy.Inspector;
using Caltavex.Common;
using Caltavex.Utils;

namespace Caltavex
{
	[Serializable]
	public class RemoteParserFactory : MarshalByRefObject, IParserFactory
	{
		#region private variables
		private const string TRACER_COMMON_TEXT = "RemoteParserFactory - ";
		private Dictionary<string, ParserConfig> parsersConfigTable_;
		private Dictionary<string, IDataParser> parsersTable_;
		private IDataParserHelper helper_;
		private Tracer tracer_;
		#endregion


		public RemoteParserFactory(Tracer tracer, IEnumerable<ParserConfig> parsersList, IDataParserHelper helper)
		{
			tracer_ = tracer;
			helper_ = helper;

			parsersTable_ = new Dictionary<string, IDataParser>();
			parsersConfigTable_ = new Dictionary<string, ParserConfig>();

			if (parsersList != null)
				foreach(ParserConfig config in parsersList)
					parsersConfigTable_.Add(config.ParserName, config);

			InitParsers_();
		}

		#region IParserFactory Members

		/// <summary>
		/// On a cache miss, the parser is created from the config's assembly and type names and
		/// initialised with its init info, the shared helper and the tracer; InitParsers_ relies on
		/// this path while the cache is still empty. On a hit a clone is returned, so callers never
		/// receive the stored instance. A name stored as null makes Clone throw, which is caught,
		/// so that name keeps returning null.
		/// </summary>
		public IDataParser GetParser(string parserName)
		{
			try
			{
				IDataParser parser;
				if(!parsersTable_.ContainsKey(parserName))
				{
					if (!parsersConfigTable_.ContainsKey(parserName))
					{
						tracer_.Error("{0} failed to find raw parser: {1}", TRACER_COMMON_TEXT, parserName);
						return null;
					}

					ParserConfig config = parsersConfigTable_[parserName];
					parser = (IDataParser)Activator.CreateInstance(config.ParserAssembly, config.ParserType).Unwrap();
					parser.Init(config.ParserInitInfo, helper_, tracer_);
				}
				else
				{
					parser = parsersTable_[parserName].Clone();
				}

				return parser;
			}
			catch (Exception e)
			{
				tracer_.Error(e, "{0} failed to create raw parser: {1}", TRACER_COMMON_TEXT, parserName);
				return null;
			}
		}

		// The extractor hands out its parsers by name only (RemoteParser asks by name); choosing a
		// parser by context or data is the agent's ParserFactory's work.

		public IDataParser GetParser(Context dataCtx, RawBytes data)
		{
			throw new NotSupportedException("The remote parser factory gives parsers by name only");
		}

		public IDataParser GetParser(Context dataCtx, RawBytes data, string parserToIgnore)
		{
			throw new NotSupportedException("The remote parser factory gives parsers by name only");
		}

		public IDataParser GetParserByCtx(Context dataCtx, string parserToIgnore)
		{
			throw new NotSupportedException("The remote parser factory gives parsers by name only");
		}

		public IDataParser GetParserByData(RawBytes data, string parserToIgnore, Context ctx)
		{
			throw new NotSupportedException("The remote parser factory gives parsers by name only");
		}

		public IDataParser GetParserAndStartParse(Context dataCtx, Context.IDGenerator idGenerator, RawBytes data, string parserToIgnore)
		{
			throw new NotSupportedException("The remote parser factory gives parsers by name only");
		}

		#endregion

		#region private methods

		/// <summary>
		/// Stores whatever GetParser returns for each configured name, null included. Each name is
		/// looked up before the cache holds it, so each gets a freshly created instance rather than
		/// a clone.
		/// </summary>
		private void InitParsers_()
		{
			IDataParser parser;

			foreach (string name in parsersConfigTable_.Keys)
			{
				if (!parsersTable_.ContainsKey(name))
				{
					parser = GetParser(name);
					parsersTable_.Add(name, parser);
				}
			}
		}
		#endregion
	}
}
