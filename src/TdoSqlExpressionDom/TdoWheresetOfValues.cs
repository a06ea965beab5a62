using System;

namespace Tdo.Common.TdoSqlExpressionDom
{
    /// <summary>
    /// Represents an array of Tdo values ultimately to be used in an "IN (Values[n])" SQL binary operation. 
    /// </summary>
    [Serializable, CLSCompliant(true)]
    public sealed class TdoWheresetOfValues
    {
        internal object[] setOfValues;

        /// <summary>
        /// Default ctor.
        /// </summary>
        /// <param name="setOfValues"></param>
        public TdoWheresetOfValues(params object[] setOfValues)
        {
            this.setOfValues = setOfValues;
        }

        /// <summary>
        /// The length of this array of values.
        /// </summary>
        public int Length
        {
            get{ return setOfValues.Length; }
        }
    }
}
