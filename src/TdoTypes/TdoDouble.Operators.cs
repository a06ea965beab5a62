using System;
using System.Data.SqlTypes;
using Tdo.Common.TdoSqlExpressionDom;
using y = Tdo.Common.TdoSqlExpressionDom;

/// <summary>
/// strongly typed <seealso cref="y"/> operators for <see cref="ITdoColumn"/> compile-time expression building 
/// </summary>
namespace Tdo.Common.TdoTypes
{
    /// <summary>
    /// Double value class. SqlType DOUBLE, Value is a <see cref="SqlDouble"/>
    /// </summary>
    public sealed partial class TdoDouble
    {
        /// <summary>Strongly Typed Equality Relational Operator, method overloadings</summary>
        /// <seealso cref="y"/>
        public static TdoSqlExpression operator ==(TdoDouble left, double right)
        {
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }
        /// <summary>Strongly Typed Equality Relational Operator, method overloadings</summary>
        /// <seealso cref="y"/>
        public static TdoSqlExpression operator ==(TdoDouble left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }
        /// <summary>Strongly Typed Equality Relational Operator, method overloadings</summary>
        /// <seealso cref="y"/>
        public static TdoSqlExpression operator ==(TdoDouble left, DBNull right)
        {
            return new TdoSqlExpression(left, SqlOperator.Equal, right);
        }
        /// <summary>Strongly Typed Equality Relational Operator, method overloadings</summary>
        /// <seealso cref="y"/>
        public static TdoSqlExpression operator ==(TdoDouble left, TdoWhereRange range)
        {
            return new TdoSqlExpression(left, SqlOperator.Between, range);
        }
        /// <summary>Strongly Typed Equality Relational Operator, method overloadings</summary>
        /// <seealso cref="y"/>
        public static TdoSqlExpression operator ==(TdoDouble left, TdoWheresetOfValues setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.In, new TdoWheresetOfValues(setOfValues.setOfValues));
        }
        /// <summary>Strongly Typed Equality Relational Operator, method overloadings</summary>
        /// <seealso cref="y"/>
        public static TdoSqlExpression operator ==(TdoDouble left, object[] setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.In, new TdoWheresetOfValues(setOfValues));
        }

        // Comparison (>) operator overloading, methods
        /// <summary>Strongly Typed Greater Relational Operator, method overloadings</summary>
        /// <seealso cref="y"/>
        public static TdoSqlExpression operator >(TdoDouble left, double right)
        {
            return new TdoSqlExpression(left, SqlOperator.Greater, right);
        }
        /// <summary>Strongly Typed Greater Relational Operator, method overloadings</summary>
        /// <seealso cref="y"/>
        public static TdoSqlExpression operator >(TdoDouble left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.Greater, right);
        }

        // Comparison (>=) operator overloading, methods
        /// <summary>Strongly Typed Greater or Equal Relational Operator, method overloadings</summary>
        /// <seealso cref="y"/>
        public static TdoSqlExpression operator >=(TdoDouble left, double right)
        {
            return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right);
        }
        /// <summary>Strongly Typed Greater or Equal Relational Operator, method overloadings</summary>
        /// <seealso cref="y"/>
        public static TdoSqlExpression operator >=(TdoDouble left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.GreaterOrEqual, right);
        }

        // Comparison (<) operator overloading, methods
        /// <summary>Strongly Typed Lower Relational Operator, method overloadings</summary>
        /// <seealso cref="y"/>
        public static TdoSqlExpression operator <(TdoDouble left, double right)
        {
            return new TdoSqlExpression(left, SqlOperator.Lower, right);
        }
        /// <summary>Strongly Typed Lower Relational Operator, method overloadings</summary>
        /// <seealso cref="y"/>
        public static TdoSqlExpression operator <(TdoDouble left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.Lower, right);
        }

        // Comparison (<=) operator overloading, methods
        /// <summary>Strongly Typed Lower or Equal Relational Operator, method overloadings</summary>
        /// <seealso cref="y"/>
        public static TdoSqlExpression operator <=(TdoDouble left, double right)
        {
            return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right);
        }
        /// <summary>Strongly Typed Lower or Equal Relational Operator, method overloadings</summary>
        /// <seealso cref="y"/>
        public static TdoSqlExpression operator <=(TdoDouble left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.LowerOrEqual, right);
        }

        // Inequality
        /// <summary>Strongly Typed Inequality Relational Operator, method overloadings</summary>
        /// <seealso cref="y"/>
        public static TdoSqlExpression operator !=(TdoDouble left, TdoWheresetOfValues setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.NotIn, new TdoWheresetOfValues(setOfValues.setOfValues));
        }
        /// <summary>Strongly Typed Inequality Relational Operator, method overloadings</summary>
        /// <seealso cref="y"/>
        public static TdoSqlExpression operator !=(TdoDouble left, ITdoColumn right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }
        /// <summary>Strongly Typed Inequality Relational Operator, method overloadings</summary>
        /// <seealso cref="y"/>
        public static TdoSqlExpression operator !=(TdoDouble left, object[] setOfValues)
        {
            return new TdoSqlExpression(left, SqlOperator.NotIn, new TdoWheresetOfValues(setOfValues));
        }
        /// <summary>Strongly Typed Inequality Relational Operator, method overloadings</summary>
        /// <seealso cref="y"/>
        public static TdoSqlExpression operator !=(TdoDouble left, TdoWhereRange range)
        {
            return new TdoSqlExpression(left, SqlOperator.NotBetween, range);
        }
        /// <summary>Strongly Typed Inequality Relational Operator, method overloadings</summary>
        /// <seealso cref="y"/>
        public static TdoSqlExpression operator !=(TdoDouble left, double right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }
        /// <summary>Strongly Typed Inequality Relational Operator, method overloadings</summary>
        /// <seealso cref="y"/>
        public static TdoSqlExpression operator !=(TdoDouble left, DBNull right)
        {
            return new TdoSqlExpression(left, SqlOperator.NotEqual, right);
        }
    }
}
