using System.Collections;
using Caltavex.Utils.DB;

namespace Caltavex
{
	/// <summary>
	/// The statements on the policy-to-entity association table. Every value goes into the
	/// statement as a parameter.
	/// </summary>
	internal static class SqlStatements
	{
		private const string Table = TablesNames.PolicyAssociations;

		private static readonly string[] AllColumns_ =
		{
			PolicyAssociationsColumns.PolicyId,
			PolicyAssociationsColumns.EntityId,
			PolicyAssociationsColumns.EntityType,
			PolicyAssociationsColumns.EntityName
		};

		public static ISelect SelectAllAssociationsStmt(IQueryBuilder qb)
		{
			return qb.Select(Columns_(qb), From_(qb), null);
		}

		public static ISelect GetEntityAssociationsStmt(IQueryBuilder qb, uint entityId, uint entityType)
		{
			return qb.Select(new IColumnName[] { qb.ColumnName(PolicyAssociationsColumns.PolicyId) }, From_(qb),
				EntityPredicate_(qb, entityId, entityType));
		}

		/// <summary>
		/// The entities of one type that are associated with the policy.
		/// </summary>
		public static ISelect FillEntityAssociationsStmt(IQueryBuilder qb, object policyId, uint entityType)
		{
			return qb.Select(Columns_(qb), From_(qb),
				And_(qb, Equals_(qb, PolicyAssociationsColumns.PolicyId, policyId),
					Equals_(qb, PolicyAssociationsColumns.EntityType, entityType)));
		}

		public static ISelect IsAssociationExistStmt(IQueryBuilder qb, uint entityId, uint entityType, object policyId)
		{
			return qb.Select(new IColumnName[] { qb.ColumnName(PolicyAssociationsColumns.PolicyId) }, From_(qb),
				AssociationPredicate_(qb, entityId, entityType, policyId));
		}

		public static IInsert AssociatePolicyToEntityStmt(IQueryBuilder qb, object policyId, uint entityId, uint entityType, string entityName)
		{
			return qb.InsertFromValues(Table, Columns_(qb),
				new IValue[] { qb.Value(policyId), qb.Value(entityId), qb.Value(entityType), qb.Value(entityName) });
		}

		public static IDelete RemoveEntityAssociationStmt(IQueryBuilder qb, uint entityId, uint entityType, object policyId)
		{
			return qb.DeleteWhere(Table, AssociationPredicate_(qb, entityId, entityType, policyId));
		}

		public static IDelete RemoveAllEntityAssociationsStmt(IQueryBuilder qb, uint entityId, uint entityType)
		{
			return qb.DeleteWhere(Table, EntityPredicate_(qb, entityId, entityType));
		}

		public static IDelete RemovePolicyAssociationsStmt(IQueryBuilder qb, object policyId)
		{
			return qb.DeleteWhere(Table, Equals_(qb, PolicyAssociationsColumns.PolicyId, policyId));
		}

		public static IList FindUserAssociationsStmts(IQueryBuilder qb, uint userId, uint[] groupIds, uint[] pathIds, uint[] pathTypes, string feature)
		{
			return FindAssociationsStmts_(qb, userId, DirectoryObjectTypeValues.User, groupIds, pathIds, pathTypes, feature);
		}

		public static IList FindComputerAssociationsStmts(IQueryBuilder qb, uint computerId, uint[] groupIds, uint[] pathIds, uint[] pathTypes, string feature)
		{
			return FindAssociationsStmts_(qb, computerId, DirectoryObjectTypeValues.Computer, groupIds, pathIds, pathTypes, feature);
		}

		/// <summary>
		/// One select per level, closest first: the entity itself, its groups, then each element
		/// of its path in the order given. With a feature, only the associations of current
		/// (non-archived) policies that have a body of that feature are returned.
		/// </summary>
		private static IList FindAssociationsStmts_(IQueryBuilder qb, uint entityId, uint entityType, uint[] groupIds,
			uint[] pathIds, uint[] pathTypes, string feature)
		{
			IList statements = new ArrayList();
			statements.Add(FindStmt_(qb, EntityPredicate_(qb, entityId, entityType), feature));

			if (groupIds != null && groupIds.Length > 0)
			{
				IPredicate inGroups = qb.BinaryPred(BinOperators.In, qb.ColumnName(PolicyAssociationsColumns.EntityId),
					qb.Set(Values_(qb, groupIds)));
				statements.Add(FindStmt_(qb, And_(qb, inGroups,
					Equals_(qb, PolicyAssociationsColumns.EntityType, DirectoryObjectTypeValues.Group)), feature));
			}

			for (int i = 0; pathIds != null && i < pathIds.Length; i++)
			{
				statements.Add(FindStmt_(qb, EntityPredicate_(qb, pathIds[i], pathTypes[i]), feature));
			}

			return statements;
		}

		private static ISelect FindStmt_(IQueryBuilder qb, IPredicate where, string feature)
		{
			if (string.IsNullOrEmpty(feature))
			{
				return qb.Select(Columns_(qb), From_(qb), where);
			}

			// The association columns and the policy columns have distinct names, so none needs
			// its table's name.
			IFromClause join = qb.FromClause(JoinTypes.Inner, qb.FromClause(Table), qb.TableName(TablesNames.Policies),
				qb.ColumnName(PolicyAssociationsColumns.PolicyId), qb.ColumnName(PoliciesTablesColumns.Id.ToString()));
			IPredicate current = And_(qb, Equals_(qb, PoliciesTablesColumns.Archived.ToString(), false),
				PredicateUtils.CreateLikePredicate(qb, PoliciesTablesColumns.Feature.ToString(), feature));
			return qb.Select(Columns_(qb), new IFromClause[] { join }, And_(qb, where, current));
		}

		private static IPredicate EntityPredicate_(IQueryBuilder qb, uint entityId, uint entityType)
		{
			return And_(qb, Equals_(qb, PolicyAssociationsColumns.EntityId, entityId),
				Equals_(qb, PolicyAssociationsColumns.EntityType, entityType));
		}

		private static IPredicate AssociationPredicate_(IQueryBuilder qb, uint entityId, uint entityType, object policyId)
		{
			return And_(qb, EntityPredicate_(qb, entityId, entityType),
				Equals_(qb, PolicyAssociationsColumns.PolicyId, policyId));
		}

		private static IPredicate Equals_(IQueryBuilder qb, string column, object value)
		{
			return qb.BinaryPred(BinOperators.Equals, qb.ColumnName(column), qb.Value(value));
		}

		private static IPredicate And_(IQueryBuilder qb, IPredicate left, IPredicate right)
		{
			return qb.BinaryPred(BinOperators.And, left, right);
		}

		private static IList Columns_(IQueryBuilder qb)
		{
			IList columns = new ArrayList();
			foreach (string column in AllColumns_)
			{
				columns.Add(qb.ColumnName(column));
			}
			return columns;
		}

		private static IFromClause[] From_(IQueryBuilder qb)
		{
			return new IFromClause[] { qb.FromClause(Table) };
		}

		private static IList Values_(IQueryBuilder qb, uint[] values)
		{
			IList list = new ArrayList();
			foreach (uint value in values)
			{
				list.Add(qb.Value(value));
			}
			return list;
		}
	}
}
