/*
 * Declares serializable enums that describe SQL expressions: join kinds, the comparison in a join
 * condition, sort direction, and the logical, comparison and pattern operators of a predicate.
 * Members get implicit values starting at 0 in declaration order, so inserting or reordering
 * members changes the meaning of anything already serialized by value.
 */
namespace Tdo.Common.TdoSqlExpressionDom
{
    using System;
    using System.CodeDom;
    using System.CodeDom.Compiler;
    using System.Data.Sql;
    using System.Data.SqlTypes;
    using System.Resources;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Runtime.Serialization.Formatters.Soap;
    using System.Security.Cryptography;
    using System.Timers;
    using System.Transactions;
    using System.Web;
    using System.Web.SessionState;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using Tdo;
    using Tdo.Common.Entities;
    using Tdo.Common.Entities.Tables;
    using Tdo.Common.Entities.Views;
    using Tdo.Common.Helper;
    using Tdo.Common.Programmability;
    using Tdo.Common.TdoSqlExpressionDom;
    using Tdo.Common.TdoTypes;

    [Serializable, CLSCompliant(true)]
    public enum Join
    {
        InnerJoin,
        LeftOuterJoin,
        RightOuterJoin,
        FullOuterJoin,
        CrossJoin,
    }

    /// <summary>
    /// Shares member names with the comparison part of SqlOperator but not their values. Equal is 4
    /// here and 10 in SqlOperator, so map between the two by name, not by casting.
    /// </summary>
    [Serializable, CLSCompliant(true)]
    public enum JoinOperator
    {
        Lower,
        LowerOrEqual,
        Greater,
        GreaterOrEqual,
        Equal,
        NotEqual,
    }

    [Serializable, CLSCompliant(true)]
    public enum OrderByOperator
    {
        Asc,
        Desc,
    }

    [Serializable, CLSCompliant(true)]
    public enum SqlOperator
    {
        And,
        Or,
        Not,
        NotAnd,
        NotOr,
        ExclusiveOr,
        Lower,
        LowerOrEqual,
        Greater,
        GreaterOrEqual,
        Equal,
        NotEqual,
        In,
        NotIn,
        Between,
        NotBetween,
        Like,
        NotLike,
        Is,
        IsNot,
    }
}
