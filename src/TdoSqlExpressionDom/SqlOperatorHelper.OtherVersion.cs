/*
 * Holds one SqlOperator and renders it as the SQL symbol or keyword used when expression text is
 * built. A helper can come from a SqlOperator, directly or through the implicit conversion, or
 * from a JoinOperator, whose six comparison members map onto the SqlOperator members of the same
 * names. It can also be copied from another helper. The implicit conversion to string then turns
 * the held operator into its text, and the hash code depends on that operator alone.
 */
using System;

/// <summary>
/// Strongly typed operators for expression DOM
/// </summary>
namespace Tdo.Common.TdoSqlExpressionDom
{
    /// <summary>
    /// class for hadling operator expressions
    /// </summary>
    [Serializable]
    internal sealed class SqlOperatorHelper
    {
        /// <summary>
        /// The only state: every constructor sets it, and the string conversion and GetHashCode
        /// read it.
        /// </summary>
        private SqlOperator cmpOp;
        public override int GetHashCode()
        {
            // Two helpers holding the same operator get the same hash code, since nothing else
            // feeds into it.
            int myHash = cmpOp.GetHashCode();
            return myHash; ;
        }

        internal SqlOperatorHelper()
        {
            // With no argument, the helper stands for an equality comparison and renders as "=".
            cmpOp = SqlOperator.Equal;
        }

        internal SqlOperatorHelper(SqlOperator op)
        {
            cmpOp = op;
        }

        internal SqlOperatorHelper(JoinOperator op)
        {
            // A JoinOperator value not listed below matches no case, so cmpOp keeps its field
            // default because the switch has no default branch.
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

        /// <summary>
        /// Performs an implicit conversion from <see cref="Tdo.Common.TdoSqlExpressionDom.SqlOperator"/> to <see cref="Tdo.Common.TdoSqlExpressionDom.SqlOperatorHelper"/>.
        /// </summary>
        /// <param name="op">The op.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator SqlOperatorHelper(SqlOperator op)
        {
            return new SqlOperatorHelper(op);
        }

        internal SqlOperatorHelper(SqlOperatorHelper op)
        {
            // Only the operator is copied; passing a null helper throws NullReferenceException
            // when its field is read.
            cmpOp = op.cmpOp;
        }

        /// <summary>
        /// Performs an implicit conversion from <see cref="Tdo.Common.TdoSqlExpressionDom.SqlOperatorHelper"/> to <see cref="System.String"/>.
        /// </summary>
        /// <param name="op">The op.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator string(SqlOperatorHelper op)
        {
            // A null helper throws NullReferenceException here, because its field is read before
            // any case is matched.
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
                // NotOr renders as the single keyword NOR, while NotAnd above renders as the two
                // words NOT AND.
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
                // Any operator not listed yields an empty string rather than an exception, so
                // callers receive no operator text.
                default:
                    return "";
            }
        }
    }
}
