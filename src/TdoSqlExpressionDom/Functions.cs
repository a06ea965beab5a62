namespace Tdo.Common.TdoSqlExpressionDom.TdoFunctionClasses
{
    using System;
    using Tdo.Common.Entities;
    using Tdo.Common.TdoTypes;

    /// <summary>
    /// SQL functions that stand in a select list as constant columns.
    /// </summary>
    [CLSCompliant(true)]
    public static class Functions
    {
        /// <summary>
        /// "TOP n" followed by the column list; no columns give "TOP n *".
        /// </summary>
        public static ITdoColumn Top(int count, params ITdoColumn[] columns)
        {
            TdoString top = new TdoString();
            top.IsConstant = true;
            top.Value = "TOP " + count + " " + TdoEntityBase.FieldsJoinList(columns);
            return top;
        }
    }
}
