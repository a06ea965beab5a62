/*
 * Runs a named stored procedure through an ITdoHelper, either synchronously with a chosen result
 * shape or through the SqlCommand Begin/End pattern. Each call first asks the helper to prepare
 * its automatic connection and transaction. It then builds a command from FullName and the
 * pParameters array, and hooks the command's StatementCompleted so this object re-raises it.
 * Table, dataset, scalar and non-query calls copy output values back into pParameters and then
 * release the connection and transaction; reader calls leave both in place and hand back the
 * command's parameter collection. Async calls store the command in the helper's
 * SqlCommandAsyncStore under a Guid carried by a TdoStateObject, and End looks it up, finishes the
 * call and removes it.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Tdo.Common.Helper;
using System.Xml;
using System.Xml.Serialization;

namespace Tdo.Common.Programmability
{
    /// <summary>
    /// Base for procedure wrappers. Nothing in this class assigns the name, schema, helper or
    /// parameter array, so they must be set before any execute method runs. The helper and the
    /// parameters are not serialized.
    /// </summary>
    [Serializable]
    [Browsable(false)]
    [System.CLSCompliant(true)]
    public class TdoStoredProcedureBase : ITdoStoredProcedure
    {
        protected string procedurename;
        protected string pSchemaName;
        [NonSerialized]
        protected ITdoHelper pTdoHelper;
        /// <summary>
        /// Parameter definitions and values. The same array is passed to every command this object
        /// builds, and it receives the output values afterwards.
        /// </summary>
        [NonSerialized]
        protected SqlParameter[] pParameters;

        public TdoStoredProcedureBase()
        {
        }

        #region Properties
        [XmlIgnore]
        public ITdoHelper TdoHelper
        {
            get
            {
                return pTdoHelper;
            }
        }

        public string SchemaName
        {
            get
            {
                return pSchemaName;
            }
        }

        public string Name
        {
            get
            {
                return procedurename;
            }
        }

        /// <summary>
        /// Schema-qualified name used as the command text: schema dbo and name GetOrders give
        /// dbo.GetOrders.
        /// </summary>
        [Browsable(false)]
        public string FullName
        {
            get
            {
                return pSchemaName + "." + procedurename;
            }
        }
        #endregion

        #region Protected methods
        protected virtual void AssignParameterValues(params INullable[] parameters)
        {
            int j = 0;

            for (int i = 0; i < pParameters.Length; i++)
            {
                if (pParameters[i].Direction == ParameterDirection.Input || pParameters[i].Direction == ParameterDirection.InputOutput)
                {
                    if (parameters[j] != null)
                    {
                        pParameters[i].Value = parameters[j];
                    }
                    j++;
                }
            }
        }
        #endregion

        #region Synchronous Methods
        /// <summary>
        /// Table, dataset, non-query and scalar calls share one dispatcher with default command
        /// behavior. They discard the command's parameter collection because the output values are
        /// copied into pParameters.
        /// </summary>
        public virtual DataTable FillDataTable()
        {
            return (DataTable)this.ExecuteSyncStoredProcedure(StoredProcedureSyncResultType.DataTable);
        }
        public virtual DataSet FillDataSet()
        {
            return (DataSet)this.ExecuteSyncStoredProcedure(StoredProcedureSyncResultType.DataSet);
        }

        public virtual int ExecuteNonQuery()
        {
            return (int)this.ExecuteSyncStoredProcedure(StoredProcedureSyncResultType.NonQuery);
        }

        /// <summary>
        /// Reader calls return before any output values are copied. SQL Server sends output and
        /// return values after the result rows, so they can be read from the returned collection
        /// only once the reader is closed.
        /// </summary>
        public virtual SqlDataReader ExecuteReader(CommandBehavior commandBehavior, out SqlParameterCollection sqlOutputParameterCollection)
        {
            return (SqlDataReader)ExecuteSyncStoredProcedure(StoredProcedureSyncResultType.Reader, commandBehavior, out sqlOutputParameterCollection);
        }

        public virtual SqlDataReader ExecuteReader(CommandBehavior commandBehavior)
        {
            SqlParameterCollection sqlParams;

            return (SqlDataReader)ExecuteSyncStoredProcedure(StoredProcedureSyncResultType.Reader, commandBehavior, out sqlParams);
        }

        public virtual SqlDataReader ExecuteReader()
        {
            SqlParameterCollection sqlParams;

            return (SqlDataReader)ExecuteSyncStoredProcedure(StoredProcedureSyncResultType.Reader, CommandBehavior.Default, out sqlParams);
        }

        public virtual object ExecuteScalar()
        {
            return ExecuteSyncStoredProcedure(StoredProcedureSyncResultType.Scalar);
        }

        /// <summary>
        /// Uses the XmlReader-only overload so the command's parameter collection can be returned
        /// along with the reader.
        /// </summary>
        public virtual XmlReader ExecuteXmlReader(out SqlParameterCollection sqlOutputParameterCollection)
        {
            return ExecuteSyncStoredProcedure(out sqlOutputParameterCollection);
        }

        public virtual XmlReader ExecuteXmlReader()
        {
            return (XmlReader)ExecuteSyncStoredProcedure(StoredProcedureSyncResultType.XmlReader);
        }

        /// <summary>
        /// Sets the Value of every parameter, output ones included, to null.
        /// </summary>
        public void ClearParameterValues()
        {
            for (int i = 0; i < pParameters.Length; i++)
            {
                pParameters[i].Value = null;
            }
        }

        public void AssignOutputParameterValues(SqlCommand sqlCommand)
        {
            AssignOutputParameterValues(sqlCommand.Parameters);
        }

        /// <summary>
        /// Copies InputOutput, Output and ReturnValue values from the executed command's
        /// collection, matching by parameter name; Input values are left alone. The name indexer
        /// throws IndexOutOfRangeException if a name is missing from the collection.
        /// </summary>
        public void AssignOutputParameterValues(SqlParameterCollection sqlParameterCollection)
        {
            for (int index = 0; index < pParameters.Length; ++index)
            {
                if (pParameters[index].Direction == ParameterDirection.InputOutput ||
                    pParameters[index].Direction == ParameterDirection.Output ||
                    pParameters[index].Direction == ParameterDirection.ReturnValue)
                {
                    pParameters[index].Value = sqlParameterCollection[pParameters[index].ParameterName].Value;
                }
            }
        }
        #endregion

        #region Internal methods
        /// <summary>
        /// Prepares like the general dispatcher but attaches no StatementCompleted hook. It neither
        /// copies outputs nor releases the connection, which stays in use while the XmlReader is
        /// open.
        /// </summary>
        internal XmlReader ExecuteSyncStoredProcedure(out SqlParameterCollection sqlOutputParameterCollection)
        {
            TdoHelper.PrepareAutomaticConnection();
            TdoHelper.PrepareAutomaticTransaction();

            SqlCommand xmlreaderCommand = TdoHelper.CreateCommand(FullName, CommandType.StoredProcedure, this.pParameters);
            XmlReader xr = xmlreaderCommand.ExecuteXmlReader();
            sqlOutputParameterCollection = xmlreaderCommand.Parameters;

            return xr;
        }

        /// <summary>
        /// Short form for result types that need no command behavior and whose parameter collection
        /// the caller does not want.
        /// </summary>
        internal object ExecuteSyncStoredProcedure(StoredProcedureSyncResultType storedProcedureResultType)
        {
            SqlParameterCollection sqlParams;

            return ExecuteSyncStoredProcedure(storedProcedureResultType, CommandBehavior.Default, out sqlParams);
        }


        /// <summary>
        /// Prepares the connection and then the transaction before building the command. The fully
        /// buffered result types release them, transaction first, after copying outputs, and any
        /// result type releases them when the call throws. For every result type the command's
        /// parameter collection is handed out through the out argument.
        /// </summary>
        internal object ExecuteSyncStoredProcedure(StoredProcedureSyncResultType storedProcedureResultType, CommandBehavior commandBehavior, out SqlParameterCollection sqlOutputParameterCollection)
        {
            TdoHelper.PrepareAutomaticConnection();
            TdoHelper.PrepareAutomaticTransaction();

            SqlCommand cmd = TdoHelper.CreateCommand(FullName, CommandType.StoredProcedure, this.pParameters);
            // Every command built here reports its statements through this object's
            // StatementCompleted event.
            cmd.StatementCompleted += new StatementCompletedEventHandler(internalTdoCommandStatementCompleted);

            sqlOutputParameterCollection = cmd.Parameters;

            try
            {
                switch (storedProcedureResultType)
                {
                    case StoredProcedureSyncResultType.DataSet:
                        // The DataSet and the DataTable are named after the procedure and use the
                        // invariant culture, so sorting and string comparisons inside them do not
                        // depend on the thread's culture.
                        DataSet dataset = new DataSet(procedurename);
                        dataset.Locale = System.Globalization.CultureInfo.InvariantCulture;
                    
                        SqlDataAdapter da = new SqlDataAdapter();
                        da.SelectCommand = cmd;
                        da.Fill(dataset);

                        // Outputs are copied only after Fill has read every row, which is when their
                        // values are available.
                        AssignOutputParameterValues(cmd);

                        TdoHelper.UnPrepareAutomaticTransaction();
                        TdoHelper.UnPrepareAutomaticConnection();

                        return dataset;
                    case StoredProcedureSyncResultType.DataTable:
                        DataTable datatable = new DataTable(procedurename);
                        datatable.Locale = System.Globalization.CultureInfo.InvariantCulture;
                    
                        SqlDataAdapter adaptersingle = new SqlDataAdapter();
                        adaptersingle.SelectCommand = cmd;
                        adaptersingle.Fill(datatable);

                        AssignOutputParameterValues(cmd);

                        TdoHelper.UnPrepareAutomaticTransaction();
                        TdoHelper.UnPrepareAutomaticConnection();

                        return datatable;
                    case StoredProcedureSyncResultType.NonQuery:
                        int nonQueryResult = cmd.ExecuteNonQuery();
                        AssignOutputParameterValues(cmd);

                        TdoHelper.UnPrepareAutomaticTransaction();
                        TdoHelper.UnPrepareAutomaticConnection();

                        return nonQueryResult;
                    case StoredProcedureSyncResultType.Reader:
                        // Readers return without copying outputs or releasing the connection.
                        // commandBehavior, for example CloseConnection, decides what closing the
                        // reader does.
                        return cmd.ExecuteReader(commandBehavior);
                    case StoredProcedureSyncResultType.XmlReader:
                        return cmd.ExecuteXmlReader();
                    case StoredProcedureSyncResultType.Scalar:
                        // A scalar call returns the first column of the first row, or null when there
                        // are no rows, then copies outputs like the other buffered types.
                        object scalarResult = cmd.ExecuteScalar();

                        AssignOutputParameterValues(cmd);

                        TdoHelper.UnPrepareAutomaticTransaction();
                        TdoHelper.UnPrepareAutomaticConnection();

                        return scalarResult;
                    default:
                        throw new ArgumentException("Unsupported type (" + storedProcedureResultType.ToString() + ")", "storedProcedureResultType");
                }
            }
            catch
            {
                // Nothing is handed back to hold them, so an error releases the transaction and
                // then the connection like the buffered types do.
                TdoHelper.UnPrepareAutomaticTransaction();
                TdoHelper.UnPrepareAutomaticConnection();
                throw;
            }
        }
        #endregion

        #region Asynchronous Methods

        #region BeginExecute... methods

        #region Primitive methods
        /// <summary>
        /// Completion routine given to SqlClient for every Begin call. It unwraps the
        /// TdoStateObject and, if the caller gave a callback, passes it a TdoAsyncResult. That
        /// result carries the caller's own state object together with SqlClient's wait handle,
        /// completion flags and result. Without a callback nothing happens here.
        /// </summary>
        private void internalAsyncCommandTerminated(IAsyncResult asyncResult)
        {
            TdoStateObject tdoStateObject = asyncResult.AsyncState as TdoStateObject;
            if (tdoStateObject == null)
            {
                throw new InvalidProgramException("Tdo Internal Error in internalAsyncCommandTerminated. Cannot retrieve TdoStateObject. Please report this error at Tdo Staff.");
            }

            if (tdoStateObject.callBack != null)
            {
                TdoAsyncResult tdoAsyncResult = new TdoAsyncResult();

                tdoAsyncResult.pAsyncState = tdoStateObject.StateObject;
                tdoAsyncResult.pAsyncWaitHandle = asyncResult.AsyncWaitHandle;
                tdoAsyncResult.pCompletedSynchronously = asyncResult.CompletedSynchronously;
                tdoAsyncResult.pIsCompleted = asyncResult.IsCompleted;
                tdoAsyncResult.pInnerAsyncResult = asyncResult;

                tdoStateObject.callBack(tdoAsyncResult);
            }
        }
        #endregion

        /// <summary>
        /// Finishes a call started by a Begin method. The IAsyncResult is the one Begin returned,
        /// or the one the callback received, which carries it; its AsyncState is the
        /// TdoStateObject, so that its Guid finds the command in SqlCommandAsyncStore. The
        /// MethodName recorded at Begin time picks the matching SqlCommand End method, and a
        /// non-query End releases the automatic transaction and connection.
        /// </summary>
        private object internalEndAsyncCommand(IAsyncResult asyncResult)
        {
                if (asyncResult == null)
                    throw new ArgumentNullException("asyncResult", "value cannot be null");
                if (asyncResult is TdoAsyncResult)
                    asyncResult = ((TdoAsyncResult)asyncResult).pInnerAsyncResult;

                TdoStateObject tdoStateObject = asyncResult.AsyncState as TdoStateObject;
                if (tdoStateObject == null)
                    throw new InvalidCastException("asyncResult is not the same returned object from Begin method.");

                string asyncMethodName = tdoStateObject.MethodName;
                Guid asyncCommandUniqueIdentifier = tdoStateObject.AsyncCommandUniqueIdentifier;

                // A missing Guid means End ran without a matching Begin or ran a second time,
                // because the finally block below removes the entry.
                if (!TdoHelper.SqlCommandAsyncStore.Contains(asyncCommandUniqueIdentifier))
                    throw new InvalidOperationException("Begin_method must be invoked first of End_method or End_method was invoked more then once.");

                SqlCommand cmd = TdoHelper.SqlCommandAsyncStore[asyncCommandUniqueIdentifier] as SqlCommand;
                if (cmd == null)
                    throw new InvalidCastException(string.Format("asyncResult is not the same returned object from Begin_method.", asyncMethodName));

                try
                {
                    switch (asyncMethodName)
                    {
                        // Only the non-query path copies output values. Reader results leave them
                        // in the command until the reader is closed.
                        case "NonQuery":
                            try
                            {
                                int rowsnumber = cmd.EndExecuteNonQuery(asyncResult);
                                this.AssignOutputParameterValues(cmd);

                                return rowsnumber;
                            }
                            finally
                            {
                                TdoHelper.UnPrepareAutomaticTransaction();
                                TdoHelper.UnPrepareAutomaticConnection();
                            }
                        case "XmlReader":
                            return cmd.EndExecuteXmlReader(asyncResult);
                        case "Reader":
                            return cmd.EndExecuteReader(asyncResult);
                        default:
                            throw new ArgumentException(string.Format("Invalid async result type name ({0})", asyncMethodName));
                    }
                }
                finally
                {
                    // The entry is removed even when the End call throws, so each Begin can be
                    // ended only once.
                    TdoHelper.SqlCommandAsyncStore.Remove(asyncCommandUniqueIdentifier);
                }
        }

        protected object EndAsyncStoredProcedure(IAsyncResult asyncResult)
        {
            return internalEndAsyncCommand(asyncResult);
        }

        /// <summary>
        /// Reader entry that also takes a command behavior. It tags the state object as Reader so
        /// End dispatches to EndExecuteReader, and it hands back the command's parameters for
        /// reading outputs later.
        /// </summary>
        protected IAsyncResult ExecuteAsyncStoredProcedure(AsyncCallback callBack, object stateObject, CommandBehavior commandBehavior, out SqlParameterCollection sqlOutputParameterCollection)
        {
            TdoHelper.PrepareAutomaticConnection();
            TdoHelper.PrepareAutomaticTransaction();

            SqlCommand cmd = TdoHelper.CreateCommand(FullName, CommandType.StoredProcedure, this.pParameters);
            cmd.StatementCompleted += new StatementCompletedEventHandler(internalTdoCommandStatementCompleted);

            AsyncCallback completedRoutine = new AsyncCallback(internalAsyncCommandTerminated);

            TdoStateObject tdoStateObject = new TdoStateObject(callBack, stateObject, StoredProcedureAsyncResultType.Reader.ToString());
            // The command is stored before Begin starts, so End can find it even if the operation
            // finishes before Begin returns.
            TdoHelper.SqlCommandAsyncStore.Add(tdoStateObject.AsyncCommandUniqueIdentifier, cmd);

            IAsyncResult ia = cmd.BeginExecuteReader(completedRoutine, tdoStateObject, commandBehavior);

            sqlOutputParameterCollection = cmd.Parameters;

            return ia;
        }

        internal IAsyncResult ExecuteAsyncStoredProcedure(AsyncCallback callBack, object stateObject, StoredProcedureAsyncResultType storedProcedureResultType)
        {
            SqlParameterCollection sqlOutputParameterCollection;
            return ExecuteAsyncStoredProcedure(callBack, stateObject, storedProcedureResultType, out sqlOutputParameterCollection);
        }

        /// <summary>
        /// Hands back the command's parameters, so the XmlReader entries can offer them as the
        /// reader entries do.
        /// </summary>
        internal IAsyncResult ExecuteAsyncStoredProcedure(AsyncCallback callBack, object stateObject, StoredProcedureAsyncResultType storedProcedureResultType, out SqlParameterCollection sqlOutputParameterCollection)
        {
            TdoHelper.PrepareAutomaticConnection();
            TdoHelper.PrepareAutomaticTransaction();

            SqlCommand cmd = TdoHelper.CreateCommand(FullName, CommandType.StoredProcedure, this.pParameters);
            sqlOutputParameterCollection = cmd.Parameters;
            cmd.StatementCompleted += new StatementCompletedEventHandler(internalTdoCommandStatementCompleted);
            
            AsyncCallback completedRoutine = new AsyncCallback(internalAsyncCommandTerminated);

            // The enum value's name becomes the MethodName that internalEndAsyncCommand switches
            // on. The names here and the case labels there must stay the same.
            TdoStateObject tdoStateObject = new TdoStateObject(callBack, stateObject, storedProcedureResultType.ToString());
            TdoHelper.SqlCommandAsyncStore.Add(tdoStateObject.AsyncCommandUniqueIdentifier, cmd);

            switch (storedProcedureResultType)
            {
                case StoredProcedureAsyncResultType.NonQuery:
                    return cmd.BeginExecuteNonQuery(completedRoutine, tdoStateObject);
                case StoredProcedureAsyncResultType.Reader:
                    return cmd.BeginExecuteReader(completedRoutine, tdoStateObject, CommandBehavior.Default);
                case StoredProcedureAsyncResultType.XmlReader:
                    return cmd.BeginExecuteXmlReader(completedRoutine, tdoStateObject);
                default:
                    throw new ArgumentException(string.Format("Invalid async result type name ({0})", storedProcedureResultType.ToString()));
            }
        }

        /// <summary>
        /// The reader overloads differ only in their defaults: a missing callback and state become
        /// null, a missing behavior becomes Default, and an unwanted parameter collection is
        /// discarded.
        /// </summary>
        public IAsyncResult BeginExecuteReader(AsyncCallback callBack, object stateObject, CommandBehavior commandBehavior, out SqlParameterCollection sqlOutputParameterCollection)
        {
            return ExecuteAsyncStoredProcedure(callBack, stateObject, commandBehavior, out sqlOutputParameterCollection);
        }

        public IAsyncResult BeginExecuteReader(AsyncCallback callBack, object stateObject, out SqlParameterCollection sqlOutputParameterCollection)
        {
            return ExecuteAsyncStoredProcedure(callBack, stateObject, CommandBehavior.Default, out sqlOutputParameterCollection);
        }
        public IAsyncResult BeginExecuteReader(AsyncCallback callBack, object stateObject, CommandBehavior commandBehavior)
        {
            SqlParameterCollection sqlOutputParameterCollection;
            return ExecuteAsyncStoredProcedure(callBack, stateObject, commandBehavior, out sqlOutputParameterCollection);
        }
        public IAsyncResult BeginExecuteReader(AsyncCallback callBack, object stateObject)
        {
            SqlParameterCollection sqlOutputParameterCollection;
            return ExecuteAsyncStoredProcedure(callBack, stateObject, CommandBehavior.Default, out sqlOutputParameterCollection);
        }

        public IAsyncResult BeginExecuteReader(CommandBehavior commandBehavior, out SqlParameterCollection sqlOutputParameterCollection)
        {
            return ExecuteAsyncStoredProcedure(null, null, commandBehavior, out sqlOutputParameterCollection);
        }
        public IAsyncResult BeginExecuteReader(CommandBehavior commandBehavior)
        {
            SqlParameterCollection sqlOutputParameterCollection;
            return ExecuteAsyncStoredProcedure(null, null, commandBehavior, out sqlOutputParameterCollection);
        }

        public IAsyncResult BeginExecuteReader(out SqlParameterCollection sqlOutputParameterCollection)
        {
            return ExecuteAsyncStoredProcedure(null, null, CommandBehavior.Default, out sqlOutputParameterCollection);
        }

        public IAsyncResult BeginExecuteReader()
        {
            SqlParameterCollection sqlOutputParameterCollection;
            return ExecuteAsyncStoredProcedure(null, null, CommandBehavior.Default, out sqlOutputParameterCollection);
        }

        /// <summary>
        /// Each End method casts the shared result, so it must be paired with a Begin call of the
        /// same kind or the cast throws InvalidCastException.
        /// </summary>
        public SqlDataReader EndExecuteReader(IAsyncResult asyncResult)
        {
            return (SqlDataReader)EndAsyncStoredProcedure(asyncResult);
        }

        public XmlReader EndExecuteXmlReader(IAsyncResult asyncResult)
        {
            return (XmlReader)EndAsyncStoredProcedure(asyncResult);
        }

        public int EndExecuteNonQuery(IAsyncResult asyncResult)
        {
            return (int)EndAsyncStoredProcedure(asyncResult);
        }

        public IAsyncResult BeginExecuteXmlReader(AsyncCallback callBack, object stateObject, out SqlParameterCollection sqlOutputParameterCollection)
        {
            return ExecuteAsyncStoredProcedure(callBack, stateObject, StoredProcedureAsyncResultType.XmlReader, out sqlOutputParameterCollection);
        }

        /// <summary>
        /// Non-query Begin; its End copies output values back into pParameters.
        /// </summary>
        public IAsyncResult BeginExecuteNonQuery(AsyncCallback callBack, object stateObject)
        {
            return ExecuteAsyncStoredProcedure(callBack, stateObject, StoredProcedureAsyncResultType.NonQuery);
        }

        public IAsyncResult BeginExecuteNonQuery()
        {
            return ExecuteAsyncStoredProcedure(null, null, StoredProcedureAsyncResultType.NonQuery);
        }

        public IAsyncResult BeginExecuteXmlReader(AsyncCallback callBack, object stateObject)
        {
            return ExecuteAsyncStoredProcedure(callBack, stateObject, StoredProcedureAsyncResultType.XmlReader);
        }

        public IAsyncResult BeginExecuteXmlReader()
        {
            return ExecuteAsyncStoredProcedure(null, null, StoredProcedureAsyncResultType.XmlReader);
        }

        public IAsyncResult BeginExecuteXmlReader(out SqlParameterCollection sqlOutputParameterCollection)
        {
            return ExecuteAsyncStoredProcedure(null, null, StoredProcedureAsyncResultType.XmlReader, out sqlOutputParameterCollection);
        }
        #endregion

        #region Statement completed event.
        /// <summary>
        /// Raised for each completed statement of any command this object builds, with that
        /// SqlCommand as sender. The event arguments carry the row count of the statement.
        /// </summary>
        public event StatementCompletedEventHandler StatementCompleted;

        /// <summary>
        /// Forwarding handler attached to each command; the null check skips forwarding when nobody
        /// has subscribed.
        /// </summary>
        internal void internalTdoCommandStatementCompleted(object sender, StatementCompletedEventArgs e)
        {
            if (this.StatementCompleted != null)
            {
                this.StatementCompleted(sender, e);
            }
        }
        #endregion

        #endregion
    }
}
