/*
 * Declares the contracts for a SQL Server data-access layer built on System.Data.SqlClient.
 * Entities (tables and views) expose typed columns, a helper owns the connection and transaction,
 * and stored procedures and table-valued functions complete the set. Entities and stored
 * procedures reach the database through their ITdoHelper property, and the helper in turn lists
 * the tables, views and stored procedures it holds, so the two sides reference each other. Only
 * interfaces and two assembly-internal enums are declared here, so all behaviour lives in
 * implementing classes.
 */
namespace Tdo.Common.Entities
{
    using System;
    using System.CodeDom;
    using System.CodeDom.Compiler;
    using System.Data;
    using System.Data.SqlClient;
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
    using System.Xml;
    using System.Xml.Serialization;
    using Tdo;
    using Tdo.Common.Entities;
    using Tdo.Common.Entities.Tables;
    using Tdo.Common.Entities.Views;
    using Tdo.Common.Helper;
    using Tdo.Common.Programmability;
    using Tdo.Common.TdoSqlExpressionDom;
    using Tdo.Common.TdoTypes;

    /// <summary>
    /// Common contract for tables and views. It extends IDisposable, so an entity can be used in a
    /// using block.
    /// </summary>
    [CLSCompliant(true)]
    public interface ITdoEntity : IDisposable
    {
        int CommandTimeOut { get; set; }
        int LastAffectedRecords { get; }
        string SchemaName { get; set; }
        string EntityName { get; set; }
        string FullEntityName { get; }
        Tdo.Common.TdoTypes.ITdoColumn[] TdoColumns { get; }
        /// <summary>
        /// Settable, so an entity can be moved to another helper and therefore to that helper's
        /// connection and transaction.
        /// </summary>
        Tdo.Common.Helper.ITdoHelper TdoHelper { get; set; }
        /// <summary>
        /// These four events reuse SqlClient delegate types, so handlers written for SqlDataAdapter
        /// and SqlCommand events can be attached unchanged.
        /// </summary>
        event FillErrorEventHandler FillError;
        event SqlRowUpdatedEventHandler RowUpdated;
        event SqlRowUpdatingEventHandler RowUpdating;
        event StatementCompletedEventHandler StatementCompleted;
    }

 
}

namespace Tdo.Common.Entities.Tables
{
    using System;
    using System.CodeDom;
    using System.CodeDom.Compiler;
    using System.Data;
    using System.Data.SqlClient;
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
    using System.Xml;
    using System.Xml.Serialization;
    using Tdo;
    using Tdo.Common.Entities;
    using Tdo.Common.Entities.Tables;
    using Tdo.Common.Entities.Views;
    using Tdo.Common.Helper;
    using Tdo.Common.Programmability;
    using Tdo.Common.TdoSqlExpressionDom;
    using Tdo.Common.TdoTypes;

    /// <summary>
    /// Adds to ITdoEntity the members only a table has: an identity value and edit bracketing.
    /// Listing IDisposable again has no effect, since ITdoEntity already brings it.
    /// </summary>
    [CLSCompliant(true)] public interface ITdoTable : ITdoEntity, IDisposable
    {
        int LastIdentity { get; }
        /// <summary>
        /// BeginEdit, EndEdit and CancelEdit repeat the names on ITdoColumn, so a table and each of
        /// its columns share the same edit calls.
        /// </summary>
        void BeginEdit();
        void EndEdit();
        void CancelEdit();
    }
}

namespace Tdo.Common.Entities.Views
{
    using System;

    /// <summary>
    /// Declares no members of its own. The separate type lets ITdoHelper.TdoViews and
    /// ITdoTableFunction tell views apart from tables, which carry extra identity and edit members.
    /// </summary>
    [CLSCompliant(true)] public interface ITdoView : ITdoEntity, IDisposable
    {
    }
}

namespace Tdo.Common.Helper
{
    using System;
    using System.CodeDom;
    using System.CodeDom.Compiler;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.Sql;
    using System.Data.SqlTypes;
    using System.Resources;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Runtime.Serialization.Formatters.Soap;
    using System.Security.Cryptography;
    using System.Timers;
    using System.Web;
    using System.Web.SessionState;
    using System.Windows.Forms;
    using System.Xml;
    using System.Xml.Serialization;
    using Tdo;
    using Tdo.Common.Entities;
    using Tdo.Common.Entities.Tables;
    using Tdo.Common.Entities.Views;
    using Tdo.Common.Helper;
    using Tdo.Common.Programmability;
    using Tdo.Common.TdoSqlExpressionDom;
    using Tdo.Common.TdoTypes;

    [CLSCompliant(true)]
    public interface ITdoHelper : IDisposable
    {
        string ConnectionString { get; set; }
        void OpenConnection();
        void CloseConnection();
        /// <summary>
        /// The four BeginTransaction overloads cover each combination of optional isolation level
        /// and transaction name, matching SqlConnection.BeginTransaction's overloads. The name
        /// pairs with RollBackTransaction(string).
        /// </summary>
        void BeginTransaction(IsolationLevel isolationLevel, string transactionName);
        void BeginTransaction(IsolationLevel isolationLevel);
        void BeginTransaction();
        void BeginTransaction(string transactionName);
        void CommitTransaction();
        void RollBackTransaction();
        void RollBackTransaction(string transactionName);
        /// <summary>
        /// Both properties are get-only, so callers can read the current SqlTransaction and
        /// SqlConnection but cannot replace them through this interface.
        /// </summary>
        SqlTransaction Transaction { get; }
        SqlConnection Connection { get; }
        int CommandTimeOut { get; set; }
        ITdoTable[] TdoTables { get; }
        ITdoView[] TdoViews { get; }
        ITdoStoredProcedure[] TdoStoredProcedures { get; }
        /// <summary>
        /// Typed as a non-generic Hashtable, so keys and values come back as object and callers
        /// must cast them.
        /// </summary>
        System.Collections.Hashtable SqlCommandAsyncStore { get; }
        /// <summary>
        /// Each CreateCommand overload adds to the previous one, first a CommandType and then a
        /// notification request with its auto-enlist flag. The params array accepts any number of
        /// SqlParameter values, including none.
        /// </summary>
        SqlCommand CreateCommand(string commandText, params SqlParameter[] sqlParameters);
        SqlCommand CreateCommand(string commandText, CommandType commandType, params SqlParameter[] sqlParameters);
        SqlCommand CreateCommand(string commandText, CommandType commandType, SqlNotificationRequest sqlNotificationRequest, bool notificationAutoEnlist, params SqlParameter[] sqlParameters);
        bool AutomaticOpenCloseConnection { get; set; }
        bool AutomaticTransaction { get; set; }
        string ServerVersion { get; }
        void PrepareAutomaticConnection();
        void PrepareAutomaticTransaction();
        void UnPrepareAutomaticConnection();
        void UnPrepareAutomaticTransaction();
        event FillErrorEventHandler FillError;
        event StateChangeEventHandler ConnectionStateChange;
        event SqlInfoMessageEventHandler InfoMessage;
        event SqlRowUpdatedEventHandler RowUpdated;
        event SqlRowUpdatingEventHandler RowUpdating;
        event StatementCompletedEventHandler StatementCompleted;
        /// <summary>
        /// Public, and it has the StatementCompletedEventHandler signature, so it can be attached
        /// directly to a SqlCommand's StatementCompleted event.
        /// </summary>
        void internalStatementCompletedEventHandler(object sender, StatementCompletedEventArgs e);
    }

 
}

namespace Tdo.Common.Programmability
{
    using System;
    using System.CodeDom;
    using System.CodeDom.Compiler;
    using System.Data;
    using System.Data.SqlClient;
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
    using System.Xml;
    using System.Xml.Serialization;
    using Tdo;
    using Tdo.Common.Entities;
    using Tdo.Common.Entities.Tables;
    using Tdo.Common.Entities.Views;
    using Tdo.Common.Helper;
    using Tdo.Common.Programmability;
    using Tdo.Common.TdoSqlExpressionDom;
    using Tdo.Common.TdoTypes;

    /// <summary>
    /// Has no access modifier, so it is internal to the assembly and cannot appear on the public
    /// interfaces here. Members take the values 0, 1 and 2 in order.
    /// </summary>
    enum StoredProcedureAsyncResultType
    {
        NonQuery, 
        Reader, 
        XmlReader
    }

    /// <summary>
    /// Also internal. Reader and XmlReader are 4 and 5 here but 1 and 2 in
    /// StoredProcedureAsyncResultType, so casting the number does not convert one enum to the
    /// other.
    /// </summary>
    enum StoredProcedureSyncResultType
    {
        Scalar, 
        NonQuery, 
        DataTable, 
        DataSet, 
        Reader, 
        XmlReader, 
    }

    /// <summary>
    /// Unlike the entity interfaces, it does not extend IDisposable. Every member is read-only, so
    /// the name and helper cannot be set through this interface.
    /// </summary>
    [CLSCompliant(true)] public interface ITdoStoredProcedure
    {
        ITdoHelper TdoHelper { get; }
        string SchemaName { get; }
        string Name { get; }
        string FullName { get; }
        event StatementCompletedEventHandler StatementCompleted;
    }

    /// <summary>
    /// A table-valued function is treated as a view that also takes parameters.
    /// </summary>
    [CLSCompliant(true)] public interface ITdoTableFunction : ITdoView, ITdoEntity, IDisposable
    {
        SqlParameter[] TableParameters { get; }
        /// <summary>
        /// Takes INullable values, which System.Data.SqlTypes structs such as SqlInt32 implement,
        /// so an argument can carry SQL NULL.
        /// </summary>
        void AssignTableParameters(params INullable[] tableParameters);
    }
}
