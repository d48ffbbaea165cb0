/*
 * Element and attribute names for XML listing custom groups and their members.
 */
using System;

namespace Caltavex.Common.Policy
{
	abstract public class CustomGroupMembersXML
	{
		public const string TagCustomGroups = "customGroups";
		public const string TagMembers = "members";
		public const string TagMember = "member";
		public const string AttrType = "Type";
		public const string AttrGroupType = "GroupType";
	}
}
