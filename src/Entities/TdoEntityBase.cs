using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Reflection;
using Tdo.Common.TdoTypes;
using Tdo.Common.Helper;
using Tdo.Common.Programmability;
using Tdo.Common.TdoSqlExpressionDom;
using Tdo.Common.TdoSqlExpressionDom.TdoFunctionClasses;
using System.Globalization;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

#pragma warning disable 1591

namespace Tdo.Common.Entities
{
    /// <summary>
    /// Binary serialization skips the fields marked NonSerialized (site, helper, columns,
    /// connection, parameter collection); OnDeserializedMethod recreates only the parameter
    /// collection, so TdoHelper must be assigned again after deserialization before any query runs.
    /// </summary>
    [CLSCompliant(true),
    Browsable(true),
    DataObject,
    DefaultProperty("EntityName"),
    DesignTimeVisible(false),
    ToolboxItem(false),
    Serializable]
    public class TdoEntityBase : IComponent, ITdoEntity
    {
        #region Fields

        /// <summary>
        /// Backing store for the IComponent Site property, kept out of binary serialization.
        /// </summary>
        [NonSerialized()]
        private ISite iSite;

        /// <summary>
        /// Timeout in seconds, copied onto the select, scalar, XML and adapter-generated commands
        /// as they are built; a change affects only commands created afterwards.
        /// </summary>
        [XmlIgnore]
        protected int pCommandTimeOut;

        /// <summary>
        /// Supplies command creation, automatic connection and transaction handling, and the async
        /// command store; it is set only through the TdoHelper property, which also copies its
        /// connection.
        /// </summary>
        [NonSerialized()]
        [XmlIgnore]
        private ITdoHelper pTdoHelper;

        /// <summary>
        /// Column descriptors of this entity. Nothing in this class assigns them; FillDataRow
        /// matches them by name, SelectFirstRow fills them by position and SelectIdentity scans
        /// them for the auto-increment column.
        /// </summary>
        [NonSerialized()]
        [XmlIgnore]
        protected ITdoColumn[] pTdoColumns;

        /// <summary>
        /// Schema part of the names produced by FullEntityName and FullSelectEntityName; an empty
        /// value leaves a leading dot, e.g. ".Orders".
        /// </summary>
        [XmlIgnore]
        protected string pSchemaName;
        [XmlIgnore]
        protected string pEntityName;

        /// <summary>
        /// Copy of the helper's connection taken when TdoHelper is assigned; used here only by
        /// LastAffectedRecords.
        /// </summary>
        [NonSerialized()]
        [XmlIgnore]
        protected SqlConnection pSqlConnection;

        [XmlIgnore]
        protected int pLastaffectedrecords;

        /// <summary>
        /// Parameters waiting for the next query; every query path in this class copies them onto
        /// its command and then calls Reset, so each queued set serves one statement.
        /// </summary>
        [NonSerialized()]
        [XmlIgnore]
        internal TdoParameterCollection pTdoParameterCollection;

        #endregion
        #region Constructors

        /// <summary>
        /// TdoHelper is virtual, so a derived override can supply the timeout here; otherwise the
        /// backing field is still null at this point and the 60-second default applies.
        /// </summary>
        public TdoEntityBase()
        {
            pTdoParameterCollection = new TdoParameterCollection();
            if (TdoHelper != null) {
                pCommandTimeOut = TdoHelper.CommandTimeOut;
            } else {
                pCommandTimeOut = 60;
            }
            // Empty names make FullEntityName return "." until SchemaName and EntityName are set.
            pSchemaName = String.Empty;
            pEntityName = String.Empty;
        }

        #endregion
        #region Public Properties

        /// <summary>
        /// Seconds passed to SqlCommand.CommandTimeout on commands built after the change.
        /// </summary>
        [XmlIgnore()]
        [Browsable(false)]
        public virtual int CommandTimeOut
        {
            get { return pCommandTimeOut; }
            set { pCommandTimeOut = value; }
        }

        [XmlIgnore()]
        [Browsable(false)]
        public virtual ITdoColumn[] TdoColumns
        {
            // Returns the array itself, so callers can change the column objects the entity holds.
            get { return pTdoColumns; }
        }

        [Browsable(false)]
        [XmlIgnore]
        public virtual ITdoHelper TdoHelper
        {
            get { return pTdoHelper; }
            // value.Connection is read at once, so assigning null throws NullReferenceException,
            // and a connection swapped on the helper later is not seen by LastAffectedRecords.
            set
            {
                pTdoHelper = value;
                pSqlConnection = value.Connection;
            }
        }
        
        [Browsable(false)]
        [XmlIgnore]
        protected TdoParameterCollection TdoParameterCollection
        {
            get { return pTdoParameterCollection; }
            set { pTdoParameterCollection = value; }
        }

        /// <summary>
        /// Stored as an XML attribute, one of the few members that survive XML serialization, the
        /// rest being XmlIgnore.
        /// </summary>
        [Browsable(false)]
        [XmlAttribute]
        public string SchemaName
        {
            get { return pSchemaName; }
            set { pSchemaName = value; }
        }

        /// <summary>
        /// Table or view name; it also prefixes each column in ColumnNamesOrValues and names the
        /// DataTable built by SelectDataTable.
        /// </summary>
        [Browsable(false)]
        [XmlAttribute]
        public string EntityName
        {
            get { return pEntityName; }
            set { pEntityName = value; }
        }

        [Browsable(false)]
        public string FullEntityName
        {
            // Used by SelectIdentity, while the other selects use the virtual
            // FullSelectEntityName; e.g. schema "dbo" and entity "Orders" give "dbo.Orders".
            get { return (pSchemaName + "." + pEntityName); }
        }

        [Browsable(false),
        XmlIgnore]
        public int LastAffectedRecords
        {
            // On -1 this runs "select @@rowcount" on the stored connection inside the helper's
            // current transaction and caches the result; @@rowcount reports the previous statement
            // on that connection, so the value depends on what ran there last.
            get
            {
                if (this.pLastaffectedrecords != -1)
                {
                    return this.pLastaffectedrecords;
                }
                SqlCommand command = new SqlCommand("select @@rowcount", this.pSqlConnection, this.TdoHelper.Transaction);
                this.pLastaffectedrecords = Convert.ToInt32(command.ExecuteScalar());
                return this.pLastaffectedrecords;
            }
        }

        #endregion Public Properties

        #region Internal Helper Methods
        
        /// <summary>
        /// Builds the SELECT column list. An empty array gives "Orders.*" for entity Orders, and
        /// just "*" when EntityName is empty because ".*" loses its leading dot. Columns are joined
        /// with commas and each one may carry a bracketed alias, e.g. column Id captioned Key on
        /// entity Orders yields "Orders.Id as [Key] ".
        /// </summary>
        internal string ColumnNamesOrValues(ITdoColumn[] columns)
        {
            String retvalue = string.Empty;
            if (columns.Length == 0)
            {
                return (EntityName + ".*").TrimStart(new char[] { '.' });
            }
            foreach (ITdoColumn col in columns)
            {
                if (col.IsConstant)
                {
                    // The constant's ToString text goes straight into the SQL, so it must already
                    // be valid SQL as written, e.g. a quoted string literal.
                    retvalue += col.ObjectValue.ToString()
                        + (!String.IsNullOrEmpty(col.Caption) ? " as [" + col.Caption + "] " : String.Empty)
                        + ",";
                }
                else
                {
                    // Qualified with the owning entity's name only, not its schema, so a column of
                    // another entity refers to that entity by its bare name in the statement.
                    retvalue += col.TdoEntity.EntityName
                        + (!String.IsNullOrEmpty(col.TdoEntity.EntityName) ? "." : String.Empty)
                        + (String.IsNullOrEmpty(col.Caption) ? col.ColumnName : col.ColumnName + " as [" + col.Caption + "] ")
                        + ",";
                }
            }
            // Trim strips commas at both ends, which removes the separator left after the last
            // column.
            return retvalue.Trim(new char[] { ',' });
        }

        /// <summary>
        /// Same list as ColumnNamesOrValues for non-empty input, built with a StringBuilder and
        /// static; it differs in that an empty result, such as from zero columns, becomes a plain
        /// "*" rather than "Entity.*".
        /// </summary>
        internal static string FieldsJoinList(ITdoColumn[] columns)
        {
            System.Text.StringBuilder fieldslist = new System.Text.StringBuilder();
            for (var i = 0; i < columns.Length; i++)
            {
                var col = columns[i];
                if (col.IsConstant)
                {
                    fieldslist.Append(col.ObjectValue.ToString());
                    if (!String.IsNullOrEmpty(col.Caption))
                    {
                        fieldslist.Append(" as [" + col.Caption + "] ");
                    }
                }
                else
                {
                    fieldslist.Append(col.TdoEntity.EntityName);
                    if (!String.IsNullOrEmpty(col.TdoEntity.EntityName))
                    {
                        fieldslist.Append(".");
                    }
                    fieldslist.Append(String.IsNullOrEmpty(col.Caption) ?
                        col.ColumnName : col.ColumnName + " as [" + col.Caption + "] ");
                }
                fieldslist.Append(",");
            }
            var retvalue = fieldslist.ToString().Trim(new char[] { ',' });
            if (String.IsNullOrEmpty(retvalue))
            {
                retvalue = "*";
            }
            return retvalue;
        }

        #endregion

        #region Non Async General Select Methods
        #region Internal Protected Methods

        /// <summary>
        /// Runs the select, fills a new DataTable and hands back the adapter.
        /// MissingSchemaAction.AddWithKey loads primary key information during Fill, which
        /// SqlCommandBuilder needs to produce update and delete commands. Queued parameters are
        /// reset once they are on the command, and the automatic connection released after the fill,
        /// even one that fails.
        /// </summary>
        private DataTable SelectDataTable(string clauses, out SqlDataAdapter dataAdapter,
            SqlTransaction transaction, bool generateCommands, params ITdoColumn[] fields)
        {
            string whatfields = ColumnNamesOrValues(fields);
            string sqlSelectCommand = ("SELECT " + whatfields
                + " FROM " + FullSelectEntityName() + clauses);

            // The command starts with no parameters; the queued ones are added a few steps later,
            // once the automatic connection is prepared.
            SqlCommand dataCommand = TdoHelper.CreateCommand(sqlSelectCommand, new SqlParameter[0]);
            TdoHelper.PrepareAutomaticConnection();
            dataCommand.CommandTimeout = pCommandTimeOut;
            // Two handlers are attached: one raises this entity's StatementCompleted event, the
            // other is the helper's own handler.
            dataCommand.StatementCompleted +=
                new StatementCompletedEventHandler(internalTdoCommandStatementCompleted);
            dataCommand.StatementCompleted +=
                new StatementCompletedEventHandler(TdoHelper.internalStatementCompletedEventHandler);
            dataCommand.Parameters.AddRange(this.pTdoParameterCollection.ParameterCollection.ToArray());
            // Reset is safe to call here because the parameters were already copied onto the
            // command.
            this.TdoParameterCollection.Reset();
            SqlDataAdapter localDataAdapter = new SqlDataAdapter(dataCommand);
            // Adapter events are routed to FillError, RowUpdated and RowUpdating on this entity,
            // so subscribers see them without holding the adapter.
            localDataAdapter.FillError += new FillErrorEventHandler(internalFillErrorEventHandler);
            localDataAdapter.RowUpdated += new SqlRowUpdatedEventHandler(this.internalRowUpdatedEventHandler);
            localDataAdapter.RowUpdating += new SqlRowUpdatingEventHandler(this.internalRowUpdatingEventHandler);
            // The table is named after EntityName and uses the invariant culture for comparisons
            // and formatting.
            DataTable localDataTable = new DataTable(EntityName);
            localDataTable.Locale = System.Globalization.CultureInfo.InvariantCulture;
            if (generateCommands)
            {
                // Bracket quoting makes the builder write identifiers as [Name] in the commands it
                // generates.
                SqlCommandBuilder localCommandBuilder = new SqlCommandBuilder(localDataAdapter);
                localCommandBuilder.QuotePrefix = "[";
                localCommandBuilder.QuoteSuffix = "]";
                // Cleared first so a command the builder cannot produce is left null instead of
                // keeping an older one.
                localDataAdapter.InsertCommand = null;
                localDataAdapter.UpdateCommand = null;
                localDataAdapter.DeleteCommand = null;
                // SqlCommandBuilder throws when it cannot generate a command, for example update
                // or delete on a result without key columns; each kind is tried on its own so one
                // failure does not block the others.
                try
                {
                    localDataAdapter.InsertCommand = localCommandBuilder.GetInsertCommand();
                    // Generated commands join the given transaction and get the entity timeout, so
                    // a later adapter Update runs inside the same transaction.
                    localDataAdapter.InsertCommand.Transaction = transaction;
                    localDataAdapter.InsertCommand.CommandTimeout = pCommandTimeOut;
                }
                catch
                {
                    localDataAdapter.InsertCommand = null;
                }
                try
                {
                    localDataAdapter.UpdateCommand = localCommandBuilder.GetUpdateCommand();
                    localDataAdapter.UpdateCommand.Transaction = transaction;
                    localDataAdapter.UpdateCommand.CommandTimeout = pCommandTimeOut;
                }
                catch
                {
                    localDataAdapter.UpdateCommand = null;
                }
                try
                {
                    localDataAdapter.DeleteCommand = localCommandBuilder.GetDeleteCommand();
                    localDataAdapter.DeleteCommand.Transaction = transaction;
                    localDataAdapter.DeleteCommand.CommandTimeout = pCommandTimeOut;
                }
                catch
                {
                    localDataAdapter.DeleteCommand = null;
                }
            }
            // BeginLoadData suspends notifications, index maintenance and constraints while rows
            // are loaded, and EndLoadData turns them back on.
            localDataTable.BeginLoadData();
            localDataAdapter.MissingSchemaAction = MissingSchemaAction.AddWithKey;
            try
            {
                localDataAdapter.Fill(localDataTable);
            }
            finally
            {
                TdoHelper.UnPrepareAutomaticConnection();
            }
            localDataTable.EndLoadData();
            // Returned through the out parameter so the caller can later push DataTable changes
            // with adapter Update.
            dataAdapter = localDataAdapter;
            
            return localDataTable;
        }

        /// <summary>
        /// Creates a row with destinationTable.NewRow and fills it from the entity columns whose
        /// names exist in the table; the row is not added to the table, so the caller must add it.
        /// Columns missing from the table are skipped.
        /// </summary>
        public virtual DataRow FillDataRow(DataTable destinationTable)
        {
            DataRow retvalue = destinationTable.NewRow();
            foreach (ITdoColumn currcolumn in this.pTdoColumns)
            {
                if (destinationTable.Columns.Contains(currcolumn.ColumnName))
                {
                    object currvalue = currcolumn.ObjectValue;
                    Type currtype = currvalue.GetType();
                    object pushvalue = DBNull.Value;
                    if (!currcolumn.IsNull)
                    {
                        // SqlTypes structs are unwrapped through their Value property, e.g.
                        // SqlInt32 5 becomes int 5; Value throws on a null SqlType, which is why
                        // IsNull is tested first.
                        if (currtype.Namespace == "System.Data.SqlTypes")
                        {
                            pushvalue = currvalue.GetType().InvokeMember("Value",
                                System.Reflection.BindingFlags.GetProperty, null, currvalue, null);
                        }
                        else if (currvalue != DBNull.Value)
                        {
                            pushvalue = currvalue;
                        }
                    }
                    // Null columns, and plain values equal to DBNull.Value, are written as
                    // DBNull.Value.
                    retvalue[currcolumn.ColumnName] = pushvalue;
                }
            }
            return retvalue;
        }
        #endregion
        #region Public Exists Method
        
        /// <summary>
        /// Selects with an empty column list, which gives "Entity.*", and
        /// CommandBehavior.SingleRow, and reports whether one row came back; clauses must carry the
        /// WHERE text. The reader is closed before the finally block releases the automatic
        /// transaction and connection.
        /// </summary>
        public virtual bool Exists(string clauses)
        {
            try
            {
                TdoHelper.PrepareAutomaticConnection();
                SqlDataReader Reader = SelectDataReader(clauses, CommandBehavior.SingleRow, new ITdoColumn[] { });
                if (!Reader.Read()) {
                    Reader.Close();
                    return false;
                }
                Reader.Close();
                return true;
            }
            finally
            {
                TdoHelper.UnPrepareAutomaticTransaction();
                TdoHelper.UnPrepareAutomaticConnection();
            }
        }
        #endregion

        #region Public DataReader Methods
        
        /// <summary>
        /// Runs with CommandBehavior.Default.
        /// </summary>
        public virtual SqlDataReader SelectDataReader(string clauses,
            params ITdoColumn[] fields) {
            return this.SelectDataReader(clauses, System.Data.CommandBehavior.Default, fields);
        }

        /// <summary>
        /// Converts the columns to a column list and goes to the private string-based overload that
        /// builds and runs the command.
        /// </summary>
        public virtual SqlDataReader SelectDataReader(string clauses, System.Data.CommandBehavior commandBehavior,
            params ITdoColumn[] fields) {
            return SelectDataReader(clauses, ColumnNamesOrValues(fields), commandBehavior);
        }
        #endregion
        #endregion

        #region Async DataReader Methods
        
        /// <summary>
        /// Same statement as the synchronous reader, started with BeginExecuteReader; on .NET 2.0
        /// the connection string must enable asynchronous processing. The command is stored under
        /// the state object's GUID before it starts, so the End method can find it. The completion
        /// callback passed to SqlClient is internalAsyncCommandTerminated, and the caller's
        /// callback and state travel inside the TdoStateObject tagged "SelectDataReader", the tag
        /// that internalEndAsyncCommand switches on. The returned IAsyncResult therefore carries
        /// the TdoStateObject, not the caller's state.
        /// </summary>
        private IAsyncResult BeginSelectDataReader(AsyncCallback callBack, object stateObject, CommandBehavior commandBehavior,
            string clauses, string fields)
        {
            string sqlSelectCommand = string.Empty;
            sqlSelectCommand = "select " + fields + " from " + FullSelectEntityName() + " ";

            sqlSelectCommand += " " + clauses;
            SqlCommand selCommand = TdoHelper.CreateCommand(sqlSelectCommand, new SqlParameter[0]);
            TdoHelper.PrepareAutomaticConnection();
            selCommand.CommandTimeout = pCommandTimeOut;
            selCommand.StatementCompleted +=
                new StatementCompletedEventHandler(internalTdoCommandStatementCompleted);
            selCommand.StatementCompleted +=
                new StatementCompletedEventHandler(TdoHelper.internalStatementCompletedEventHandler);
            selCommand.Parameters.AddRange(this.TdoParameterCollection.ParameterCollection.ToArray());
            this.TdoParameterCollection.Reset();

            AsyncCallback tdocallback;
            TdoStateObject asyncTdoState;

            tdocallback = new AsyncCallback(internalAsyncCommandTerminated);
            asyncTdoState = new TdoStateObject(callBack, stateObject, "SelectDataReader");
            TdoHelper.SqlCommandAsyncStore.Add(asyncTdoState.AsyncCommandUniqueIdentifier, selCommand);

            return selCommand.BeginExecuteReader(tdocallback, asyncTdoState, commandBehavior);
        }
        /// <summary>
        /// Runs when the async command finishes and calls the caller's callback with a
        /// TdoAsyncResult carrying the caller's own state object; the automatic transaction and
        /// connection stay in use until the End method has read the result. The wrapper also carries the result Begin returned, so End methods
        /// take either one.
        /// </summary>
        internal void internalAsyncCommandTerminated(IAsyncResult asyncResult) {
            TdoStateObject tdoState = asyncResult.AsyncState as TdoStateObject;
            if (tdoState == null) {
                // Reached only when the completed operation was not started with a TdoStateObject
                // as its state.
                throw new System.InvalidProgramException("Tdo Internal Error in internalAsyncCommandTerminated. Cannot retrieve TdoStateObject. Please report this error at Tdo Staff.");
            }

            if (tdoState.callBack != null) {
                TdoAsyncResult asyncOperation = new TdoAsyncResult();
                asyncOperation.pAsyncState = tdoState.StateObject;
                asyncOperation.pAsyncWaitHandle = asyncResult.AsyncWaitHandle;
                asyncOperation.pCompletedSynchronously = asyncResult.CompletedSynchronously;
                asyncOperation.pIsCompleted = asyncResult.IsCompleted;
                asyncOperation.pInnerAsyncResult = asyncResult;
                tdoState.callBack(asyncOperation);
            }
        }

        /// <summary>
        /// Uses the empty expression, converted to string, as the clause text.
        /// </summary>
        public virtual IAsyncResult BeginSelectDataReader(AsyncCallback callBack, object stateObject, CommandBehavior commandBehavior,
           params ITdoColumn[] fields)
        {
            return this.BeginSelectDataReader(callBack, stateObject, commandBehavior,
                (string)TdoSqlExpression.Empty, fields);
        }
        /// <summary>
        /// No callback or state, so completion only releases the automatic connection and
        /// transaction.
        /// </summary>
        public virtual IAsyncResult BeginSelectDataReader(CommandBehavior commandBehavior,
           params ITdoColumn[] fields) {
            return this.BeginSelectDataReader(null, null, commandBehavior, 
                (string)TdoSqlExpression.Empty, fields);
        }

        /// <summary>
        /// Goes through the callback overload below and ends with CommandBehavior.Default and no
        /// clauses.
        /// </summary>
        public virtual IAsyncResult BeginSelectDataReader(params ITdoColumn[] fields) {
            return this.BeginSelectDataReader(null, null, (string)TdoSqlExpression.Empty, fields);
        }
        public virtual IAsyncResult BeginSelectDataReader(AsyncCallback callBack, object stateObject, params ITdoColumn[] fields)
        {
            return this.BeginSelectDataReader(callBack, stateObject, (string)TdoSqlExpression.Empty, fields);
        }
        public virtual IAsyncResult BeginSelectDataReader(CommandBehavior commandBehavior, string clauses, 
            params ITdoColumn[] fields) {
            return BeginSelectDataReader(null, null, commandBehavior, clauses, fields);
        }
        /// <summary>
        /// Turns the columns into the column list and calls the private overload that takes the
        /// list as a string.
        /// </summary>
        public virtual IAsyncResult BeginSelectDataReader(AsyncCallback callBack, object stateObject, CommandBehavior commandBehavior,
            string clauses, params ITdoColumn[] fields)
        {
            return BeginSelectDataReader(callBack, stateObject, 
                commandBehavior, clauses, ColumnNamesOrValues(fields));
        }
        public virtual IAsyncResult BeginSelectDataReader(string clauses,
            params ITdoColumn[] fields) {
            return this.BeginSelectDataReader(
                null, null, clauses, fields);
        }
        /// <summary>
        /// Fills in CommandBehavior.Default; the other clause-taking overloads end up here or in
        /// the overload above.
        /// </summary>
        public virtual IAsyncResult BeginSelectDataReader(AsyncCallback callBack, object stateObject, string clauses,
            params ITdoColumn[] fields)
        {
            return this.BeginSelectDataReader(
                callBack, stateObject, System.Data.CommandBehavior.Default, clauses, fields);
        }
        
        #region EndAsync Methods

        /// <summary>
        /// Valid only for results from BeginSelectDataReader; a result from BeginSelectXmlReader
        /// produces an XmlReader and this cast then throws InvalidCastException.
        /// </summary>
        public SqlDataReader EndSelectDataReader(IAsyncResult asyncResult) {
            return (SqlDataReader)this.internalEndAsyncCommand(asyncResult);
        }
        /// <summary>
        /// Counterpart of BeginSelectXmlReader; the cast fails for results started by reader
        /// selects.
        /// </summary>
        public System.Xml.XmlReader EndSelectXmlReader(IAsyncResult asyncResult)
        {
            return (XmlReader)this.internalEndAsyncCommand(asyncResult);
        }
        /// <summary>
        /// Checks the async result, finds its command by GUID and finishes it with the End call
        /// that matches the stored method name. The store entry is removed in finally, so a second
        /// End on the same result, or one made after a failed End, throws
        /// InvalidOperationException.
        /// </summary>
        internal object internalEndAsyncCommand(IAsyncResult asyncResult)
        {
            #region Pre-conditions Asserts
            if (asyncResult == null) {
                throw new System.ArgumentNullException("asyncResult", "value cannot be null");
            }
            // A result handed to the caller's callback stands for the one Begin returned.
            if (asyncResult is TdoAsyncResult) {
                asyncResult = ((TdoAsyncResult)asyncResult).pInnerAsyncResult;
            }

            TdoStateObject tdoState = asyncResult.AsyncState as TdoStateObject;
            if (tdoState == null) {
                throw new System.InvalidCastException("asyncResult is not the same returned object from Begin method.");
            }
            string methodName = tdoState.MethodName;
            Guid asyncCommandIdentifier = tdoState.AsyncCommandUniqueIdentifier;

            // A missing GUID means either no Begin call made this result or End has already been
            // called for it.
            if (!TdoHelper.SqlCommandAsyncStore.Contains(asyncCommandIdentifier))
            {
                throw new System.InvalidOperationException(
                    String.Format("Begin{0} must be invoked first of End{0} or End{0} was invoked more then once.", methodName));
            }            

            // An entry that is not a SqlCommand gives null here and is reported as a foreign
            // result.
            SqlCommand cmd = TdoHelper.SqlCommandAsyncStore[asyncCommandIdentifier] as SqlCommand;
            if (cmd == null) {
                throw new System.InvalidCastException(
                    String.Format("asyncResult is not the same returned object from Begin{0}.", methodName));
            }
            #endregion

            try
            {
                switch (methodName)
                {
                    case "SelectDataReader":
                        {
                            return cmd.EndExecuteReader(asyncResult);
                        }
                    case "SelectXmlReader":
                        {
                            return cmd.EndExecuteXmlReader(asyncResult);
                        }
                    // Insert, Update and Delete tags are accepted as well; Update and Delete
                    // return the affected-row count and release the automatic transaction and
                    // connection here.
                    case "Insert":
                        {
                            return cmd.EndExecuteReader(asyncResult);
                        }
                    case "Update":
                    case "Delete":
                        try
                        {
                            return cmd.EndExecuteNonQuery(asyncResult);
                        }
                        finally
                        {
                            this.TdoHelper.UnPrepareAutomaticTransaction();
                            this.TdoHelper.UnPrepareAutomaticConnection();
                        }
                    default:
                        throw new ArgumentException(string.Format("Invalid method name ({0})", methodName));
                }
            }
            finally
            {
                TdoHelper.SqlCommandAsyncStore.Remove(asyncCommandIdentifier);
            }
        }
        #endregion
        #endregion General Select Methods
        #region SelectScalar Methods
        
        /// <summary>
        /// Runs with empty clause text, so the scalar comes from the first row SQL Server returns.
        /// </summary>
        public virtual object SelectScalar(
            params ITdoColumn[] fields) {
            return this.SelectScalar(string.Empty, fields);
        }
        public virtual object SelectScalar(string clauses,
            params ITdoColumn[] fields)
        {
            string whatfields = ColumnNamesOrValues(fields);
            string sqlSelectCommand = string.Empty;
            sqlSelectCommand = "select " + whatfields + " from " + FullSelectEntityName() + " ";

            sqlSelectCommand += " " + clauses;
            // Automatic connection and transaction are prepared before the command is created and
            // run, and released once it has run.
            this.TdoHelper.PrepareAutomaticConnection();
            this.TdoHelper.PrepareAutomaticTransaction();
            SqlCommand SelCommand = TdoHelper.CreateCommand(sqlSelectCommand, new SqlParameter[0]);
            SelCommand.CommandTimeout = pCommandTimeOut;
            SelCommand.StatementCompleted +=
                new StatementCompletedEventHandler(internalTdoCommandStatementCompleted);
            SelCommand.StatementCompleted +=
                new StatementCompletedEventHandler(TdoHelper.internalStatementCompletedEventHandler);
            SelCommand.Parameters.AddRange(this.TdoParameterCollection.ParameterCollection.ToArray());
            // Reset is safe to call here because the parameters were already copied onto the
            // command.
            this.TdoParameterCollection.Reset();
            try
            {
                return SelCommand.ExecuteScalar();
            }
            finally
            {
                this.TdoHelper.UnPrepareAutomaticTransaction();
                this.TdoHelper.UnPrepareAutomaticConnection();
            }
        }
        #endregion
        #region Specific Select Implementation Methods
        
        /// <summary>
        /// Builds the same text as SelectScalar and returns the open reader; the connection stays
        /// in use until the reader is closed, and CommandBehavior.CloseConnection can be passed to
        /// close it together with the reader.
        /// </summary>
        private SqlDataReader SelectDataReader(string clauses, string fields, CommandBehavior commandBehavior)
        {
            string sqlSelectCommand = string.Empty;
            sqlSelectCommand = "select " + fields + " from " + FullSelectEntityName() + " ";
            
            sqlSelectCommand += " " + clauses;
            this.TdoHelper.PrepareAutomaticConnection();
            this.TdoHelper.PrepareAutomaticTransaction();
            SqlCommand SelCommand = TdoHelper.CreateCommand(sqlSelectCommand, new SqlParameter[0]);
            SelCommand.CommandTimeout = pCommandTimeOut;
            SelCommand.StatementCompleted +=
                new StatementCompletedEventHandler(internalTdoCommandStatementCompleted);
            SelCommand.StatementCompleted +=
                new StatementCompletedEventHandler(TdoHelper.internalStatementCompletedEventHandler);
            SelCommand.Parameters.AddRange(this.TdoParameterCollection.ParameterCollection.ToArray());
            this.TdoParameterCollection.Reset();
            return SelCommand.ExecuteReader(commandBehavior);
        }
        /// <summary>
        /// No clauses and CommandBehavior.Default.
        /// </summary>
        public virtual SqlDataReader SelectDataReader(
            params ITdoColumn[] fields) {
            return this.SelectDataReader((string)TdoSqlExpression.Empty, CommandBehavior.Default, fields);
        }
        public virtual SqlDataReader SelectDataReader(
            System.Data.CommandBehavior commandBehavior, params ITdoColumn[] fields) {
            return this.SelectDataReader((string)TdoSqlExpression.Empty, commandBehavior, fields);
        }
        /// <summary>
        /// Asks for generated commands because the adapter is returned, and gives them the helper's
        /// current transaction.
        /// </summary>
        public virtual DataTable SelectDataTable(out SqlDataAdapter dataAdapter,
            params ITdoColumn[] fields) {
            return SelectDataTable((string)TdoSqlExpression.Empty, out dataAdapter, pTdoHelper.Transaction, true,
                fields);
        }
        /// <summary>
        /// Forwards to the clause overload that does not generate commands.
        /// </summary>
        public virtual DataTable SelectDataTable(params ITdoColumn[] fields) {
            return SelectDataTable((string)TdoSqlExpression.Empty, fields);
        }
        public virtual DataTable SelectDataTable(string clauses, out SqlDataAdapter dataAdapter,
            params ITdoColumn[] fields) {
            return SelectDataTable(clauses, out dataAdapter, pTdoHelper.Transaction, true, fields);
        }
        /// <summary>
        /// Commands are not generated here, and the adapter is dropped because the caller cannot
        /// use it.
        /// </summary>
        public virtual DataTable SelectDataTable(string clauses,
            params ITdoColumn[] fields) {
            SqlDataAdapter dataAdapter;
            return SelectDataTable(clauses, out dataAdapter, pTdoHelper.Transaction, false, fields);
        }

        /// <summary>
        /// Select first row and load it to the current object
        /// </summary>
        /// <param name="clauses"></param>
        /// <returns></returns>
        public virtual bool SelectFirstRow(string clauses)
        {
            // The column list comes from Functions.Top with one and no columns. Values of the
            // first row are copied by position into pTdoColumns, so the result's column order must
            // match pTdoColumns, e.g. columns Id and Name with row (7, "A") set Id to 7 and Name
            // to "A". DBNull values are copied as they are.
            DataTable dt = this.SelectDataTable(clauses, Functions.Top(1, new ITdoColumn[0]));
            if (dt.Rows.Count > 0)
            {
                int columnIndex = 0;
                foreach (ITdoColumn col in pTdoColumns)
                {
                    col.ObjectValue = dt.Rows[0][columnIndex++];
                }
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Select the last value of an identity column
        /// </summary>
        public virtual SqlInt32 SelectIdentity(string clauses)
        {
            // Uses the first AutoIncrement column found in pTdoColumns and reads it with
            // ExecuteScalar, so the clauses alone decide which row's value comes back, for example
            // through an ORDER BY. The FROM target is FullEntityName, which overrides of
            // FullSelectEntityName do not affect.
            string whatfields = "";
            ITdoColumn identityColumn = null;
            foreach (ITdoColumn col in this.pTdoColumns)
            {
                if (col.AutoIncrement)
                {
                    identityColumn = col;
                    break;
                }
            }
            if (identityColumn == null)
            {
                throw new System.InvalidOperationException(String.Format("No Identity column found in {0} Entity", this.pTdoColumns[0].TdoEntity.EntityName));
            }
            whatfields = identityColumn.ColumnName;
            string sqlSelectCommand = string.Empty;
            sqlSelectCommand = ("select " + whatfields
                + " from " + FullEntityName + " ");
            
            sqlSelectCommand += " " + clauses;
            SqlCommand identityCommand = TdoHelper.CreateCommand(sqlSelectCommand, new SqlParameter[0]);
            this.TdoHelper.PrepareAutomaticConnection();
            identityCommand.Parameters.AddRange(this.TdoParameterCollection.ParameterCollection.ToArray());
            this.TdoParameterCollection.Reset();
            identityCommand.StatementCompleted +=
                new StatementCompletedEventHandler(internalTdoCommandStatementCompleted);
            identityCommand.StatementCompleted +=
                new StatementCompletedEventHandler(TdoHelper.internalStatementCompletedEventHandler);
            object result;
            try
            {
                result = identityCommand.ExecuteScalar();
            }
            finally
            {
                TdoHelper.UnPrepareAutomaticConnection();
            }
            // No rows gives null and a NULL value gives DBNull; both map to SqlInt32.Null.
            if (result == null) {
                return SqlInt32.Null;
            }

            if (result == DBNull.Value) {
                return SqlInt32.Null;
            }

            // Convert.ToInt32 throws OverflowException for a bigint value beyond the Int32 range;
            // otherwise the int converts implicitly to SqlInt32.
            return Convert.ToInt32(result);
        }

        #region XML Select
        /// <summary>
        /// forXmlClause is appended after the clauses, and ExecuteXmlReader expects an XML result,
        /// so it should be a FOR XML clause such as "for xml auto".
        /// </summary>
        public virtual System.Xml.XmlReader SelectXmlReader(string clauses,
            string forXmlClause, params ITdoColumn[] fields) {
            return this.SelectXmlReader(clauses, forXmlClause, ColumnNamesOrValues(fields));
        }

        /// <summary>
        /// Converts the columns to a column list for the private async overload.
        /// </summary>
        public virtual IAsyncResult BeginSelectXmlReader(AsyncCallback callBack, object stateObject, string clauses,
            string forXmlClause, params ITdoColumn[] fields)
        {
            return this.BeginSelectXmlReader(
                callBack, stateObject, clauses, forXmlClause, ColumnNamesOrValues(fields));
        }
        public virtual IAsyncResult BeginSelectXmlReader(AsyncCallback callBack, object stateObject, string forXmlClause,
            params ITdoColumn[] fields) {
            return this.BeginSelectXmlReader(callBack, stateObject,
                (string)TdoSqlExpression.Empty, forXmlClause, fields);
        }
        /// <summary>
        /// Mirrors BeginSelectDataReader, but tags the state "SelectXmlReader" so
        /// EndSelectXmlReader finishes it with EndExecuteXmlReader; no CommandBehavior is taken.
        /// </summary>
        private IAsyncResult BeginSelectXmlReader(AsyncCallback callBack, object stateObject, string clauses,
            string forXmlClause, string fields)
        {
            string sqlSelectCommand = string.Empty;
            sqlSelectCommand = "select " + fields + " from " + FullSelectEntityName() + " ";
            
            sqlSelectCommand += " " + clauses;
            sqlSelectCommand += " " + forXmlClause;
            SqlCommand selCommand = TdoHelper.CreateCommand(sqlSelectCommand, new SqlParameter[0]);
            TdoHelper.PrepareAutomaticConnection();
            selCommand.CommandTimeout = pCommandTimeOut;
            selCommand.StatementCompleted +=
                new StatementCompletedEventHandler(internalTdoCommandStatementCompleted);
            selCommand.StatementCompleted +=
                new StatementCompletedEventHandler(TdoHelper.internalStatementCompletedEventHandler);
            selCommand.Parameters.AddRange(this.TdoParameterCollection.ParameterCollection.ToArray());
            this.TdoParameterCollection.Reset();

            AsyncCallback tdocallback;
            TdoStateObject asyncTdoState;

            tdocallback = new AsyncCallback(internalAsyncCommandTerminated);
            asyncTdoState = new TdoStateObject(callBack, stateObject, "SelectXmlReader");
            TdoHelper.SqlCommandAsyncStore.Add(asyncTdoState.AsyncCommandUniqueIdentifier, selCommand);

            return selCommand.BeginExecuteXmlReader(tdocallback, asyncTdoState);
            
        }
        /// <summary>
        /// Runs synchronously; the connection stays busy until the returned XmlReader is closed.
        /// </summary>
        private XmlReader SelectXmlReader(string clauses,
            string forXmlClause, string fields)
        {
            string sqlSelectCommand = string.Empty;
            sqlSelectCommand = "select " + fields + " from " + FullSelectEntityName() + " ";
            
            sqlSelectCommand += " " + clauses;
            sqlSelectCommand += " " + forXmlClause;
            SqlCommand selCommand = TdoHelper.CreateCommand(sqlSelectCommand, new SqlParameter[0]);
            TdoHelper.PrepareAutomaticConnection();
            selCommand.CommandTimeout = pCommandTimeOut;
            selCommand.StatementCompleted +=
                new StatementCompletedEventHandler(internalTdoCommandStatementCompleted);
            selCommand.StatementCompleted +=
                new StatementCompletedEventHandler(TdoHelper.internalStatementCompletedEventHandler);
            selCommand.Parameters.AddRange(this.TdoParameterCollection.ParameterCollection.ToArray());
            this.TdoParameterCollection.Reset();
            
            return selCommand.ExecuteXmlReader();
        }
        /// <summary>
        /// No clause text, only the FOR XML part after the FROM target.
        /// </summary>
        public virtual XmlReader SelectXmlReader(string forXmlClause,
            params ITdoColumn[] fields) {
            return this.SelectXmlReader((string)TdoSqlExpression.Empty, forXmlClause, fields);
        }
        #endregion

        #region Entity Name Methods

        /// <summary>
        /// Virtual hook for the FROM target of every select here except SelectIdentity, e.g.
        /// "dbo.Orders"; an override can put another table or view expression in its place.
        /// </summary>
        protected internal virtual string FullSelectEntityName() {
            return (SchemaName + "." + EntityName);
        }
        #endregion

        #region IDisposable Members

        public event EventHandler Disposed;
        /// <summary>
        /// Raises Disposed and suppresses finalization; the helper and connection are not closed
        /// here.
        /// </summary>
        public void Dispose() {
            if (this.Disposed != null) {
                this.Disposed(this, EventArgs.Empty);
            }
            GC.SuppressFinalize(this);
        }

        #endregion
        #region Events
        /// <summary>
        /// Raised for errors while the DataTable fills; the sender is the adapter, not the entity.
        /// </summary>
        public event FillErrorEventHandler FillError;
        private void internalFillErrorEventHandler(object sender, FillErrorEventArgs e) {
            if (this.FillError != null) {
                this.FillError(sender, e);
            }
        }
        /// <summary>
        /// Forwarded after each row the returned adapter sends on Update.
        /// </summary>
        public event SqlRowUpdatedEventHandler RowUpdated;
        private void internalRowUpdatedEventHandler(object sender, SqlRowUpdatedEventArgs e) {
            if (this.RowUpdated != null) {
                this.RowUpdated(sender, e);
            }
        }
        /// <summary>
        /// Forwarded before each row the returned adapter sends on Update.
        /// </summary>
        public event SqlRowUpdatingEventHandler RowUpdating;
        private void internalRowUpdatingEventHandler(object sender, SqlRowUpdatingEventArgs e) {
            if (this.RowUpdating != null) {
                this.RowUpdating(sender, e);
            }
        }
        /// <summary>
        /// Raised for each completed statement of the commands this class builds; the sender is the
        /// SqlCommand.
        /// </summary>
        public event StatementCompletedEventHandler StatementCompleted;
        internal void internalTdoCommandStatementCompleted(object sender, StatementCompletedEventArgs e)
        {
            if (this.StatementCompleted != null)
            {
                this.StatementCompleted(sender, e);
            }
        }
        #endregion

        #region Serialization Methods

        /// <summary>
        /// Rebuilds the parameter collection that binary serialization skipped, so queued
        /// parameters can be added again after deserialization.
        /// </summary>
        [OnDeserialized]
        private void OnDeserializedMethod(StreamingContext context)
        {
            pTdoParameterCollection = new TdoParameterCollection();
        }

        #endregion

        /// <summary>
        /// IComponent member; it is only stored here and read by whatever container sets it.
        /// </summary>
        [XmlIgnore()]
        public ISite Site
        {
            get { return this.iSite; }
            set { this.iSite = value; }
        }
    }
}
