using System;
using Tdo.Common.TdoTypes;


namespace Tdo.Common.TdoSqlExpressionDom
{
    /// <summary>
    /// This class supports the syntax for the range in where operand Between
    /// </summary>
    [Serializable()]
    [System.CLSCompliant(true)]
    public sealed class TdoWhereRange
    {
        private object from;
        private object to;

        public TdoWhereRange(object from, object to)
        {
            this.from = from;
            this.to = to;
        }

        /// <summary>
        /// From range value
        /// </summary>
        public object From
        {
            get{return from;}
        }
 
        /// <summary>
        /// To range value
        /// </summary>
        public object To
        {
            get{return to;}
        }
 
    }
}
