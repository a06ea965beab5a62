/*
 * Wraps a SqlOperator and renders it as its SQL keyword or symbol through an implicit string
 * conversion. Join operators are mapped onto the matching comparison operator. An implicit
 * conversion from SqlOperator lets a plain operator be used wherever the helper is expected.
 */
using System;

namespace Tdo.Common.TdoSqlExpressionDom
{
	/// <summary>
	/// Contains the SqlOperator Helper;
	/// </summary>
    [Serializable]
	internal sealed class SqlOperatorHelper
	{
		private SqlOperator cmpOp;

		public override int GetHashCode()
		{
			// The hash depends only on the wrapped operator.
			return cmpOp.GetHashCode();
		}

		internal SqlOperatorHelper()
		{
			// Equal is the default operator.
			cmpOp = SqlOperator.Equal;
		}

		internal SqlOperatorHelper(SqlOperator op)
		{
			cmpOp = op;
		}

		internal SqlOperatorHelper(JoinOperator op)
		{
			// Only the six comparison join operators are mapped; any other value leaves cmpOp at
			// the enum's zero value.
			switch (op)
			{
				case JoinOperator.Lower:
					cmpOp = SqlOperator.Lower;
					break;

				case JoinOperator.LowerOrEqual:
					cmpOp = SqlOperator.LowerOrEqual;
					break;

				case JoinOperator.Greater:
					cmpOp = SqlOperator.Greater;
					break;

				case JoinOperator.GreaterOrEqual:
					cmpOp = SqlOperator.GreaterOrEqual;
					break;

				case JoinOperator.Equal:
					cmpOp = SqlOperator.Equal;
					break;

				case JoinOperator.NotEqual:
					cmpOp = SqlOperator.NotEqual;
					break;
			}
		}

		public static implicit operator SqlOperatorHelper(SqlOperator op)
		{
			return new SqlOperatorHelper(op);
		}

		internal SqlOperatorHelper(SqlOperatorHelper op)
		{
			cmpOp = op.cmpOp;
		}

		public static implicit operator string(SqlOperatorHelper op)
		{
			// Maps each operator to its SQL text, e.g. NotIn gives "NOT IN" and Lower gives "<".
			// An operator not listed yields an empty string.
			switch (op.cmpOp)
			{
				case SqlOperator.Lower:
					return "<";
				case SqlOperator.LowerOrEqual:
					return "<=";

				case SqlOperator.Greater:
					return ">";

				case SqlOperator.GreaterOrEqual:
					return ">=";

				case SqlOperator.Equal:
					return "=";

				case SqlOperator.NotEqual:
					return "<>";

				case SqlOperator.Like:
					return "LIKE";

				case SqlOperator.NotLike:
					return "NOT LIKE";

				case SqlOperator.And:
					return "AND";

				case SqlOperator.Or:
					return "OR";

				case SqlOperator.Not:
					return "NOT";

				case SqlOperator.NotAnd:
					return "NOT AND";

				case SqlOperator.NotOr:
					return "NOR";

				case SqlOperator.ExclusiveOr:
					return "XOR";

				case SqlOperator.NotBetween:
					return "NOT BETWEEN";

				case SqlOperator.Between:
					return "BETWEEN";

				case SqlOperator.In:
					return "IN";

				case SqlOperator.NotIn:
					return "NOT IN";

				case SqlOperator.Is:
					return "IS";

				case SqlOperator.IsNot:
					return "IS NOT";

				default:
					return "";
			}
		}
	}
}
