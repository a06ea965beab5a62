/*
 * Builds SQL WHERE-clause text from a tree of nodes, and collects the values it meets as
 * SqlParameter objects in a parameter collection. Each node holds a left side, an operator and a
 * right side. Leaf nodes compare a typed column or raw text with a value, and the |, & and !
 * operators join nodes into Or, And and Not branches, with Empty acting as the neutral element.
 * Nothing is rendered until ToStringExpression runs, through ToString or the implicit string
 * conversion. It walks the tree recursively, asks the collection for a new name for each value and
 * adds a new parameter for each, so every rendering adds parameters again. Dispose resets that
 * collection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Tdo.Common.Entities;
using Tdo.Common.TdoTypes;

namespace Tdo.Common.TdoSqlExpressionDom
{
    /// <summary>
    /// A node is Empty, a leaf or a branch, and there is no flag telling which: ToStringExpression
    /// tells them apart by the runtime types held in left and right.
    /// </summary>
    [Serializable]
    [System.CLSCompliant(true)]
    public sealed class TdoSqlExpression : IDisposable
    {
        //Static helpers Start 
		public static readonly TdoSqlExpression Empty = new TdoSqlExpression();
        //Static helpers End 

        //Field Start 
        private object left;
        private SqlOperator Operator;
        /// <summary>
        /// Right operand. It can be a nested node, a boxed scalar, DBNull, a byte array, a set of
        /// values, a range or a column, and its runtime type chooses how it is rendered.
        /// </summary>
        private object right;
        /// <summary>
        /// Receives parameters and hands out their names while rendering. Column leaves take it
        /// from the column's entity, and branches take it from their right operand.
        /// </summary>
        private TdoParameterCollection whereparametercollection;
        //Field End 

        //Property Start 
        private TdoParameterCollection WhereParameterCollection
        {
            get { return whereparametercollection; }
            set { whereparametercollection = value; }
        }
        //Property End 

        //Contructors Start 
        private TdoSqlExpression()
        {
            //Means Empty
            Operator = SqlOperator.Is;
        }

        /// <summary>
        /// Branch constructor used by the logical operators. It keeps only the right operand's
        /// collection, so the left subtree still adds its parameters to whatever collection it was
        /// built with.
        /// </summary>
        internal TdoSqlExpression( TdoSqlExpression left, SqlOperator Op, TdoSqlExpression right )
        {
            this.left = left;
            this.Operator = Op;
            this.right = right;
            WhereParameterCollection = right.whereparametercollection;
        }

        /// <summary>
        /// Leaf whose left side is raw SQL text, written into the output as it stands; the caller
        /// supplies the collection.
        /// </summary>
        private TdoSqlExpression( string left, SqlOperator Op, object right, TdoParameterCollection tdoParameterCollection )
        {
            this.left = left;
            this.Operator = Op;
            this.right = right;
            this.WhereParameterCollection = tdoParameterCollection;
        }

        /// <summary>
        /// Leaf comparing a column with a value. The collection comes from the column's entity,
        /// which must be a TdoEntityBase or the cast throws InvalidCastException.
        /// </summary>
        internal TdoSqlExpression( ITdoColumn left, SqlOperator Op, object right )
        {
            this.left = left;
            this.Operator = Op;
            this.right = right;
            this.WhereParameterCollection = ( (TdoEntityBase)left.TdoEntity ).pTdoParameterCollection;
        }
		//Contructors End 

        //Overloaded Operators Start 
        public static TdoSqlExpression operator |( TdoSqlExpression left, TdoSqlExpression right )
        {
            // Empty is the identity for Or: joining it with any node returns that node unchanged,
            // so a filter can be grown from Empty. The class declares no equality operator, so
            // these tests compare references.
            if ( left == TdoSqlExpression.Empty )
                return right;
            if ( right == TdoSqlExpression.Empty )
                return left;
            return new TdoSqlExpression( left, SqlOperator.Or, right );
        }

        /// <summary>
        /// Same Empty rule as Or; two Empty operands give Empty back.
        /// </summary>
        public static TdoSqlExpression operator &( TdoSqlExpression left, TdoSqlExpression right )
        {
            if ( left == TdoSqlExpression.Empty )
                return right;
            if ( right == TdoSqlExpression.Empty )
                return left;
            return new TdoSqlExpression( left, SqlOperator.And, right );
        }

        public static TdoSqlExpression operator !( TdoSqlExpression expr )
        {
            // Negating Empty gives Empty. Otherwise the new node holds Empty on its left, which
            // ToStringExpression renders as an opening parenthesis that the nested right node's
            // text closes.
            if ( expr == TdoSqlExpression.Empty )
                return expr;
            return new TdoSqlExpression( TdoSqlExpression.Empty, SqlOperator.Not, expr );
        }

        /// <summary>
        /// Converting to string renders the tree, so every conversion adds another set of
        /// parameters to the collection.
        /// </summary>
        public static implicit operator string( TdoSqlExpression expr )
        {
            return expr.ToStringExpression();
        }
        //Overloaded Operators End 

        //Private Methods Start 
        private string GetFullColumnName( ITdoColumn column )
        {
            // Gives EntityName.ColumnName, with no quoting or brackets around either part.
            return string.Concat( column.TdoEntity.EntityName, ".", column.ColumnName );
        }
        //Private Methods End 

        //Public Methods Start 
        /// <summary>
        /// Generates a sql expression string
        /// </summary>
        /// <returns>Returns sql expression string.</returns>
        internal string ToStringExpression()
        {
            string left = "";
            string op = "";
            string right = "";

            TdoSqlExpression _this = this;

            // An Empty node, or any node with neither operand, renders as an empty string and adds
            // no parameters.
            if ( _this == TdoSqlExpression.Empty || ( _this.left == null && _this.right == null ) )
            {
                return "";
            }

            // A nested left node renders recursively with one extra opening parenthesis, and the
            // matching closing one is appended when the right side is also a node. For A & B, the
            // texts of A and B are joined by the operator inside two extra pairs of parentheses.
            if ( _this.left is TdoSqlExpression )
                left = "(" + (string)((TdoSqlExpression)_this.left);
            else if ( _this.left is string )
                left = (string)_this.left;
            else if ( _this.left is ITdoColumn )
                left = GetFullColumnName( (ITdoColumn)_this.left );
            else
                throw new InvalidOperationException( string.Format( "An error has occurred during TdoSqlExpression parsing.\r\nLeft expression must be a {0} or {1} or {2}.", typeof( ITdoColumn ).FullName, typeof( string ).FullName, typeof( TdoSqlExpression ).FullName ) );

            // Operator text comes from SqlOperatorHelper's string conversion. It may be replaced
            // below when the right side turns out to be NULL.
            op = (string)new SqlOperatorHelper( _this.Operator );

            //special cases...
            if ( _this.right is DBNull )
            {
                if ( _this.Operator == SqlOperator.Equal )
                {
                    op = (string)new SqlOperatorHelper( SqlOperator.Is );
                }
                else if ( _this.Operator == SqlOperator.NotEqual )
                {
                    op = (string)new SqlOperatorHelper( SqlOperator.IsNot );
                }
                else
                {
                    throw new System.Data.InvalidExpressionException( "Operator " + _this.Operator.ToString() + " cannot be applied with NULL values." );
                }
            }

            SqlParameter sqlparam;

            // Dispatch is on the simple type name, so right must be non-null here. A type from
            // another namespace that has one of these names takes the same branch.
            switch ( _this.right.GetType().Name )
            {
                case "Int64":
                    goto case "Int32";
                case "TdoSqlExpression":
                    // Nested right node: its text plus the parenthesis that closes the one opened
                    // for a nested left node.
                    right = (string)((TdoSqlExpression)_this.right) + ")";
                    break;
                case "Byte[]":
                    // Each scalar becomes one new named parameter, and its SourceColumn records
                    // the rendered left text.
                    right = _this.WhereParameterCollection.NextParamName();
                    sqlparam = new SqlParameter( right, (byte[])_this.right );
                    sqlparam.SourceColumn = left;
                    _this.WhereParameterCollection.ParameterCollection.Add( sqlparam );
                    break;
                case "Guid":
                    right = _this.WhereParameterCollection.NextParamName();
                    sqlparam = new SqlParameter( right, (Guid)_this.right );
                    sqlparam.SourceColumn = left;
                    _this.WhereParameterCollection.ParameterCollection.Add( sqlparam );
                    break;
                case "Int16":
                    goto case "Int32";
                case "Int32":
                    // Shared by all numeric types, which jump here. The boxed value goes into
                    // SqlParameter, which infers the SQL type from the CLR type: a long gives
                    // BigInt and a decimal gives Decimal; ParameterValue turns the types it has no
                    // mapping for into decimal.
                    right = _this.WhereParameterCollection.NextParamName();
                    sqlparam = new SqlParameter( right, ParameterValue( _this.right ) );
                    sqlparam.SourceColumn = left;
                    _this.WhereParameterCollection.ParameterCollection.Add( sqlparam );
                    break;
                case "Char":
                    goto case "String";
                case "String":
                    // Char jumps here too; ToString turns it into a one-character string
                    // parameter.
                    right = _this.WhereParameterCollection.NextParamName();
                    sqlparam = new SqlParameter( right, _this.right.ToString() );
                    sqlparam.SourceColumn = left;
                    _this.WhereParameterCollection.ParameterCollection.Add( sqlparam );
                    break;
                case "Boolean":
                    right = _this.WhereParameterCollection.NextParamName();
                    // Booleans are sent as the strings "1" and "0", not as bit values.
                    sqlparam = new SqlParameter( right, ( (bool)_this.right ) ? "1" : "0" );
                    sqlparam.SourceColumn = left;
                    _this.WhereParameterCollection.ParameterCollection.Add( sqlparam );
                    break;
                case "Byte":
                    goto case "Int32";
                case "SByte":
                    goto case "Int32";
                case "DateTime":
                    DateTime dt = (DateTime)_this.right;

                    right = _this.WhereParameterCollection.NextParamName();
                    sqlparam = new SqlParameter( right, dt );
                    sqlparam.SourceColumn = left;
                    _this.WhereParameterCollection.ParameterCollection.Add( sqlparam );
                    break;
                case "TimeStamp":
                    goto case "DateTime";
                case "Double":
                    goto case "Int32";
                case "Decimal":
                    goto case "Int32";
                case "Single":
                    goto case "Int32";
                case "UInt16":
                    goto case "Int32";
                case "UInt32":
                    goto case "Int32";
                case "UInt64":
                    goto case "Int32";
                case "DBNull":
                    // Reached only with Equal or NotEqual, because other operators were rejected
                    // above. Writes the keyword NULL instead of a parameter.
                    right = "NULL";
                    break;
                case "TdoWheresetOfValues":
                    // A set of values renders as a parenthesised, comma-separated list of
                    // parameter names, with one new parameter per element. For three values the
                    // loop builds "(" followed by three names, each with a comma after it; the
                    // Substring then drops the last comma and ")" closes the list. These
                    // parameters get no SourceColumn.
                    TdoWheresetOfValues valueSet = (TdoWheresetOfValues)_this.right;
                    right = "(";
                    for ( int i = 0; i < valueSet.setOfValues.Length; i++ )
                    {
                        // Both branches do the same thing, so the element's type name does not
                        // change the output.
                        switch ( valueSet.setOfValues[i].GetType().Name )
                        {
                            case "Guid":
                                goto case "String";
                            case "Char":
                                goto case "String";
                            case "String":
                                {
                                    string paramName = _this.WhereParameterCollection.NextParamName();
                                    right += paramName + ",";
                                    _this.WhereParameterCollection.ParameterCollection.Add( new SqlParameter( paramName, valueSet.setOfValues[i] ) );
                                    break;
                                }
                            default:
                                {
                                    string paramName = _this.WhereParameterCollection.NextParamName();
                                    right += paramName + ",";
                                    _this.WhereParameterCollection.ParameterCollection.Add( new SqlParameter( paramName, ParameterValue( valueSet.setOfValues[i] ) ) );
                                    break;
                                }
                        }
                    }
                    right = right.Substring( 0, right.Length - 1 );
                    right += ")";
                    break;
                case "TdoWhereRange":
                    string rangeparam;
                    string rangeparam2;
                    // The branch is picked by the type of From alone, and To is sent as it is
                    // without being checked. Each listed type yields two new parameters joined by
                    // AND, the form BETWEEN takes.
                    switch ( ( (TdoWhereRange)_this.right ).From.GetType().Name )
                    {
                        case "String":
                            rangeparam = _this.WhereParameterCollection.NextParamName();
                            rangeparam2 = _this.WhereParameterCollection.NextParamName();
                            right = rangeparam + " AND " + rangeparam2;
                            sqlparam = new SqlParameter( rangeparam, ( (TdoWhereRange)_this.right ).From );
                            sqlparam.SourceColumn = left;
                            _this.WhereParameterCollection.ParameterCollection.Add( sqlparam );
                            sqlparam = new SqlParameter( rangeparam2, ( (TdoWhereRange)_this.right ).To );
                            sqlparam.SourceColumn = left;
                            _this.WhereParameterCollection.ParameterCollection.Add( sqlparam );
                            break;
                        case "Guid":
                            goto case "String";
                        case "Char":
                            goto case "String";
                        case "DateTime":
                            goto case "String";
                        case "TimeStamp":
                            goto case "String";
                        case "Byte":
                            goto case "Int32";
                        case "SByte":
                            goto case "Int32";
                        case "Double":
                            goto case "Int32";
                        case "Decimal":
                            goto case "Int32";
                        case "Single":
                            goto case "Int32";
                        case "UInt16":
                            goto case "Int32";
                        case "UInt32":
                            goto case "Int32";
                        case "UInt64":
                            goto case "Int32";
                        case "Int16":
                            goto case "Int32";
                        case "Int32":
                            rangeparam = _this.WhereParameterCollection.NextParamName();
                            rangeparam2 = _this.WhereParameterCollection.NextParamName();
                            right = rangeparam + " AND " + rangeparam2;
                            sqlparam = new SqlParameter( rangeparam, ParameterValue( ( (TdoWhereRange)_this.right ).From ) );
                            sqlparam.SourceColumn = left;
                            _this.WhereParameterCollection.ParameterCollection.Add( sqlparam );
                            sqlparam = new SqlParameter( rangeparam2, ParameterValue( ( (TdoWhereRange)_this.right ).To ) );
                            sqlparam.SourceColumn = left;
                            _this.WhereParameterCollection.ParameterCollection.Add( sqlparam );
                            break;
                        case "Int64":
                            goto case "Int32";
                    }
                    break;
                default:
                    // Any other right value: a column is handled below, and anything else is
                    // written into the SQL as its ToString text rather than as a parameter.
                    ITdoColumn rightColumn = _this.right as ITdoColumn;
                    if ( rightColumn != null )
                    {
                        // A constant column adds its value as a parameter. When it holds null it
                        // becomes IS or IS NOT NULL, under the same operator rule as DBNull. A
                        // non-constant column is compared column to column by its qualified name.
                        if ( rightColumn.IsConstant )
                        {
                            if ( !rightColumn.IsNull )
                            {
                                right = _this.WhereParameterCollection.NextParamName();
                                sqlparam = new SqlParameter( right, rightColumn.ObjectValue );
                                sqlparam.SourceColumn = left;
                                _this.WhereParameterCollection.ParameterCollection.Add( sqlparam );
                            }
                            else
                            {
                                if ( _this.Operator == SqlOperator.Equal )
                                {
                                    op = (string)new SqlOperatorHelper( SqlOperator.Is );
                                }
                                else if ( _this.Operator == SqlOperator.NotEqual )
                                {
                                    op = (string)new SqlOperatorHelper( SqlOperator.IsNot );
                                }
                                else
                                {
                                    throw new System.Data.InvalidExpressionException( "Operator " + _this.Operator.ToString() + " cannot be applied with NULL values." );
                                }

                                right = "NULL";
                            }
                        }
                        else
                        {
                            right = GetFullColumnName( rightColumn );
                        }
                        break;
                    }
                    else
                    {
                        right = _this.right.ToString();
                    }
                    break;
            }

            // Every rendered node is wrapped in one pair of parentheses around left, operator and
            // right, separated by single spaces.
            return string.Format( "({0} {1} {2})", left, op, right );
        }

        public override string ToString()
        {
            return ToStringExpression();
        }

        /// <summary>
        /// SqlParameter has no SQL type for sbyte and the unsigned integers, so those values are
        /// sent as decimal; any other value is returned as it is.
        /// </summary>
        private static object ParameterValue( object value )
        {
            if ( value is sbyte || value is ushort || value is uint || value is ulong )
            {
                return Convert.ToDecimal( value );
            }
            return value;
        }

        /// <summary>
        /// Resets the collection this node was built with, which clears the parameters that
        /// rendering added; Empty has none to reset. Any other node built over the same collection
        /// sees the reset too.
        /// </summary>
        public void Dispose()
        {
            //Clear parameters... Empty has no collection.

            if ( whereparametercollection != null )
            {
                whereparametercollection.Reset();
            }
        }      
        //Public Methods End 
    }

}
