/*
 * Carries the criteria for host-info searches: the base class fixes what to search by and which
 * hosts to search at construction, with SearchOption starting at AllData. The derived classes add
 * DN primary keys and then names with an exact-match flag, replacing null inputs with empty
 * collections.
 */
using System;
using System.Collections;
using Caltavex.Common.Policy;

namespace Caltavex.Common.Domain
{
	[Serializable]
	abstract public class BaseHostInfoSearchOptions
	{
		private SearchOptions searchOptions_;
		private AuthenticationStatus authenticationStatus_;
		private EncryptionStatus encryptionStatus_;
        private EndpointStatuses endpointStatus_;
		private SearchByType searchBy_;
		private HostSearchType searchType_;

		protected BaseHostInfoSearchOptions(SearchByType searchBy, HostSearchType searchType)
		{
			searchOptions_ = SearchOptions.AllData;
			searchBy_ = searchBy;
			searchType_ = searchType;
		}

		public SearchOptions SearchOption
		{
			get
			{
				return searchOptions_;
			}
		}

		public AuthenticationStatus AuthenticationStatus
		{
			get
			{
				return authenticationStatus_;
			}
			set
			{
				authenticationStatus_ = value;
				// Each status setter also switches SearchOption, so the last one set wins: setting
				// AuthenticationStatus then EncryptionStatus leaves SearchOption as
				// EncryptionStatus while the authentication value stays stored.
				searchOptions_ = SearchOptions.AuthenticationStatus;
			}
		}

		public EncryptionStatus EncryptionStatus
		{
			get
			{
				return encryptionStatus_;
			}
			set
			{
				encryptionStatus_ = value;
				searchOptions_ = SearchOptions.EncryptionStatus;
			}
		}

        public EndpointStatuses EndpointStatus
        {
            get
            {
                return endpointStatus_;
            }
            set
            {
                endpointStatus_ = value;
                searchOptions_ = SearchOptions.EndpointStatus;
            }
        }

		public SearchByType SearchBy
		{
			get
			{
				return searchBy_;
			}
		}

		public HostSearchType HostType
		{
			get
			{
				return searchType_;
			}
		}
	}

	[Serializable]
	public class DnPkHostInfoSearchOptions : BaseHostInfoSearchOptions
	{
		uint[] dnPks_;

		public DnPkHostInfoSearchOptions(uint[] dnPks, SearchByType searchBy, HostSearchType searchType) : 
			base(searchBy, searchType)
		{
			// A null array becomes an empty one, so DnPks is never null.
			dnPks_ = dnPks ?? new uint[0];
		}

		public uint[] DnPks
		{
			get
			{
				return dnPks_;
			}
		}
	}

	[Serializable]
	public class TextHostInfoSearchOptions : DnPkHostInfoSearchOptions
	{
        private IList names_;
        private bool exactMatch_;

        public TextHostInfoSearchOptions(uint[] dnPks, IList names, SearchByType searchBy, HostSearchType searchType, bool exactMatch) :
			base(dnPks, searchBy, searchType)
		{
            this.Init_(names, exactMatch);
		}

        /// <summary>
        /// Defaults to searching by name over all host types with exact matching.
        /// </summary>
        public TextHostInfoSearchOptions(uint[] dnPks, IList names)
            : base(dnPks, SearchByType.ByName, HostSearchType.SearchAll)
        {
            Init_(names, true);
        }

        private void Init_(IList names, bool exactMatch)
        {
            // A null list becomes an empty string array, which is fixed-size as an IList, so Add
            // on it throws.
            names_ = names ?? new string[0];
            exactMatch_ = exactMatch;
        }

        public IList SearchNames { get { return names_; } }

        public bool IsExactMatch
        {
            get
            {
                return exactMatch_;
            }
        }
	}

}
