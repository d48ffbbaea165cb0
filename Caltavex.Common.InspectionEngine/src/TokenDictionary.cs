/*
 * Holds patterns keyed by their Pattern text for one dictionary and token predicate id, compared
 * with the invariant culture either case-sensitively or not. Add replaces any entry with an equal
 * key, so in a case-insensitive dictionary adding Foo and then FOO leaves one entry holding the
 * second pattern. Both enumerators yield the stored patterns in the underlying dictionary's order.
 */
using System;
using System.Collections.Generic;
using Caltavex.Utils.TextExtraction;

namespace Caltavex
{
	public class TokenDictionary : IEnumerable<IPattern>
	{
		private Boolean caseSensitive_;
		private Int64 dictionaryId_;
		private Int64 tokenPredId_;
		private Dictionary<String, IPattern> dictionary_;

		public TokenDictionary( Int64 dictionaryId, Int64 tokenPredId, Boolean caseSensitive )
		{
			dictionaryId_ = dictionaryId;
			tokenPredId_ = tokenPredId;
			caseSensitive_ = caseSensitive;

			// The comparer chosen here also governs ContainsPattern and TryGetValue lookups.
			IEqualityComparer<String> comparer = caseSensitive_ ? StringComparer.InvariantCulture : StringComparer.InvariantCultureIgnoreCase;
			dictionary_ = new Dictionary<String, IPattern>( comparer );
		}

		public Int64 TokenPredicateId { get { return tokenPredId_; } }

		public Boolean ContainsPattern( String pattern )
		{
			return dictionary_.ContainsKey( pattern );
		}

		public Boolean TryGetValue( String pattern, out IPattern taggedPattern )
		{
			return dictionary_.TryGetValue( pattern, out taggedPattern );
		}

		public void Add( IPattern pattern )
		{
			dictionary_[ pattern.Pattern ] = pattern;
		}

		public Int32 Count { get { return dictionary_.Count; } }

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			foreach( IPattern pattern in dictionary_.Values )
				yield return pattern;

			yield break;
		}

		#endregion

		#region IEnumerable<IPattern> Members

		IEnumerator<IPattern> IEnumerable<IPattern>.GetEnumerator()
		{
			foreach( IPattern pattern in dictionary_.Values )
				yield return pattern;

			yield break;
		}

		#endregion
	}
}
