/*
 * Wraps one SqlConnection and an optional SqlTransaction so that typed entity code can run SQL
 * text, fill DataTables and schemas, and build commands and adapters that share this helper's
 * connection, transaction and timeout. Two flags drive an automatic mode: ExecuteNonQuery and
 * ExecuteScalar open a closed connection and start a transaction only when asked to, and commit
 * and close again in a finally block. OpenConnection and the BeginTransaction overloads save the
 * flag values, and CloseConnection, CommitTransaction and RollBackTransaction put them back.
 * SelectJoin and SelectJoinReader build a SELECT with chained JOIN ... ON clauses from a
 * JoinHelper, take the SqlParameters that each joined table holds, and reset those tables
 * afterwards. Connection, command and adapter events are passed on through the class's own public
 * events, and after deserialization the connection is rebuilt from the stored string.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Xml;
using System.Xml.Serialization;

using Tdo;
using Tdo.Common.TdoSqlExpressionDom;
using Tdo.Common.Entities;
using Tdo.Common.Entities.Tables;
using Tdo.Common.Entities.Views;
using Tdo.Common.Programmability;
using Tdo.Common.TdoTypes;
			
namespace Tdo.Common.Helper
{
    /// <summary>
    /// The connection, transaction, async store and site are marked NonSerialized. The connection
    /// string, the flags and the recorded connection state are serialized, and OnDeserializedMethod
    /// uses them to rebuild the live connection.
    /// </summary>
    [Serializable]
    [DesignTimeVisible(true)]
    [Browsable(true)]
    [CLSCompliant(true)]
    public class TdoHelperBase : IComponent, ITdoHelper
	{
		#region Constructors
		
		/// <summary>
		/// Defaults are a 60-second timeout, automatic open/close on, automatic transaction off and
		/// a recorded state of Closed. Each backup starts equal to its live flag, so a restore that
		/// runs before any OpenConnection or BeginTransaction call changes nothing. No
		/// SqlConnection exists until ConnectionString is set, so members that touch the connection
		/// need the string first.
		/// </summary>
		public TdoHelperBase()
		{
			pCommandTimeOut = 60;
			// Hashtable.Synchronized wraps the table so callers on several threads can add and
			// remove entries through ITdoHelper.SqlCommandAsyncStore.
			this.pSqlCommandAsyncStore = Hashtable.Synchronized(new Hashtable());
			pAutomaticOpenCloseConnection = pAutomaticOpenCloseConnectionBackup = true;
			pAutomaticTransaction = pAutomaticTransactionBackup = false;
			pConnectionStateBackup = ConnectionState.Closed;
		}

		/// <summary>
		/// Chains to the default constructor first, so the defaults are in place before the
		/// ConnectionString setter creates the connection.
		/// </summary>
		public TdoHelperBase(string connectionString) : this()
		{
			this.ConnectionString = connectionString;

		}
		#endregion

		#region Private Fields
		/// <summary>
		/// Holds the connection state recorded by the last OpenConnection or CloseConnection call.
		/// It is serialized, and OnDeserializedMethod reads it to decide whether to reopen.
		/// </summary>
		private ConnectionState pConnectionStateBackup;
		/// <summary>
		/// Holds the value of AutomaticOpenCloseConnection saved by OpenConnection, which
		/// CloseConnection writes back.
		/// </summary>
		private bool pAutomaticOpenCloseConnectionBackup;
		/// <summary>
		/// Holds the value of AutomaticTransaction saved by each BeginTransaction overload, which
		/// is written back only after a commit or rollback succeeds.
		/// </summary>
		private bool pAutomaticTransactionBackup;	
		#endregion

		#region Protected Fields
		/// <summary>
		/// When true, ExecuteNonQuery and ExecuteScalar open a Closed connection before they run.
		/// Afterwards they close it again, but only if no transaction is held.
		/// </summary>
		protected bool pAutomaticOpenCloseConnection;
		/// <summary>
		/// When true, ExecuteNonQuery and ExecuteScalar start a transaction on an open connection
		/// that has none, and commit it in their finally block. CloseConnection also commits it.
		/// </summary>
		protected bool pAutomaticTransaction;
		[NonSerialized]
		private Hashtable pSqlCommandAsyncStore;
		/// <summary>
		/// Number of seconds copied into every command this class builds. Per SqlCommand, 0 means
		/// no time limit.
		/// </summary>
		protected int pCommandTimeOut;
		/// <summary>
		/// Filled from the connection the first time OpenConnection or PrepareAutomaticConnection
		/// opens it, then kept. A Connection.Open call made elsewhere, such as in SelectJoin, does
		/// not fill it.
		/// </summary>
		private string pServerVersion; 
		#endregion

        #region Properties
		
        [Browsable(false)]
		public bool AutomaticOpenCloseConnection
		{
            get { return pAutomaticOpenCloseConnection; }
			set { pAutomaticOpenCloseConnection = value; }
		}

		[Browsable(false)]
        public bool AutomaticTransaction
        {
            get { return pAutomaticTransaction; }
            set { pAutomaticTransaction = value; }
		}

        [Browsable(false)]
        public string ServerVersion
        {
            get { return pServerVersion; }
        }
        #endregion

		#region ITdoHelper Implementation

        /// <summary>
        /// Each set replaces pConnection with a new SqlConnection and hooks its StateChange event
        /// to ConnectionStateChange and its InfoMessage event to InfoMessage. The open state and any
        /// transaction of the earlier connection do not carry over to the new one.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public string ConnectionString
        { get { return pConnectionString; } set { pConnectionString = value; pConnection = new SqlConnection(pConnectionString);  pConnection.StateChange += new System.Data.StateChangeEventHandler(internalConnectionStateChangeEventHandler); pConnection.InfoMessage += new SqlInfoMessageEventHandler(internalInfoMessageEventHandler); } }
        [XmlIgnore]
        Hashtable ITdoHelper.SqlCommandAsyncStore
        { get { return pSqlCommandAsyncStore; } }
        /// <summary>
        /// Turns automatic open/close off for the manual session, so ExecuteNonQuery and
        /// ExecuteScalar do not close the connection after each call. The previous value is saved
        /// for CloseConnection. For example, if the flag is true, OpenConnection sets it to false
        /// and CloseConnection sets it back to true. Opening is skipped when the connection is
        /// already Open.
        /// </summary>
        public virtual void OpenConnection()
		{
            pAutomaticOpenCloseConnectionBackup = AutomaticOpenCloseConnection;
            AutomaticOpenCloseConnection = false;
            if (this.pConnection.State != System.Data.ConnectionState.Open)
            {
                this.pConnection.Open();
            }
            pConnectionStateBackup = this.pConnection.State;
            if (string.IsNullOrEmpty(pServerVersion))
            {
                pServerVersion = this.pConnection.ServerVersion;
            }
		}
		/// <summary>
		/// First commits an automatic transaction, if AutomaticTransaction is on and one is held.
		/// It then closes the connection, records the resulting state and restores the open/close
		/// flag saved by OpenConnection.
		/// </summary>
		public void CloseConnection()
		{
            ((ITdoHelper)this).UnPrepareAutomaticTransaction();
            if (this.pConnection.State != System.Data.ConnectionState.Closed)
			{
                this.pConnection.Close();
			}
            pConnectionStateBackup = this.pConnection.State;
            AutomaticOpenCloseConnection = pAutomaticOpenCloseConnectionBackup;
		}
		/// <summary>
		/// Each BeginTransaction overload saves AutomaticTransaction and then starts the
		/// transaction on pConnection, which must already be open. Commands built afterwards by
		/// CreateCommand are bound to this transaction.
		/// </summary>
		public void BeginTransaction(System.Data.IsolationLevel isolationLevel, string transactionName)
		{
			pAutomaticTransactionBackup = AutomaticTransaction;
			pTransaction = pConnection.BeginTransaction(isolationLevel, transactionName);
		}
		/// <summary>
		/// Sets a named savepoint on the current transaction, which RollBackTransaction(string) can
		/// target by name. A transaction must already have been started.
		/// </summary>
		public void SaveTransaction(string savePointName)
		{
			pTransaction.Save(savePointName);
		}
		public void BeginTransaction(System.Data.IsolationLevel isolationLevel)
		{
			pAutomaticTransactionBackup = AutomaticTransaction;
			pTransaction = pConnection.BeginTransaction(isolationLevel);
		}
		public void BeginTransaction()
		{
			pAutomaticTransactionBackup = AutomaticTransaction;
            pTransaction = pConnection.BeginTransaction();
		}
		public void BeginTransaction(string transactionName)
		{
			pAutomaticTransactionBackup = AutomaticTransaction;
			pTransaction = pConnection.BeginTransaction(transactionName);
		}
		/// <summary>
		/// The automatic-transaction flag is restored only if Commit succeeds, but the transaction
		/// field is cleared either way. After a commit that throws, the helper therefore holds no
		/// transaction.
		/// </summary>
		public void CommitTransaction()
		{
			try
			{
				pTransaction.Commit();
				AutomaticTransaction = pAutomaticTransactionBackup;
			}
			finally
			{
				pTransaction = null;
			}
		}
		/// <summary>
		/// Follows the same pattern as CommitTransaction: the flag is restored only on success, and
		/// the field is always cleared.
		/// </summary>
		public virtual void RollBackTransaction()
		{
			try
			{
				pTransaction.Rollback();

				AutomaticTransaction = pAutomaticTransactionBackup;
			}
			finally
			{
				pTransaction = null;
			}
		}
		/// <summary>
		/// Rolls back to the given transaction or savepoint name. When that ends the transaction,
		/// it clears the field and restores the flag in the same way as the parameterless
		/// rollback; after a rollback to a savepoint the transaction goes on.
		/// </summary>
		public virtual void RollBackTransaction(string transactionName)
		{
			try
			{
				pTransaction.Rollback(transactionName);
				AutomaticTransaction = pAutomaticTransactionBackup;
			}
			finally
			{
				if (pTransaction.Connection == null)
				{
					pTransaction = null;
				}
			}
		}
        /// <summary>
        /// The protected setter lets derived classes attach a transaction that was started
        /// elsewhere. CreateCommand, SelectJoin and SelectJoinReader read this value.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
		public SqlTransaction Transaction
		{
			get { return pTransaction; }
			protected set { pTransaction = value; }
		}
        /// <summary>
        /// Virtual and null here, as are the other three catalogs below, so callers must allow for
        /// null unless a derived class overrides them.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
		public virtual ITdoTable[] TdoTables
		{
			get { return null; }
		}

        [XmlIgnore]
		[Browsable(false)]
        public virtual ITdoTableFunction[] TdoTableFunctions
		{
			get 
            { return null; }
		}

        [XmlIgnore]
		[Browsable(false)]
        public virtual ITdoView[] TdoViews
		{
			get 
            { return null; }
		}

        [XmlIgnore]
		[Browsable(false)]
        public virtual ITdoStoredProcedure[] TdoStoredProcedures
		{
			get 
            { return null; }
		}
        [Browsable(false)]
        [XmlIgnore]
		public System.Data.SqlClient.SqlConnection Connection
		{
			get { return pConnection; }
			protected set { pConnection = value; }
		}

        /// <summary>
        /// Read when each command is built, so a change affects only commands created after it.
        /// </summary>
        [XmlIgnore]
		[Browsable(false)]
		public virtual int CommandTimeOut
		{
			get { return pCommandTimeOut; }
			set { pCommandTimeOut = value; }
		}
		/// <summary>
		/// The reader methods do not go through the automatic open/close or automatic transaction
		/// steps, so the connection must already be open. The returned reader is still open, and
		/// the caller must close it.
		/// </summary>
		public virtual SqlDataReader ExecuteReader(string commandText)
		{
			SqlCommand cmd = this.CreateCommand(commandText);
			cmd.StatementCompleted += new StatementCompletedEventHandler(((ITdoHelper)this).internalStatementCompletedEventHandler);
			return cmd.ExecuteReader();
		}
		/// <summary>
		/// The behavior is passed straight to SqlCommand. For example,
		/// CommandBehavior.CloseConnection closes the connection when the reader is closed.
		/// </summary>
		public virtual SqlDataReader ExecuteReader(string commandText, System.Data.CommandBehavior commandBehavior)
		{
			SqlCommand cmd = this.CreateCommand(commandText); 
			cmd.StatementCompleted +=new StatementCompletedEventHandler(((ITdoHelper)this).internalStatementCompletedEventHandler);
			return cmd.ExecuteReader(commandBehavior);
		}
		/// <summary>
		/// As with ExecuteReader, the connection must already be open, and the caller owns the
		/// returned XmlReader.
		/// </summary>
		public virtual System.Xml.XmlReader ExecuteXmlReader(string commandText)
		{
			SqlCommand cmd = this.CreateCommand(commandText);
			cmd.StatementCompleted += new StatementCompletedEventHandler(((ITdoHelper)this).internalStatementCompletedEventHandler);
			return cmd.ExecuteXmlReader();
		}
   	    /// <summary>
   	    /// Shortcut for a Text command with no notification request; it goes through the full
   	    /// overload below.
   	    /// </summary>
   	    public virtual SqlCommand CreateCommand(string commandText, params SqlParameter[] sqlParameters)
		{
			return this.CreateCommand(commandText, System.Data.CommandType.Text, null, false, sqlParameters);
		}
        public virtual SqlCommand CreateCommand(string commandText, System.Data.CommandType commandType, params SqlParameter[] sqlParameters)
		{
			return this.CreateCommand(commandText, commandType, null, false, sqlParameters);
		}
		/// <summary>
		/// Binds the new command to the current connection and transaction and sets this helper's
		/// timeout. Each kept parameter is cloned before it is added, because a SqlParameter can
		/// belong to only one SqlParameterCollection. As a result, the caller's array can be
		/// reused, but output values must be read from cmd.Parameters and not from the objects
		/// passed in.
		/// </summary>
		public virtual SqlCommand CreateCommand (string commandText, System.Data.CommandType commandType, System.Data.Sql.SqlNotificationRequest sqlNotificationRequest, bool notificationAutoEnlist, params SqlParameter[] sqlParameters)
		{
			SqlCommand cmd = new SqlCommand(commandText, this.pConnection, pTransaction);
			cmd.CommandTimeout = this.pCommandTimeOut;
			cmd.CommandType = commandType;
			cmd.Notification = sqlNotificationRequest;
			// Set only when it changes: Mono's SqlCommand has no setter for it and reads false.
			if (cmd.NotificationAutoEnlist != notificationAutoEnlist)
			{
				cmd.NotificationAutoEnlist = notificationAutoEnlist;
			}
			if ((null != sqlParameters) && (sqlParameters.Length > 0))
			{
				foreach (SqlParameter parameter in sqlParameters)
				{
					// Because && binds tighter than ||, an Input or InputOutput parameter is
					// copied only when its Value is not null, while Output and ReturnValue
					// parameters are always copied. For example, an Input parameter with Value
					// null is dropped, but one set to DBNull.Value is kept.
					if ((parameter.Direction == System.Data.ParameterDirection.Input || 
                        parameter.Direction == System.Data.ParameterDirection.InputOutput) && 
                        (parameter.Value != null) || 
						(parameter.Direction == System.Data.ParameterDirection.Output || 
						parameter.Direction == System.Data.ParameterDirection.ReturnValue))
					{
						cmd.Parameters.Add((SqlParameter)((ICloneable)parameter).Clone());
					}
				}
			}
			return cmd;
		}
		/// <summary>
		/// Goes through the automatic steps: open the connection if it is closed, then start a
		/// transaction if that is enabled. The finally block undoes them in reverse order,
		/// transaction first. UnPrepareAutomaticConnection leaves the connection open while the
		/// Transaction property is non-null.
		/// </summary>
		public virtual int ExecuteNonQuery(string commandText)
		{
			try
			{
				((ITdoHelper)this).PrepareAutomaticConnection();
				((ITdoHelper)this).PrepareAutomaticTransaction();
                SqlCommand cmd = this.CreateCommand(commandText);
				cmd.StatementCompleted+=new StatementCompletedEventHandler(((ITdoHelper)this).internalStatementCompletedEventHandler);
				return cmd.ExecuteNonQuery();
			}
			finally
			{
                ((ITdoHelper)this).UnPrepareAutomaticTransaction();
                ((ITdoHelper)this).UnPrepareAutomaticConnection();
			}
		}
		/// <summary>
		/// Uses the same automatic open and transaction steps as ExecuteNonQuery, and returns the
		/// first column of the first row.
		/// </summary>
		public virtual object ExecuteScalar(string commandText)
		{
			try
			{
                ((ITdoHelper)this).PrepareAutomaticConnection();
                ((ITdoHelper)this).PrepareAutomaticTransaction();
				SqlCommand cmd = this.CreateCommand(commandText);
				cmd.StatementCompleted+=new StatementCompletedEventHandler(((ITdoHelper)this).internalStatementCompletedEventHandler);
				return cmd.ExecuteScalar();
			}
			finally
			{
                ((ITdoHelper)this).UnPrepareAutomaticTransaction();
                ((ITdoHelper)this).UnPrepareAutomaticConnection();
			}
		}
		/// <summary>
		/// Invariant culture keeps sorting and string comparison in the table independent of the
		/// thread culture. BeginLoadData suspends notifications, index upkeep and constraints
		/// during Fill, and EndLoadData turns them back on, so a constraint violation surfaces
		/// there. SqlDataAdapter.Fill opens and closes a connection that was closed.
		/// </summary>
		public virtual System.Data.DataTable Fill(string selectCommandText, string entityName)
		{
			System.Data.DataTable dt = new System.Data.DataTable(entityName);
			dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
			dt.BeginLoadData();
			SqlDataAdapter da = this.CreateDataAdapter(selectCommandText);

			da.SelectCommand.StatementCompleted += new StatementCompletedEventHandler(((ITdoHelper)this).internalStatementCompletedEventHandler);
			da.FillError += new FillErrorEventHandler(internalFillErrorEventHandler);
			da.RowUpdated += new SqlRowUpdatedEventHandler(internalRowUpdatedEventHandler);
			da.RowUpdating += new SqlRowUpdatingEventHandler(internalRowUpdatingEventHandler);
			
			da.Fill(dt);
			dt.EndLoadData();
			return dt;
		}
		
        /// <summary>
        /// The select command is built through CreateCommand, so the parameters are filtered and
        /// cloned as described there and bound to the current transaction.
        /// </summary>
        public virtual SqlDataAdapter CreateDataAdapter(string selectCommandText, params SqlParameter[] sqlParameters)
		{
            SqlDataAdapter da = new System.Data.SqlClient.SqlDataAdapter();
			da.SelectCommand = this.CreateCommand(selectCommandText, sqlParameters);
			return da;

		}

        /// <summary>
        /// Any of the four commands may be null. They are set as given, without being rebound to
        /// this helper's connection or transaction.
        /// </summary>
        public virtual SqlDataAdapter CreateDataAdapter(SqlCommand selectCommand, SqlCommand insertCommand, SqlCommand updateCommand, SqlCommand deleteCommand)
        {
            SqlDataAdapter da = new System.Data.SqlClient.SqlDataAdapter();
            da.DeleteCommand = deleteCommand;
			da.InsertCommand = insertCommand;
			da.SelectCommand = selectCommand;
			da.UpdateCommand = updateCommand;
			return da;

        }

        /// <summary>
        /// Every adapter setting comes from the caller. Per SqlDataAdapter, updateBatchSize 0 uses
        /// the largest batch the server accepts and 1 turns batching off.
        /// </summary>
        public virtual SqlDataAdapter CreateDataAdapter(SqlCommand selectCommand, SqlCommand insertCommand, SqlCommand updateCommand, SqlCommand deleteCommand,bool acceptChangesDuringFill, bool acceptChangesDuringUpdate, bool continueUpdateOnError, System.Data.LoadOption fillLoadOption, System.Data.MissingMappingAction missingMappingAction, System.Data.MissingSchemaAction missingSchemaAction, bool returnProviderSpecificTypes, int updateBatchSize)
        {
            SqlDataAdapter da = new System.Data.SqlClient.SqlDataAdapter();
            da.AcceptChangesDuringFill = acceptChangesDuringFill;
			da.AcceptChangesDuringUpdate = acceptChangesDuringUpdate;
			da.ContinueUpdateOnError = continueUpdateOnError;
			da.DeleteCommand = deleteCommand;
			da.FillLoadOption = fillLoadOption;
			da.InsertCommand = insertCommand;
			da.MissingMappingAction = missingMappingAction;
			da.MissingSchemaAction = missingSchemaAction;
			da.ReturnProviderSpecificTypes = returnProviderSpecificTypes;
			da.SelectCommand = selectCommand;
			da.UpdateBatchSize = updateBatchSize;
			da.UpdateCommand = updateCommand;
			return da;
        }


		/// <summary>
		/// Works like Fill(string, string), but leaves the table with the default DataTable name.
		/// </summary>
		public virtual System.Data.DataTable Fill(string selectCommandText)
		{
            System.Data.DataTable dt = new System.Data.DataTable();
			dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
			dt.BeginLoadData();
            SqlDataAdapter da = this.CreateDataAdapter(selectCommandText);
            da.SelectCommand.StatementCompleted += new StatementCompletedEventHandler(((ITdoHelper)this).internalStatementCompletedEventHandler);
            da.FillError += new FillErrorEventHandler(internalFillErrorEventHandler);
            da.RowUpdated += new SqlRowUpdatedEventHandler(internalRowUpdatedEventHandler);
            da.RowUpdating += new SqlRowUpdatingEventHandler(internalRowUpdatingEventHandler);
			
			da.Fill(dt);
			dt.EndLoadData();
			return dt;
		}
		/// <summary>
		/// The text is "SELECT " + ColumnName + " " + Caption, so Caption becomes the column alias.
		/// For example, ColumnName "dbo.f(1)" and Caption "x" give "SELECT dbo.f(1) x". The call
		/// runs through ExecuteScalar, so the automatic open and transaction steps apply.
		/// </summary>
		public virtual object ExecuteScalarFunction(ITdoColumn scalarFunction)
		{
			return this.ExecuteScalar("SELECT " + scalarFunction.ColumnName + " " + scalarFunction.Caption);
		}
		
		/// <summary>
		/// Returns one row with one column per function. For example, two columns "f1()" with
		/// Caption "A" and "f2()" with Caption "B" yield "SELECT f1() A,f2() B". An empty array
		/// yields "SELECT " with no column list. This path goes through Fill, not the automatic
		/// steps.
		/// </summary>
		public virtual System.Data.DataTable ExecuteScalarFunctions(params ITdoColumn[] scalarFunctions)
		{
			string[] func = new string[scalarFunctions.Length];
			for (int cnt = 0; cnt < scalarFunctions.Length; cnt++)
			{
				func[cnt] = scalarFunctions[cnt].ColumnName + " " + scalarFunctions[cnt].Caption;
			}
			return this.Fill("SELECT " + String.Join(",", func));
		}

        /// <summary>
        /// Reads schema only, with no rows, from "select * from " plus the full entity name.
        /// MissingSchemaAction.AddWithKey brings in primary key and identity information. After the
        /// fill, the table is renamed to the short EntityName.
        /// </summary>
        public System.Data.DataTable FillSchema(ITdoEntity entity, System.Data.SchemaType schemaType)
		{
			System.Data.DataTable dt = new System.Data.DataTable();
			dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
			System.Data.SqlClient.SqlCommand sqlCommand = this.CreateCommand("select * from " + entity.FullEntityName);
            sqlCommand.CommandTimeout = this.pCommandTimeOut;
            SqlDataAdapter ad = this.CreateDataAdapter(sqlCommand, null, null, null, false, false, false, System.Data.LoadOption.PreserveChanges, System.Data.MissingMappingAction.Passthrough, System.Data.MissingSchemaAction.AddWithKey, true, 0);
            ad.SelectCommand.StatementCompleted += new StatementCompletedEventHandler(((ITdoHelper)this).internalStatementCompletedEventHandler);
            ad.FillError += new FillErrorEventHandler(internalFillErrorEventHandler);
            ad.RowUpdated += new SqlRowUpdatedEventHandler(internalRowUpdatedEventHandler);
            ad.RowUpdating += new SqlRowUpdatingEventHandler(internalRowUpdatingEventHandler);
			ad.FillSchema(dt, schemaType);
			dt.TableName = entity.EntityName;
			return dt;
		}

        /// <summary>
        /// The JoinHelper arrays are read per join index cnt: joins[cnt] supplies the keyword,
        /// tables[cnt*2+1] is the right-hand entity, and fields[cnt*2] and fields[cnt*2+1] are
        /// compared with sqlOperators[cnt]. Only tables[0] and the odd entries are written into
        /// FROM. For example, with joins [Inner, Left] and tables [A, B, B, C], the text is "A
        /// INNER JOIN B ON ... LEFT OUTER JOIN C ON ...".
        /// </summary>
        public virtual System.Data.DataTable SelectJoin(JoinHelper joinInfo, string clauses, params ITdoColumn[] selectFields)
        {
            string columnsClause = TdoEntityBase.FieldsJoinList(selectFields);
            // The state is captured before anything runs, so the finally block can put the
            // connection back the way the caller had it.
            System.Data.ConnectionState orgConnState = this.Connection.State;
            SqlCommand cmd = new SqlCommand();
            cmd.StatementCompleted +=new StatementCompletedEventHandler(((ITdoHelper)this).internalStatementCompletedEventHandler);
            cmd.Connection = pConnection;
            cmd.Transaction = pTransaction;
            cmd.CommandTimeout = this.CommandTimeOut;
            string TablesClause = "";
            string joinKeyword = "";
            string onClause = "";
            TablesClause += joinInfo.tables[0].FullEntityName;
            int cnt = 0;
            for (cnt = 0; cnt < joinInfo.joins.Length; cnt++)
	        {
                Join j = joinInfo.joins[cnt];
                // A Join value outside these five cases keeps the keyword from the previous pass,
                // or the empty string on the first pass.
                switch (j)
                {
                    case Join.InnerJoin:
                        joinKeyword = " INNER JOIN ";
                        break;
                    case Join.FullOuterJoin:
                        joinKeyword = " FULL OUTER JOIN ";
                        break;
                    case Join.LeftOuterJoin:
                        joinKeyword = " LEFT OUTER JOIN ";
                        break;
                    case Join.RightOuterJoin:
                        joinKeyword = " RIGHT OUTER JOIN ";
                        break;
                    case Join.CrossJoin:
                        joinKeyword = " CROSS JOIN ";
                        break;
                }
                TablesClause += joinKeyword;
                // Table functions are checked first and written with FullSelectEntityName(), as
                // are other TdoEntityBase instances. Any other entity falls back to its bare
                // EntityName.
                if (joinInfo.tables[(cnt * 2) + 1] is TdoTableFunctionBase)
                {
                    TablesClause += ((TdoTableFunctionBase)joinInfo.tables[(cnt * 2) + 1]).FullSelectEntityName();
                }
                else if (joinInfo.tables[(cnt * 2) + 1] is TdoEntityBase)
                {
                    TablesClause += ((TdoEntityBase)joinInfo.tables[(cnt * 2) + 1]).FullSelectEntityName();
                }
                else
                {
                    TablesClause += joinInfo.tables[(cnt * 2) + 1].EntityName;
                }
                // A cross join takes no ON condition.
                if (j == Join.CrossJoin)
                {
                    continue;
                }
                onClause = " ON ";
                // The ON condition names each column by its entity's short EntityName, not by
                // FullEntityName, so those names must match what the FROM text exposes.
                onClause += joinInfo.fields[(cnt * 2)].TdoEntity.EntityName + "." + joinInfo.fields[(cnt * 2)].ColumnName;
                onClause += " " + (string)(new SqlOperatorHelper(joinInfo.sqlOperators[cnt])) + " ";
                onClause += joinInfo.fields[(cnt * 2) + 1].TdoEntity.EntityName + "." + joinInfo.fields[(cnt * 2) + 1].ColumnName + " ";
                TablesClause += onClause + " ";
	        }
            // clauses is appended directly after the last ON condition, so it should begin with a
            // keyword such as WHERE or ORDER BY.
            cmd.CommandText = "select " + columnsClause + " from " + TablesClause + clauses;
            cmd.CommandType = CommandType.Text;

            // Each entry must be a TdoTableBase for the cast to succeed. Its pending SqlParameters
            // are moved onto the command and its collection is then cleared, so no parameter sits
            // in two collections at once. An entity listed twice, like B in [A, B, B, C], adds its
            // parameters only once, because its collection is already empty the second time.
            foreach (ITdoEntity entity in joinInfo.tables)
            {
                TdoTableBase tdoTableBase = (TdoTableBase)entity;

                for (int parameterIndex = 0; parameterIndex < tdoTableBase.pTdoParameterCollection.ParameterCollection.Count; parameterIndex++)
                {
                    cmd.Parameters.Add((SqlParameter)tdoTableBase.pTdoParameterCollection.ParameterCollection[parameterIndex]);
                }
                tdoTableBase.pTdoParameterCollection.ParameterCollection.Clear();
            }
            SqlDataAdapter da = new SqlDataAdapter(cmd);
            da.FillError += new FillErrorEventHandler(internalFillErrorEventHandler);
            da.RowUpdated += new SqlRowUpdatedEventHandler(internalRowUpdatedEventHandler);
            da.RowUpdating += new SqlRowUpdatingEventHandler(internalRowUpdatingEventHandler);
            System.Data.DataTable dt = new System.Data.DataTable();
            dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
            da.SelectCommand.Transaction = this.pTransaction;
            // The connection is opened only if it was not already open. The finally block returns
            // it to its original state: it reopens the connection if it was open before and is now
            // Closed, and closes it if it was Closed before and is now Open.
            try
            {
                if (orgConnState != ConnectionState.Open)
                {
                    this.Connection.Open();
                }
                dt.BeginLoadData();
                da.Fill(dt);
                dt.EndLoadData();
            }
            finally
            {
                if (orgConnState == ConnectionState.Open && this.Connection.State == ConnectionState.Closed)
                {
                    //reopen connection if conn state was originally open
                    this.Connection.Open();
                }
                else if (orgConnState == ConnectionState.Closed && this.Connection.State == ConnectionState.Open)
                {
                    this.Connection.Close(); //keep state the same
                }
                // Clearing the command's parameters releases them, and Reset is then called on
                // each table's parameter collection so the tables start the next query fresh, even
                // when Fill throws.
                cmd.Parameters.Clear();
                foreach (ITdoEntity entity in joinInfo.tables)
                {
                    TdoTableBase tdoTableBase = (TdoTableBase)entity;
                    tdoTableBase.pTdoParameterCollection.Reset();
                }
            }
            return dt;
        }
        
		/// <summary>
		/// Runs the join with no extra clauses appended.
		/// </summary>
		public virtual System.Data.DataTable SelectJoin(JoinHelper joinInfo, params ITdoColumn[] selectFields)
		{
            return SelectJoin(joinInfo, "", selectFields);
			
		}


        /// <summary>
        /// Builds the same SQL text and moves the parameters the same way as SelectJoin, but does
        /// not open the connection, which must already be open. The returned reader is still open,
        /// and the caller must close it. The command keeps its parameters while the reader is open,
        /// so output values can be read once the reader closes.
        /// </summary>
        public virtual System.Data.SqlClient.SqlDataReader SelectJoinReader(JoinHelper joinInfo, string clauses, params ITdoColumn[] selectFields)
        {
            string columnsClause = TdoEntityBase.FieldsJoinList(selectFields);
            SqlCommand cmd = new SqlCommand();
            cmd.StatementCompleted +=new StatementCompletedEventHandler(((ITdoHelper)this).internalStatementCompletedEventHandler);
            cmd.Connection = pConnection;
            cmd.Transaction = pTransaction;
            cmd.CommandTimeout = this.CommandTimeOut;
            string TablesClause = "";
            string joinKeyword = "";
            string onClause = "";
            TablesClause += joinInfo.tables[0].FullEntityName;
            int cnt = 0;
            for (cnt = 0; cnt < joinInfo.joins.Length; cnt++)
	        {
                Join j = joinInfo.joins[cnt];
                switch (j)
                {
                    case Join.InnerJoin:
                        joinKeyword = " INNER JOIN ";
                        break;
                    case Join.FullOuterJoin:
                        joinKeyword = " FULL OUTER JOIN ";
                        break;
                    case Join.LeftOuterJoin:
                        joinKeyword = " LEFT OUTER JOIN ";
                        break;
                    case Join.RightOuterJoin:
                        joinKeyword = " RIGHT OUTER JOIN ";
                        break;
                    case Join.CrossJoin:
                        joinKeyword = " CROSS JOIN ";
                        break;
                }
                TablesClause += joinKeyword;
                if (joinInfo.tables[(cnt * 2) + 1] is TdoTableFunctionBase)
                {
                    TablesClause += ((TdoTableFunctionBase)joinInfo.tables[(cnt * 2) + 1]).FullSelectEntityName();
                }
                else if (joinInfo.tables[(cnt * 2) + 1] is TdoEntityBase)
                {
                    TablesClause += ((TdoEntityBase)joinInfo.tables[(cnt * 2) + 1]).FullSelectEntityName();
                }
                else
                {
                    TablesClause += joinInfo.tables[(cnt * 2) + 1].EntityName;
                }
                // A cross join takes no ON condition.
                if (j == Join.CrossJoin)
                {
                    continue;
                }
                onClause = " ON ";
                onClause += joinInfo.fields[(cnt * 2)].TdoEntity.EntityName + "." + joinInfo.fields[(cnt * 2)].ColumnName;
                onClause += " " + (string)(new SqlOperatorHelper(joinInfo.sqlOperators[cnt])) + " ";
                onClause += joinInfo.fields[(cnt * 2) + 1].TdoEntity.EntityName + "." + joinInfo.fields[(cnt * 2) + 1].ColumnName + " ";
                TablesClause += onClause + " ";
	        }
			cmd.CommandText = "select " + columnsClause + " from " + TablesClause + clauses;
			cmd.CommandType = CommandType.Text;

            foreach (ITdoEntity entity in joinInfo.tables)
			{
				TdoTableBase tdoTableBase = (TdoTableBase)entity;
				    
				for (int parameterIndex = 0; parameterIndex < tdoTableBase.pTdoParameterCollection.ParameterCollection.Count; parameterIndex++)
				{
					cmd.Parameters.Add((SqlParameter)tdoTableBase.pTdoParameterCollection.ParameterCollection[parameterIndex]);
				}
                tdoTableBase.pTdoParameterCollection.ParameterCollection.Clear();
			}
            cmd.Transaction = this.pTransaction;
            try
            {
                return cmd.ExecuteReader();
            }
            finally
            {
                // Resets every table's parameter collection whether ExecuteReader returns a reader
                // or throws.
                foreach (ITdoEntity entity in joinInfo.tables)
			{
				TdoTableBase tdoTableBase = (TdoTableBase)entity;
				tdoTableBase.pTdoParameterCollection.Reset();
			}

            }

        }
        /// <summary>
        /// Runs the join reader with no extra clauses appended.
        /// </summary>
        public virtual System.Data.SqlClient.SqlDataReader SelectJoinReader(JoinHelper joinInfo, params ITdoColumn[] selectFields)
        {
            return SelectJoinReader(joinInfo, "", selectFields);
        }
		#endregion
		/// <summary>
		/// Raised from Dispose through InvokeDisposed, as IComponent requires.
		/// </summary>
		public event System.EventHandler Disposed;
        [NonSerialized]
        private System.Data.SqlClient.SqlConnection pConnection;
        [NonSerialized]
        private System.Data.SqlClient.SqlTransaction pTransaction;
        /// <summary>
        /// Serialized so OnDeserializedMethod can rebuild the connection.
        /// </summary>
        private string pConnectionString;

        /// <summary>
        /// Disposing a SqlTransaction that was never committed rolls it back, and an open
        /// connection is then closed. The finally block raises Disposed and suppresses finalization
        /// even if closing throws.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (this.pTransaction != null)
                {
                    this.pTransaction.Dispose();
                }
                if (this.pConnection != null && this.pConnection.State == ConnectionState.Open)
                {
                    this.pConnection.Close();
                }
            }
            finally
            {
                this.InvokeDisposed(this, EventArgs.Empty);
                GC.SuppressFinalize(this);
            }
        }
        /// <summary>
        /// Opens the connection only when the flag is on and the state is exactly Closed, so a
        /// Broken connection is left alone. The server version is recorded the first time the
        /// connection is opened.
        /// </summary>
        void ITdoHelper.PrepareAutomaticConnection()
        {
            if (this.AutomaticOpenCloseConnection && this.Connection.State == ConnectionState.Closed)
            {
                this.pConnection.Open();
                if (string.IsNullOrEmpty(pServerVersion))
                {
                    pServerVersion = this.pConnection.ServerVersion;
                }
            }
        }

        /// <summary>
        /// Closes the connection only when the flag is on, the connection is Open and no
        /// transaction is held. The connection therefore stays open while any manual or automatic
        /// transaction exists.
        /// </summary>
        void ITdoHelper.UnPrepareAutomaticConnection()
        {
            if (this.AutomaticOpenCloseConnection && this.Connection.State == ConnectionState.Open && (this.Transaction == null))
            {
                this.pConnection.Close();
            }
        }

        /// <summary>
        /// Starts a transaction only when the flag is on, no transaction is held and the connection
        /// is already open. A transaction started with BeginTransaction takes its place.
        /// </summary>
        void ITdoHelper.PrepareAutomaticTransaction()
        {
            if (this.AutomaticTransaction && this.Transaction == null && this.pConnection.State == ConnectionState.Open)
            {
                this.pTransaction = this.pConnection.BeginTransaction();
            }
        }

        /// <summary>
        /// Commits whenever the flag is on and any transaction is held, including one started with
        /// BeginTransaction while AutomaticTransaction was true.
        /// </summary>
        void ITdoHelper.UnPrepareAutomaticTransaction()
        {
            if (this.AutomaticTransaction && (this.Transaction != null))
            {
                this.pTransaction.Commit();
                this.pTransaction = null;
            }
			
		}

		/// <summary>
		/// Passes on StateChange from whichever connection the ConnectionString setter last
		/// created; the sender is that SqlConnection.
		/// </summary>
		public event StateChangeEventHandler ConnectionStateChange;
        private void internalConnectionStateChangeEventHandler(object sender, System.Data.StateChangeEventArgs e)
		{
			if (ConnectionStateChange != null)
				ConnectionStateChange(sender, e);
		}
		
		public event SqlInfoMessageEventHandler InfoMessage;
        private void internalInfoMessageEventHandler(object sender, System.Data.SqlClient.SqlInfoMessageEventArgs e)
		{
			if (InfoMessage != null)
				InfoMessage(sender, e);
			
		}
		public event StatementCompletedEventHandler StatementCompleted;
        /// <summary>
        /// Implemented explicitly on ITdoHelper so that callers holding the interface can attach it
        /// to their own commands. Every command built in this class attaches it, so
        /// StatementCompleted reports the row count of each statement.
        /// </summary>
        void ITdoHelper.internalStatementCompletedEventHandler(object sender, StatementCompletedEventArgs e)
		{
			if (StatementCompleted != null)
				StatementCompleted(sender, e);
		}
		
		/// <summary>
		/// Handlers receive FillErrorEventArgs and can set Continue to skip the failing row instead
		/// of letting Fill throw.
		/// </summary>
		public event FillErrorEventHandler FillError;
        private void internalFillErrorEventHandler(object sender, FillErrorEventArgs e)
		{
			if (FillError != null)
				FillError(sender, e);
		}

		public event SqlRowUpdatedEventHandler RowUpdated;
        /// <summary>
        /// Hooked to the adapters built in Fill, FillSchema and SelectJoin.
        /// </summary>
        private void internalRowUpdatedEventHandler(object sender, SqlRowUpdatedEventArgs e)
		{
			if (RowUpdated != null)
				RowUpdated(sender, e);
		}
		
		public event SqlRowUpdatingEventHandler RowUpdating;

        /// <summary>
        /// Hooked to the same adapters as RowUpdated.
        /// </summary>
        private void internalRowUpdatingEventHandler(object sender, SqlRowUpdatingEventArgs e)
		{
			if (RowUpdating != null)
				RowUpdating(sender, e);
		}
		
		/// <summary>
		/// Called only from Dispose; the null check skips the call when no one has subscribed.
		/// </summary>
		private void InvokeDisposed(object sender, EventArgs e)
		{
			if (Disposed != null)
				Disposed(sender, e);
		}
        /// <summary>
        /// Runs after the serialized fields are restored. It makes a new async command store, and
        /// re-setting ConnectionString rebuilds the NonSerialized connection and its StateChange
        /// hook. If the last recorded state was Open, OpenConnection reopens the connection; any
        /// other recorded state is normalized to Closed. The connection is not rebuilt when the
        /// string is null or empty.
        /// </summary>
        [System.Runtime.Serialization.OnDeserialized()]
        private void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            this.pSqlCommandAsyncStore = Hashtable.Synchronized(new Hashtable());
            if (!string.IsNullOrEmpty(this.pConnectionString))
            {
                this.ConnectionString = this.pConnectionString;
                if (this.pConnectionStateBackup == ConnectionState.Open)
                {
                    this.OpenConnection();
                }
                else
                {
                   pConnectionStateBackup = ConnectionState.Closed;
                }
            }           
        }
        #region Site
        /// <summary>
        /// Gets or sets the site of the TdoHelper instance.
        /// </summary>
        [XmlIgnore]
        public ISite Site
        {
            get
            {
                return this.piSite;
            }
            set
            {
                this.piSite = value;
            }
        }
        /// <summary>
        /// The site is NonSerialized, so a deserialized helper has no site until one is assigned.
        /// </summary>
        [NonSerialized]
        private ISite piSite;
        #endregion
	}
}
