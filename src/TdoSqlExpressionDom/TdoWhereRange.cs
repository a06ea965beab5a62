/*
 * Holds the two bounds of a between range, which TdoInt32's == and != operators turn into Between
 * and NotBetween expressions. The bounds are stored as given, as untyped objects, and exposed
 * read-only; nothing checks their types or that From is not greater than To.
 */
using System;
using System.Data.SqlTypes;
using Tdo.Common.TdoTypes;

namespace Tdo.Common.TdoSqlExpressionDom
{
    /// <summary>
    /// Used with the TdoSqlExpression class. Represents a WHERE statement...between range construct.
    /// </summary>
    [Serializable()]
    [System.CLSCompliant(true)]
    public sealed class TdoWhereRange
    {
		#region Private fields
        /// <summary>
        /// Lower bound, kept as passed; a value type such as 1 is boxed.
        /// </summary>
        private object from;
        private object to;
		#endregion

		#region Constructor
        /// <summary>
        /// Constructor. The parameters must implement ICloneable or be default serializable.
        /// </summary>
        /// <param name="from"></param>
        /// <param name="to"></param>
        public TdoWhereRange(object from, object to) 
        {
            this.from = from; 
            this.to = to;
        }
		#endregion

		#region Properties
        /// <summary>
        /// From value.
        /// </summary>
        public object From
        {
            get { return this.from; }
        }

        /// <summary>
        /// To value.
        /// </summary>
        public object To
        {
            get { return this.to; }
        }
		#endregion
    }
}
