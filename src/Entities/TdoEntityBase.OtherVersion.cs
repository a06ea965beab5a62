/*
 * Builds SQL SELECT statements for one database entity and runs them through the entity's
 * ITdoHelper. The results can come back as a DataTable, a SqlDataReader, an XmlReader, a scalar,
 * an identity value or an existence check, and some readers can be started asynchronously. Each
 * command takes its text from a column list (ColumnNamesOrValues), the FROM target
 * (FullSelectEntityName) and a caller-supplied clause string. It then drains the shared parameter
 * collection, which is reset after each use. Asynchronous calls store their SqlCommand in the
 * helper's SqlCommandAsyncStore under a Guid, so the matching End method can find it. Adapter and
 * command events are relayed to the public events of the same names.
 */
namespace Tdo.Common.Entities {
    using System;
    using System.ComponentModel;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using System.Runtime.Serialization;
    using System.Globalization;
    using System.Xml;
    using System.Xml.Serialization;
    using Tdo.Common;
    using Tdo.Common.Helper;
    using Tdo.Common.Programmability;
    using Tdo.Common.TdoSqlExpressionDom;
    using Tdo.Common.TdoTypes;
    
    /// <summary>
    /// TdoEntityBase is a base object that implements all necessary stuffs in order to
    /// work within Tdo frameworks (i.e. Tdo Helper and so on).
    /// </summary>
    [DefaultProperty("EntityName")]
    [ToolboxItem(false)]
    [DesignTimeVisible(false)]
    [DataObject(true)]
    [Serializable()]
    [Browsable(true)]
    [CLSCompliant(true)]
    public class TdoEntityBase : IComponent, ITdoEntity, IDisposable {
        /// <summary>
        /// Backing store for the IComponent Site property; it is not binary-serialized.
        /// </summary>
        [NonSerialized()]
        private ISite iSite;
        /// <summary>
        /// Timeout in seconds copied onto every command this class creates, except the
        /// SelectIdentity command.
        /// </summary>
        [XmlIgnore()]
        protected Int32 pCommandTimeOut;
        /// <summary>
        /// Not serialized, so after deserialization it stays null until TdoHelper is assigned
        /// again.
        /// </summary>
        [NonSerialized()]
        [XmlIgnore()]
        private ITdoHelper pTdoHelper;
        /// <summary>
        /// Column list of the entity, read positionally by SelectFirstRow and scanned by
        /// FillDataRow and SelectIdentity; nothing here assigns it.
        /// </summary>
        [NonSerialized()]
        [XmlIgnore()]
        protected ITdoColumn[] pTdoColumns;
        [XmlIgnore()]
        protected String pSchemaName;
        [XmlIgnore()]
        protected String pEntityName;
        [NonSerialized()]
        [XmlIgnore()]
        protected SqlConnection pSqlConnection;
        /// <summary>
        /// Value cached by LastAffectedRecords; only -1 makes that property query the server.
        /// </summary>
        [XmlIgnore()]
        protected int pLastaffectedrecords;
        /// <summary>
        /// Parameters queued for the next command. Each command-building method copies them all
        /// into its SqlCommand and then resets the collection, so queued parameters are consumed by
        /// exactly one command.
        /// </summary>
        [NonSerialized()]
        [XmlIgnore()]
        internal TdoParameterCollection pTdoParameterCollection;

        /// <summary>
        /// The parameter collection must exist before any select method runs, because each one
        /// calls AddRange on its contents.
        /// </summary>
        public TdoEntityBase() {
            pTdoParameterCollection = new TdoParameterCollection();
            // When the TdoHelper getter returns null, as the base getter does before a helper is
            // assigned, the timeout falls back to 60 seconds.
            if (this.TdoHelper != null)
                pCommandTimeOut = this.TdoHelper.CommandTimeOut;
            else
                pCommandTimeOut = 60;
            // Schema and entity start empty rather than null, so FullEntityName yields "." instead
            // of failing on concatenation.
            pSchemaName = String.Empty;
            pEntityName = String.Empty;
        }

        #region Properties

        /// <summary>
        /// Gets or Sets commandTimeOut associated with the embedded SqlCommand.
        /// </summary>
        [XmlIgnore()]
        [Browsable(false)]
        public virtual Int32 CommandTimeOut {
            // Read directly by the command builders through the backing field, so an override of
            // this property does not change their timeout.
            get { return pCommandTimeOut; }
            set { pCommandTimeOut = value; }
        }

        /// <summary>
        /// Gets an array of all columns in an entity.
        /// </summary>
        [XmlIgnore()]
        [Browsable(false)]
        public virtual ITdoColumn[] TdoColumns {
            get { return pTdoColumns; }
        }

        /// <summary>
        /// Gets or Sets the TdoHelper object.
        /// </summary>
        [XmlIgnore()]
        [Browsable(false)]
        public virtual ITdoHelper TdoHelper {
            // Assigning a helper also caches its Connection. LastAffectedRecords uses that
            // connection to run its own query.
            get { return pTdoHelper; }
            set {
                // The helper must be set before any select method runs, since every one of them
                // dereferences it.
                pTdoHelper = value;
                this.pSqlConnection = value.Connection;
            }
        }

        /// <summary>
        /// Holds the parameters the next built command will consume. Replacing it redirects which
        /// parameters that command receives.
        /// </summary>
        [XmlIgnore()]
        [Browsable(false)]
        protected TdoParameterCollection TdoParameterCollection {
            get { return pTdoParameterCollection; }
            set { pTdoParameterCollection = value; }
        }

        /// <summary>
        /// Gets or Sets the database schema of this entity.
        /// </summary>
        [XmlAttribute()]
        [Browsable(false)]
        public String SchemaName {
            get { return pSchemaName; }
            set { pSchemaName = value; }
        }

        /// <summary>
        /// Gets or Sets the entity name.
        /// </summary>
        [XmlAttribute()]
        [Browsable(false)]
        public String EntityName {
            get { return pEntityName; }
            set { pEntityName = value; }
        }

        /// <summary>
        /// Gets the fully qualified name of this entity.
        /// </summary>
        [Browsable(false)]
        public String FullEntityName {
            // For example, schema "dbo" and entity "Orders" give "dbo.Orders". An empty schema
            // gives ".Orders".
            get { return this.pSchemaName + "." + this.pEntityName; }
        }

        /// <summary>
        /// Gets the number of records affected by the last executed statement.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore()]
        public Int32 LastAffectedRecords {
            // Returns the cached count unless it is -1. In that case it runs "select @@rowcount"
            // on the cached connection inside the helper's current transaction, then caches and
            // returns the result.
            get {
                if (this.pLastaffectedrecords != -1)
                    return this.pLastaffectedrecords;
                // @@rowcount reflects the last statement run on this connection, so the query must
                // run before any other statement on it.
                SqlCommand cmd = new SqlCommand("select @@rowcount", this.pSqlConnection, this.TdoHelper.Transaction);
                this.pLastaffectedrecords = Convert.ToInt32(cmd.ExecuteScalar());
                return this.pLastaffectedrecords;
            }
        }

        #endregion

        #region internal Helpers

        /// <summary>
        /// Builds the SELECT list. Constants are written as their value text, and other columns as
        /// EntityName.ColumnName, with " as [Caption] " when a caption exists. For example, a
        /// constant 5 captioned "Five" plus column Id of entity Orders gives "5 as [Five]
        /// ,Orders.Id".
        /// </summary>
        internal String ColumnNamesOrValues(ITdoColumn[] columns) {
            String columnNames = String.Empty;
            foreach (ITdoColumn column in columns) {
                // A constant's value is written into the SQL text as-is through ToString, not
                // passed as a parameter.
                if (column.IsConstant)
                    columnNames += column.ObjectValue.ToString() + ( !string.IsNullOrEmpty(column.Caption) ? " as [" + column.Caption + "] " : string.Empty) + ",";
                else
                    columnNames = columnNames + column.TdoEntity.EntityName + (!String.IsNullOrEmpty(column.TdoEntity.EntityName) ? "." : String.Empty) + (String.IsNullOrEmpty(column.Caption) ? column.ColumnName : column.ColumnName + " as [" + column.Caption + "] ") + ",";
            }
            // With no columns the list becomes "EntityName.*". The leading dot is trimmed, so an
            // empty entity name yields "*".
            if (columns.Length == 0)
                return (EntityName + ".*").TrimStart(new char[] { '.' });
            // Removes the trailing comma left by the loop; Trim also strips any leading comma.
            columnNames = columnNames.Trim(new char[] { ',' });
            return columnNames;
        }

        /// <summary>
        /// Same column formatting as ColumnNamesOrValues, but static. An empty list yields "*"
        /// instead of an entity-qualified star.
        /// </summary>
        internal static String FieldsJoinList(ITdoColumn[] columns) {
            String columnNames = String.Empty;
            foreach (ITdoColumn column in columns) {
                if (column.IsConstant)
                    columnNames += column.ObjectValue.ToString() + ( !string.IsNullOrEmpty(column.Caption) ? " as [" + column.Caption+ "] " : string.Empty) + ",";
                else
                    columnNames = columnNames + column.TdoEntity.EntityName + (!String.IsNullOrEmpty(column.TdoEntity.EntityName) ? "." : String.Empty) + (String.IsNullOrEmpty(column.Caption) ? column.ColumnName : column.ColumnName + " as [" + column.Caption + "] ") + ",";
            }
            columnNames = columnNames.Trim(new char[] { ',' });
            if (String.IsNullOrEmpty(columnNames))
                columnNames = "*";
            return columnNames;
        }

        /// <summary>
        /// Runs a SELECT into a new DataTable named after the entity and hands back the adapter
        /// that filled it. When generateCommands is true, the adapter also gets insert, update and
        /// delete commands bound to the given transaction, so the caller can later push edits back.
        /// </summary>
        private DataTable SelectDataTable(string clauses, out SqlDataAdapter dataAdapter, SqlTransaction transaction, bool generateCommands, params ITdoColumn[] fields) {
            #region Local variables
            String columnNames = ColumnNamesOrValues(fields);
            // The clause string is appended directly after the FROM target with no separating
            // space, so clauses must begin with whitespace or be empty.
            string commandText = "SELECT " + columnNames + " FROM " + this.FullSelectEntityName() + clauses;
            SqlCommand command = this.TdoHelper.CreateCommand(commandText, new SqlParameter[] { });
            // The connection is prepared here, after the command is created, and released in the
            // finally around Fill below.
            this.TdoHelper.PrepareAutomaticConnection();
            command.CommandTimeout = this.pCommandTimeOut;
            command.StatementCompleted += new StatementCompletedEventHandler(this.internalTdoCommandStatementCompleted);
            command.StatementCompleted += new StatementCompletedEventHandler(this.TdoHelper.internalStatementCompletedEventHandler);
            // Moves the queued parameters into this command. The collection is then reset, so a
            // later command starts with no parameters.
            command.Parameters.AddRange(pTdoParameterCollection.ParameterCollection.ToArray());
            pTdoParameterCollection.Reset();
            SqlDataAdapter dataAdapt = new SqlDataAdapter(command);
            // The adapter's fill and row-update events are routed through this entity so that
            // subscribers to its public events receive them.
            dataAdapt.FillError += new FillErrorEventHandler(internalFillErrorEventHandler);
            dataAdapt.RowUpdated += new SqlRowUpdatedEventHandler(this.internalRowUpdatedEventHandler);
            dataAdapt.RowUpdating += new SqlRowUpdatingEventHandler(this.internalRowUpdatingEventHandler);
            DataTable result = new DataTable(EntityName);
            // Invariant culture keeps the table's string comparisons and sorting independent of
            // the machine's locale.
            result.Locale = CultureInfo.InvariantCulture;
            #endregion 
            if (generateCommands) {
                // The builder derives modification commands from the SELECT and its key metadata.
                // Bracket quoting lets it handle names containing spaces or reserved words.
                SqlCommandBuilder commandBuilder = new SqlCommandBuilder(dataAdapt);
                commandBuilder.QuotePrefix = "[";
                commandBuilder.QuoteSuffix = "]";
                dataAdapt.InsertCommand = null;
                dataAdapt.UpdateCommand = null;
                dataAdapt.DeleteCommand = null;
                // Each command is generated separately. If one cannot be built, for example a
                // delete without key information, only that command is left null and the others
                // remain usable.
                try {
                    dataAdapt.InsertCommand = commandBuilder.GetInsertCommand();
                    dataAdapt.InsertCommand.Transaction = transaction;
                    dataAdapt.InsertCommand.CommandTimeout = this.pCommandTimeOut;
                }
                catch {
                    dataAdapt.InsertCommand = null;
                }
                try {
                    dataAdapt.UpdateCommand = commandBuilder.GetUpdateCommand();
                    dataAdapt.UpdateCommand.Transaction = transaction;
                    dataAdapt.UpdateCommand.CommandTimeout = this.pCommandTimeOut;
                }
                catch {
                    dataAdapt.UpdateCommand = null;
                }
                try {
                    dataAdapt.DeleteCommand = commandBuilder.GetDeleteCommand();
                    dataAdapt.DeleteCommand.Transaction = transaction;
                    dataAdapt.DeleteCommand.CommandTimeout = this.pCommandTimeOut;
                }
                catch {
                    dataAdapt.DeleteCommand = null;
                }
            }
            // BeginLoadData suspends notifications, index upkeep and constraints during Fill.
            // EndLoadData below turns them back on.
            result.BeginLoadData();
            // AddWithKey also loads primary-key information, which later lookups and updates
            // through the adapter rely on.
            dataAdapt.MissingSchemaAction = MissingSchemaAction.AddWithKey;
            try {
                dataAdapt.Fill(result);
            }
            finally {
                // Releases the automatically prepared connection even when Fill throws.
                this.TdoHelper.UnPrepareAutomaticConnection();
            }
            result.EndLoadData();
            dataAdapter = dataAdapt;
            return result;
        }

        #endregion

        #region Public members

        /// <summary>
        /// Fills a DataRow by using this entity object.
        /// </summary>
        /// <param name="destinationTable"></param>
        public virtual DataRow FillDataRow(DataTable destinationTable) {
            // NewRow creates a detached row with the table's schema. The caller must add it to the
            // table's Rows.
            DataRow result = destinationTable.NewRow();
            foreach (ITdoColumn column in pTdoColumns) {
                // Only entity columns whose names exist in the destination table are copied; the
                // others are skipped.
                if(destinationTable.Columns.Contains(column.ColumnName)) {
                    object value = column.ObjectValue;
                    Type objectType = value.GetType();
                    object dataValue = System.DBNull.Value;
                    // Null columns become DBNull. SqlTypes values are unwrapped through their
                    // Value property by reflection, so the DataRow receives plain CLR values;
                    // other values are copied unless already DBNull.
                    if(!column.IsNull)
                        if(objectType.Namespace == "System.Data.SqlTypes")
                            dataValue = value.GetType().InvokeMember("Value",System.Reflection.BindingFlags.GetProperty, null, value, null);
                        else if(value != System.DBNull.Value)
                            dataValue = value;
                    result[column.ColumnName] = dataValue;
                }
            }
            return result;
        }

        /// <summary>
        /// Reports whether any row matches the clauses. It opens a single-row reader over all
        /// columns of the entity and tries one Read.
        /// </summary>
        public virtual bool Exists(string clauses) {
            try
            {
                this.TdoHelper.PrepareAutomaticConnection();
                // The private reader method prepares the automatic connection and transaction but
                // leaves them open. The finally below releases both after the reader is closed.
                SqlDataReader dataReader = this.SelectDataReader(clauses, CommandBehavior.SingleRow);
                if (!dataReader.Read())
                {
                    dataReader.Close();
                    return false;
                }
                dataReader.Close();
                return true;
            }
            finally
            {
                this.TdoHelper.UnPrepareAutomaticTransaction();
                this.TdoHelper.UnPrepareAutomaticConnection();
            }
        }

        #region SelectDataReader

        /// <summary>
        /// Gets a SqlDataReader for the records of this entity matching the given clauses. <para></para>
        /// see <see href="T:SqlDataReader"/>
        /// </summary>
        /// <param name="fields">List of fields to appear in final query.</param> 
        public virtual SqlDataReader SelectDataReader(string clauses, params ITdoColumn[] fields) {
            // Uses the default command behavior.
            return SelectDataReader(clauses, CommandBehavior.Default, fields);
        }

        /// <summary>
        /// Gets a SqlDataReader for the records of this entity matching the given clauses.
        /// </summary>
        /// <param name="commandBehavior">Values are bitwise combinations of the CommandBehavior enumeration values.</param>
        public virtual SqlDataReader SelectDataReader(string clauses, CommandBehavior commandBehavior, params ITdoColumn[] fields) {
            // Turns the columns into a SELECT list and forwards to the private string-based reader
            // method.
            return SelectDataReader(clauses, ColumnNamesOrValues(fields), commandBehavior);
        }


        #region BeginSelectDataReader

        /// <summary>
        /// Starts an asynchronous reader. The command is stored in the helper's async store under
        /// the Guid of a new TdoStateObject, which also carries the caller's callback and state and
        /// the tag "SelectDataReader". The matching End method uses that Guid and tag to find the
        /// command and choose how to finish it.
        /// </summary>
        private IAsyncResult BeginSelectDataReader(AsyncCallback callBack, Object stateObject, CommandBehavior commandBehavior, string clauses, string fields) {
            String commandText = String.Empty;
            commandText = "select " + fields + " from " + this.FullSelectEntityName() + " ";
            commandText += " " + clauses;
            SqlCommand command = this.TdoHelper.CreateCommand(commandText, new SqlParameter[] { });
            this.TdoHelper.PrepareAutomaticConnection();
            command.CommandTimeout = this.pCommandTimeOut;
            command.StatementCompleted += new StatementCompletedEventHandler(this.internalTdoCommandStatementCompleted);
            command.StatementCompleted += new StatementCompletedEventHandler(this.TdoHelper.internalStatementCompletedEventHandler);
            command.Parameters.AddRange(pTdoParameterCollection.ParameterCollection.ToArray());
            pTdoParameterCollection.Reset();
            AsyncCallback internalCallBack = new AsyncCallback(this.internalAsyncCommandTerminated);
            TdoStateObject asyncState = new TdoStateObject(callBack, stateObject, "SelectDataReader");
            this.TdoHelper.SqlCommandAsyncStore.Add(asyncState.AsyncCommandUniqueIdentifier, command);
            // Completion goes to internalAsyncCommandTerminated rather than straight to the
            // caller's callback, so the caller sees their own state object.
            IAsyncResult request = command.BeginExecuteReader(internalCallBack, asyncState, commandBehavior);
            return request;
        }

        /// <summary>
        /// Completion hook for asynchronous commands. It wraps the raw result in a TdoAsyncResult
        /// that exposes the caller's state object and keeps the inner result, then invokes the
        /// caller's callback if one was given. With no callback it does nothing.
        /// </summary>
        internal void internalAsyncCommandTerminated(IAsyncResult asyncResult) {
            TdoStateObject asyncState = asyncResult.AsyncState as TdoStateObject;
            if (asyncState == null)
                throw new InvalidProgramException("Tdo Internal Error in internalAsyncCommandTerminated. Cannot retrieve TdoStateObject. Please report this error at Tdo Staff.");
            if(asyncState.callBack != null) {
                TdoAsyncResult result = new TdoAsyncResult();
                result.pAsyncState = asyncState.StateObject;
                result.pAsyncWaitHandle = asyncResult.AsyncWaitHandle;
                result.pCompletedSynchronously = asyncResult.CompletedSynchronously;
                result.pIsCompleted = asyncResult.IsCompleted;
                // The inner result is kept so internalEndAsyncCommand can unwrap it and pass the
                // original result to the SqlCommand End method.
                result.pInnerAsyncResult = asyncResult;
                asyncState.callBack(result);
            }
        }

        /// <summary>
        /// Overloads from here down all reach the private string-based BeginSelectDataReader. A
        /// missing callback or state becomes null, a missing clause becomes an empty expression,
        /// and a missing behavior becomes CommandBehavior.Default.
        /// </summary>
        public virtual IAsyncResult BeginSelectDataReader(AsyncCallback callBack, Object stateObject, CommandBehavior commandBehavior, params ITdoColumn[] fields) {
            return BeginSelectDataReader(callBack, stateObject, commandBehavior, TdoSqlExpression.Empty, fields);
        }

        public virtual IAsyncResult BeginSelectDataReader(CommandBehavior commandBehavior, params ITdoColumn[] fields) {
            return BeginSelectDataReader(null, null, commandBehavior, TdoSqlExpression.Empty, fields);
        }

        public virtual IAsyncResult BeginSelectDataReader(params ITdoColumn[] fields) {
            // Goes through the (callback, state, clauses, fields) overload, which supplies
            // CommandBehavior.Default.
            return BeginSelectDataReader(null, null, TdoSqlExpression.Empty, fields);
        }


        public virtual IAsyncResult BeginSelectDataReader(AsyncCallback callBack, Object stateObject, params ITdoColumn[] fields) {
            return BeginSelectDataReader(callBack, stateObject, TdoSqlExpression.Empty, fields);
        }

        public virtual IAsyncResult BeginSelectDataReader(CommandBehavior commandBehavior, string clauses, params ITdoColumn[] fields) {
            return BeginSelectDataReader(null, null, commandBehavior, clauses, fields);
        }

        public virtual IAsyncResult BeginSelectDataReader(AsyncCallback callBack, Object stateObject, CommandBehavior commandBehavior, string clauses, params ITdoColumn[] fields) {
            // Converts the columns to a SELECT list here, which selects the private overload that
            // takes the list as a string.
            return BeginSelectDataReader(callBack, stateObject, commandBehavior, clauses, ColumnNamesOrValues(fields));
        }

        public virtual IAsyncResult BeginSelectDataReader(String clauses, params ITdoColumn[] fields) {
            return BeginSelectDataReader(null, null, clauses, fields);
        }

        public virtual IAsyncResult BeginSelectDataReader(AsyncCallback callBack, Object stateObject, String clauses, params ITdoColumn[] fields) {
            return BeginSelectDataReader(callBack, stateObject, CommandBehavior.Default, clauses, fields);
        }

        /// <summary>
        /// Accepts either the result returned by BeginSelectDataReader or the one passed to the
        /// callback, and returns the opened reader.
        /// </summary>
        public SqlDataReader EndSelectDataReader(IAsyncResult asyncResult) {
            return (SqlDataReader)this.internalEndAsyncCommand(asyncResult);
        }

        /// <summary>
        /// Counterpart of BeginSelectXmlReader; it takes the same kinds of result as
        /// EndSelectDataReader.
        /// </summary>
        public System.Xml.XmlReader EndSelectXmlReader(IAsyncResult asyncResult) {
            return (System.Xml.XmlReader)this.internalEndAsyncCommand(asyncResult);
        }

        /// <summary>
        /// Finishes any asynchronous command started by this class. It unwraps a TdoAsyncResult,
        /// reads the TdoStateObject to find the Guid and method tag, fetches the stored SqlCommand,
        /// and calls the End method that matches the tag.
        /// </summary>
        internal Object internalEndAsyncCommand(IAsyncResult asyncResult) {
            if (asyncResult == null)
                throw new ArgumentNullException("asyncResult", "value cannot be null");
            // Results handed to a callback are TdoAsyncResult wrappers. Those returned directly by
            // Begin are the raw SqlCommand results, whose AsyncState is already the
            // TdoStateObject.
            if (asyncResult is TdoAsyncResult)
                asyncResult = ((TdoAsyncResult)asyncResult).pInnerAsyncResult;
            TdoStateObject asyncState = asyncResult.AsyncState as TdoStateObject;
            if (asyncState == null)
                throw new InvalidCastException("asyncResult is not the same returned object from Begin method.");
            string methodName = asyncState.MethodName;
            Guid g = asyncState.AsyncCommandUniqueIdentifier;
            // The store entry is removed in the finally below. A second End call for the same Guid
            // therefore finds nothing and gets this exception.
            if (!this.TdoHelper.SqlCommandAsyncStore.Contains(g))
                throw new InvalidOperationException(String.Format("Begin{0} must be invoked first of End{0} or End{0} was invoked more then once.", methodName));
            SqlCommand command = this.TdoHelper.SqlCommandAsyncStore[g] as SqlCommand;
            if (command == null)
                throw new InvalidCastException(String.Format("asyncResult is not the same returned object from Begin{0}.", methodName));
            try {
                switch (methodName) {
                    case "SelectDataReader":
                        SqlDataReader dataReader = command.EndExecuteReader(asyncResult);
                        return dataReader;
                    case "SelectXmlReader":
                        System.Xml.XmlReader xmlReader = command.EndExecuteXmlReader(asyncResult);
                        return xmlReader;
                    case "Insert":
                        SqlDataReader insertDataReader = command.EndExecuteReader(asyncResult);
                        return insertDataReader;
                    // Update and Delete also release the automatic transaction and connection
                    // here. The reader cases leave them for the caller, since the reader is still
                    // open.
                    case "Update":
                    case "Delete":
                        int result = command.EndExecuteNonQuery(asyncResult);
                        this.TdoHelper.UnPrepareAutomaticTransaction();
                        this.TdoHelper.UnPrepareAutomaticConnection();
                        return result;
                    default:
                        throw new ArgumentException(String.Format("Invalid method name ({0})", methodName));
                }
            }
            finally {
                // Removing the entry even when End throws keeps the store from holding finished
                // commands.
                this.TdoHelper.SqlCommandAsyncStore.Remove(g);
                
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// With no clause given, ExecuteScalar returns the first column of the first row of the
        /// whole entity.
        /// </summary>
        public virtual Object SelectScalar(params ITdoColumn[] fields) {
            return SelectScalar(String.Empty, fields);
        }

        /// <summary>
        /// Runs a SELECT and returns ExecuteScalar's result: the first column of the first row, or
        /// null when no row is returned. The automatic transaction and connection are prepared
        /// before the command is built and released in the finally.
        /// </summary>
        public virtual Object SelectScalar(String clauses, params ITdoColumn[] fields) {
            String columnNames = ColumnNamesOrValues(fields);
            String commandText = "";
            commandText = "select " + columnNames + " from " + this.FullSelectEntityName() + " ";
            commandText += " " + clauses;
            this.TdoHelper.PrepareAutomaticConnection();
            this.TdoHelper.PrepareAutomaticTransaction();
            SqlCommand command = this.TdoHelper.CreateCommand(commandText, new SqlParameter[] { });
            command.CommandTimeout = this.pCommandTimeOut;
            command.StatementCompleted += new StatementCompletedEventHandler(this.internalTdoCommandStatementCompleted);
            command.StatementCompleted += new StatementCompletedEventHandler(this.TdoHelper.internalStatementCompletedEventHandler);
            command.Parameters.AddRange(pTdoParameterCollection.ParameterCollection.ToArray());
            pTdoParameterCollection.Reset();
            try {
                return command.ExecuteScalar();
            }
            finally {
                this.TdoHelper.UnPrepareAutomaticTransaction();
                this.TdoHelper.UnPrepareAutomaticConnection();
            }
        }

        /// <summary>
        /// Shared synchronous reader builder. Text is "select fields from target" followed by the
        /// clauses. The automatic connection and transaction are prepared but not released here,
        /// because the returned reader still needs them; Exists releases both after closing its
        /// reader.
        /// </summary>
        private SqlDataReader SelectDataReader(string clauses, string fields, CommandBehavior commandBehavior) {
            String commandText = "";
            commandText = "select " + fields + " from " + FullSelectEntityName() + " ";
            commandText += " " + clauses;
            this.TdoHelper.PrepareAutomaticConnection();
            this.TdoHelper.PrepareAutomaticTransaction();
            SqlCommand command = this.TdoHelper.CreateCommand(commandText, new SqlParameter[] { });
            command.CommandTimeout = this.pCommandTimeOut;
            command.StatementCompleted += new StatementCompletedEventHandler(this.internalTdoCommandStatementCompleted);
            command.StatementCompleted += new StatementCompletedEventHandler(this.TdoHelper.internalStatementCompletedEventHandler);
            command.Parameters.AddRange(pTdoParameterCollection.ParameterCollection.ToArray());
            pTdoParameterCollection.Reset();
            return command.ExecuteReader(commandBehavior);
        }

        /// <summary>
        /// Selects with an empty clause and default behavior. With no columns the list becomes
        /// "EntityName.*".
        /// </summary>
        public virtual SqlDataReader SelectDataReader(params ITdoColumn[] fields) {
            return SelectDataReader(TdoSqlExpression.Empty, CommandBehavior.Default, fields);
        }

        public virtual SqlDataReader SelectDataReader(CommandBehavior commandBehavior, params ITdoColumn[] fields) {
            return SelectDataReader(TdoSqlExpression.Empty, commandBehavior, fields);
        }

        /// <summary>
        /// Generates insert, update and delete commands on the returned adapter, bound to the
        /// helper's current transaction, so changes to the table can be saved through the adapter.
        /// </summary>
        public virtual DataTable SelectDataTable(out SqlDataAdapter dataAdapter, params ITdoColumn[] fields) {
            return SelectDataTable(TdoSqlExpression.Empty, out dataAdapter, pTdoHelper.Transaction, true, fields);
        }

        /// <summary>
        /// Gets a disconneted DataTable for this entity (i.e. no filtering done).
        /// </summary>
        /// <param name="fields">
        /// List of fields to appear in the DataTable. Constant columns appear with the same
        /// value in every row.
        /// </param>
        /// 
        /// <example>
        /// The following demonstrates how to use SelectDataTable method.
        /// <code>
        /// CustomersTdoEntity cust = new CustomersTdoEntity();
        /// DataTable dtCust = cust.SelectDataTable(CustomersTdoEntity.ColumnCustomerID);
        /// 
        /// </code>
        /// </example>
        public virtual DataTable SelectDataTable(params ITdoColumn[] fields) {
            // The adapter is discarded and no modification commands are generated.
            return SelectDataTable(TdoSqlExpression.Empty, fields);
        }


        /// <summary>
        /// Same as the adapter-returning overload above, but filtered by the given clauses.
        /// </summary>
        public virtual DataTable SelectDataTable(string clauses, out SqlDataAdapter dataAdapter, params ITdoColumn[] fields) {
            return SelectDataTable(clauses, out dataAdapter, pTdoHelper.Transaction, true, fields);
        }

        /// <summary>
        /// Filtered read-only table. The adapter is created but not returned, and no modification
        /// commands are built.
        /// </summary>
        public virtual DataTable SelectDataTable(string clauses, params ITdoColumn[] fields) {
            SqlDataAdapter newDataAdapter;
            return SelectDataTable(clauses, out newDataAdapter, pTdoHelper.Transaction, false, fields);
        }

        /// <summary>
        /// Loads the first row matching the given clauses into the columns of this entity.
        /// </summary>
        /// <returns>true if a row was found, otherwise false.</returns>
        public virtual Boolean SelectFirstRow(string clauses) {
            // Passes whatever Functions.Top builds from 1 and an empty column list as the field
            // list, then reads only the first returned row.
            DataTable totalRecs = SelectDataTable(clauses, Functions.Top(1, new ITdoColumn[] { }));
            if (totalRecs.Rows.Count > 0) {
                int i = 0;
                // Copies values by position. Table column i goes to the i-th entry of pTdoColumns,
                // so the selected columns must line up in order and number with pTdoColumns.
                foreach (ITdoColumn column in pTdoColumns) {
                    column.ObjectValue = totalRecs.Rows[0][i++];
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the value of the Identity column of the record matching the given clauses.
        /// </summary>
        /// <example>
        /// <code>
        /// Works with SQL Server 2000 and above.
        /// </code>
        /// </example>
        public virtual SqlInt32 SelectIdentity(string clauses) {
            // Selects the first AutoIncrement column found in pTdoColumns from FullEntityName (not
            // FullSelectEntityName) with the given clauses. The scalar is returned as SqlInt32.
            string commandText = "";
            ITdoColumn autoIdColumn = null;
            foreach (ITdoColumn column in pTdoColumns) {
                if (column.AutoIncrement) {
                    autoIdColumn = column;
                    break;
                }
            }
            // Throws when the entity has no AutoIncrement column. The message names the entity of
            // the first column.
            if (autoIdColumn == null)
                throw new InvalidOperationException(String.Format("No Identity column found in {0} Entity", pTdoColumns[0].TdoEntity.EntityName));

            commandText = "select " + autoIdColumn.ColumnName + " from " + FullEntityName + " ";
            commandText += " " + clauses;
            SqlCommand command = this.TdoHelper.CreateCommand(commandText, new SqlParameter[] { });
            this.TdoHelper.PrepareAutomaticConnection();
            command.Parameters.AddRange(pTdoParameterCollection.ParameterCollection.ToArray());
            pTdoParameterCollection.Reset();
            command.StatementCompleted += new StatementCompletedEventHandler(this.internalTdoCommandStatementCompleted);
            command.StatementCompleted += new StatementCompletedEventHandler(this.TdoHelper.internalStatementCompletedEventHandler);
            Object returnValue;
            try {
                returnValue = command.ExecuteScalar();
            }
            finally {
                this.TdoHelper.UnPrepareAutomaticConnection();
            }
            // No row, or a NULL value, becomes SqlInt32.Null. Otherwise the value goes through
            // Convert.ToInt32, so 42 becomes SqlInt32(42), and a value outside Int32 range throws
            // OverflowException.
            if (returnValue == null || returnValue == System.DBNull.Value)
                return SqlInt32.Null;
            return new SqlInt32(Convert.ToInt32(returnValue));
        }

        #region SelectXmlReader
        /// <summary>
        /// Gets populated System.Xml.XmlReader representing this table in an Xml format.
        /// </summary>
        /// <param name="clauses">Where clause to be used in the query.</param>
        public virtual System.Xml.XmlReader SelectXmlReader(string clauses, string forXmlClause, params ITdoColumn[] fields) {
            // Converts the columns to a SELECT list and forwards to the private string-based
            // overload.
            return this.SelectXmlReader(clauses, forXmlClause, this.ColumnNamesOrValues(fields));
        }

        public virtual IAsyncResult BeginSelectXmlReader(AsyncCallback callBack, Object stateObject, string clauses, string forXmlClause, params ITdoColumn[] fields) {
            return BeginSelectXmlReader(callBack, stateObject, clauses, forXmlClause, ColumnNamesOrValues(fields));
        }

        public virtual IAsyncResult BeginSelectXmlReader(AsyncCallback callBack, Object stateObject, string forXmlClause, params ITdoColumn[] fields) {
            // Uses an empty clause, so only the FOR XML clause follows the FROM target.
            return BeginSelectXmlReader(callBack, stateObject, TdoSqlExpression.Empty, forXmlClause, fields);
        }

        /// <summary>
        /// Asynchronous form of SelectXmlReader. It stores the command under the tag
        /// "SelectXmlReader", so internalEndAsyncCommand finishes it with EndExecuteXmlReader.
        /// </summary>
        private IAsyncResult BeginSelectXmlReader(AsyncCallback callBack, Object stateObject, string clauses, string forXmlClause, string fields) {
            String commandText = String.Empty;
            commandText = "select " + fields + " from " + FullSelectEntityName() + " ";
            commandText += " " + clauses;
            // The FOR XML clause goes after the filter clauses. For example, "Orders.*",
            // "dbo.Orders", "where Id = 1" and "for xml auto" give "select Orders.* from
            // dbo.Orders  where Id = 1 for xml auto".
            commandText += " " + forXmlClause;
            SqlCommand command = this.TdoHelper.CreateCommand(commandText, new SqlParameter[] { });
            this.TdoHelper.PrepareAutomaticConnection();
            command.CommandTimeout = this.pCommandTimeOut;
            command.StatementCompleted += new StatementCompletedEventHandler(this.internalTdoCommandStatementCompleted);
            command.StatementCompleted += new StatementCompletedEventHandler(this.TdoHelper.internalStatementCompletedEventHandler);
            command.Parameters.AddRange(pTdoParameterCollection.ParameterCollection.ToArray());
            pTdoParameterCollection.Reset();
            AsyncCallback internalCallBack = new AsyncCallback(this.internalAsyncCommandTerminated);
            TdoStateObject asyncState = new TdoStateObject(callBack, stateObject, "SelectXmlReader");
            this.TdoHelper.SqlCommandAsyncStore.Add(asyncState.AsyncCommandUniqueIdentifier, command);
            IAsyncResult request = command.BeginExecuteXmlReader(internalCallBack, asyncState);
            return request;
        }

        /// <summary>
        /// Builds text the same way as the asynchronous version and runs ExecuteXmlReader. The
        /// prepared automatic connection is left open for the returned reader.
        /// </summary>
        private System.Xml.XmlReader SelectXmlReader(string clauses, string forXmlClause, string fields) {
            String commandText = String.Empty;
            commandText = "select " + fields + " from " + FullSelectEntityName() + " ";
            commandText += " " + clauses;
            commandText += " " + forXmlClause;
            SqlCommand command = this.TdoHelper.CreateCommand(commandText, new SqlParameter[] { });
            this.TdoHelper.PrepareAutomaticConnection();
            command.CommandTimeout = this.pCommandTimeOut;
            command.StatementCompleted += new StatementCompletedEventHandler(this.internalTdoCommandStatementCompleted);
            command.StatementCompleted += new StatementCompletedEventHandler(this.TdoHelper.internalStatementCompletedEventHandler);
            command.Parameters.AddRange(pTdoParameterCollection.ParameterCollection.ToArray());
            pTdoParameterCollection.Reset();
            return command.ExecuteXmlReader();
        }
        #endregion

        /// <summary>
        /// Reads the whole entity with an empty clause, shaped by the given FOR XML clause.
        /// </summary>
        public virtual System.Xml.XmlReader SelectXmlReader(string forXmlClause, params ITdoColumn[] fields) {
            return this.SelectXmlReader(TdoSqlExpression.Empty, forXmlClause, fields);
        }

        /// <summary>
        /// FROM target for every select method except SelectIdentity. Overriding it redirects those
        /// queries, for example to another table or view, without changing FullEntityName.
        /// </summary>
        protected internal virtual String FullSelectEntityName() {
            return SchemaName + "." + EntityName;
        }

        #endregion

        #region Events

        /// <summary>Occurs on any Fill Error that occur when invoking SelectDataTable methods.</summary>
        public event FillErrorEventHandler FillError;

        /// <summary>
        /// Relays adapter fill errors to subscribers. Setting e.Continue in a handler decides
        /// whether Fill goes on past the failing row.
        /// </summary>
        private void internalFillErrorEventHandler(Object sender, FillErrorEventArgs e) {
            if(FillError != null)
                FillError(sender, e);
        }

        /// <summary>Occurs on RowUpdated event from embedded SqlCommand's SqlDataAdapter.</summary>
        public event SqlRowUpdatedEventHandler RowUpdated;

        /// <summary>
        /// Raised by the adapter from SelectDataTable when it saves changes through the generated
        /// commands.
        /// </summary>
        private void internalRowUpdatedEventHandler(Object sender, SqlRowUpdatedEventArgs e) {
            if(RowUpdated != null)
                RowUpdated(sender, e);
        }

        /// <summary>Occurs on RowUpdating event from embedded SqlCommand's SqlDataAdapter.</summary>
        public event SqlRowUpdatingEventHandler RowUpdating;

        /// <summary>
        /// Lets subscribers inspect or alter each modification command before the adapter runs it.
        /// </summary>
        private void internalRowUpdatingEventHandler(Object sender, SqlRowUpdatingEventArgs e) {
            if(RowUpdating != null)
                RowUpdating(sender, e);
        }

        /// <summary>Occurs on StatementCompleted event from embedded SqlCommand.</summary>
        public event StatementCompletedEventHandler StatementCompleted;

        /// <summary>
        /// Hooked onto every command built here, next to the helper's own handler, so both the
        /// entity and the helper see each completed statement.
        /// </summary>
        internal void internalTdoCommandStatementCompleted(Object sender, StatementCompletedEventArgs e) {
            if (StatementCompleted != null)
                StatementCompleted(sender, e);
        }

        #endregion

        /// <summary>
        /// Binary deserialization skips the constructor and the NonSerialized fields. The parameter
        /// collection is recreated here so the select methods can still call AddRange. The helper
        /// and connection remain null until reassigned.
        /// </summary>
        [OnDeserialized()]
        private void OnDeserializedMethod(StreamingContext context) {
            this.pTdoParameterCollection = new TdoParameterCollection();
        }

        /// <summary>
        /// Only raises Disposed with this entity as sender and suppresses finalization; it closes
        /// no connection or helper itself.
        /// </summary>
        public void Dispose() {
            if(Disposed != null)
                Disposed(this, new EventArgs());
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// IDisposable implementation. This Event is called whenever the entity is about to be disposed.
        /// </summary>
        public event EventHandler Disposed;

        #region IComponent Members

        /// <summary>
        /// IComponent site, excluded from XML serialization.
        /// </summary>
        [XmlIgnore()]
        public ISite Site {
            get {
                return iSite;
            }
            set {
                iSite = value;
            }
        }

        #endregion
    }
}
