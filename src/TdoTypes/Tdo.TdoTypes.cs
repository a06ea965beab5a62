/*
 * Declares the column contracts. ITdoColumn carries DataColumn-style metadata plus edit and
 * modification state, ITdoType<T> adds a strongly typed Value, and memberless interfaces sort
 * columns into numeric and non-blob groups. T must be both INullable and IXmlSerializable, which
 * the System.Data.SqlTypes structs satisfy.
 */
namespace Tdo.Common.TdoTypes
{
    using System;
    using System.Data;
    using System.Data.SqlTypes;
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.Xml.Schema;
    using System.CodeDom;
    using System.CodeDom.Compiler;
    using System.Data.SqlClient;
    using System.Data.Sql;
    using System.Resources;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Runtime.Serialization.Formatters.Soap;
    using System.Security.Cryptography;
    using System.Timers;
    using System.Web;
    using System.Web.SessionState;
    using System.Windows.Forms;
    using System.ComponentModel.Design;
    using Tdo;
    using Tdo.Common.Entities;
    using Tdo.Common.Entities.Tables;
    using Tdo.Common.Entities.Views;
    using Tdo.Common.Helper;
    using Tdo.Common.Programmability;
    using Tdo.Common.TdoSqlExpressionDom;
    using Tdo.Common.TdoTypes;

    [CLSCompliant(true)] public interface ITdoClonableValue<T> where T: INullable, IXmlSerializable
    {
        T ClonedValue();
    }

    [CLSCompliant(true)] public interface ITdoColumn: INullable
    {
        /// <summary>
        /// Apart from ColumnNameForParameter, the properties from here to Unique share their names
        /// and types with System.Data.DataColumn's.
        /// </summary>
        bool AllowDBNull { get; set; }
        bool AutoIncrement { get; set; }
        long AutoIncrementSeed { get; set; }
        long AutoIncrementStep { get; set; }
        string Caption { get; set; }
        string ColumnName { get; set; }
        string ColumnNameForParameter { get; set; }
        int MaxLength { get; set; }
        bool ReadOnly { get; set; }
        /// <summary>
        /// Get-only, so a column's SQL type is decided by its implementing class rather than by
        /// callers.
        /// </summary>
        SqlDbType SqlDbType { get; }
        ITdoEntity TdoEntity { get; set; }
        bool Unique { get; set; }
        void BeginEdit();
        void EndEdit();
        void CancelEdit();
        object ObjectValue { get; set; }
        bool Modified { get; }
        bool IsConstant { get; set; }
    }

    /// <summary>
    /// A column that also returns its value as T and can hand out a copy through ClonedValue.
    /// Listing INullable again adds nothing, since ITdoColumn already brings it.
    /// </summary>
    [CLSCompliant(true)] public interface ITdoType<T>: ITdoColumn, ITdoClonableValue<T>, INullable 
        where T: INullable, IXmlSerializable
    {
        T Value { get; set; }
    }

    /// <summary>
    /// This interface and the three below declare no members and only classify columns. Exact and
    /// approximate numeric columns both derive from ITdoNumericColumn.
    /// </summary>
    [CLSCompliant(true)] public interface ITdoNumericColumn : ITdoColumn
    {
    }

    [CLSCompliant(true)] public interface ITdoExactNumericColumn : ITdoNumericColumn
    {
    }

    [CLSCompliant(true)] public interface ITdoApproximatelNumericColumn : ITdoNumericColumn
    {
    }

    [CLSCompliant(true)] public interface ITdoNoBlobColumn : ITdoColumn
    {
    }
}
