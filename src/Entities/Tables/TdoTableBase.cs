namespace Tdo.Common.Entities.Tables {
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Collections.Specialized;
    using Tdo.Common.TdoTypes;
    using System.Collections.Generic;
    using System.Xml.Serialization;
    
    [CLSCompliant(true)]
    [Serializable()]
    public class TdoTableBase : TdoEntityBase, ITdoTable {
    	
    	private int pLastIdentity;
    	
    	/// <summary>
    	/// Default constructor
    	/// </summary>
        public TdoTableBase() {
        	this.pLastIdentity = -1;
        	pLastaffectedrecords = -1;
        }
    
    	/// <summary>
    	/// Retrive the last automatic identity inserted
    	/// </summary>
    	[XmlIgnore()]
    	public virtual int LastIdentity {
    		
    		get {
    			return this.pLastIdentity;
    		}
    		protected internal set {
    			this.pLastIdentity = value;
    		}
    	}
    	
        /// <summary>
        /// Signals the object that an IEditableObject.BeginEdit call is about to occur. This method starts a new edit on an object.
        /// Due to Log Flush on every command it is not supported the TDO turn off edit log
        /// </summary>
        public virtual void BeginEdit() {
            foreach (ITdoColumn column in pTdoColumns) {
                if (column.ReadOnly == false) {
                	column.BeginEdit();
                }
            }
      
        }

        /// <summary>
        /// Signals the object that the IEditableObject.EndEdit call has occurred. This method ends the current edit on an object.
        /// Due to Log Flush on every command it is not supported the TDO turn off edit log
        /// </summary>
        public virtual void EndEdit() {
            foreach (ITdoColumn column in pTdoColumns) {
            	column.EndEdit();
            }
        }

        /// <summary>
        /// Signals the object that the IEditableObject.CancelEdit call has occurred. This method cancels the current edit on an object.
        /// Due to Log Flush on every command it is not supported the TDO turn off edit log
        /// </summary>
        public virtual void CancelEdit() {
            foreach (ITdoColumn column in pTdoColumns) {
            	column.CancelEdit();
            }
        }

        /// <summary>
        /// Reads from a SqlDataReader the initialization values
        /// </summary>
        /// <param name="dataReader"></param>
        /// <returns>True if values are read; False otherwise</returns>
        public virtual bool LoadFromDataReader(SqlDataReader dataReader) {

            if (dataReader.HasRows == false) {
                return false;
            }

            StringCollection readColumnsName = new StringCollection();

            //Read all column of dataReader
            for (int i = 0; i < dataReader.FieldCount; i++) {
                readColumnsName.Add(dataReader.GetName(i));
            }

            //Read from dataReader only available columns in current Table object
            foreach (ITdoColumn colTdo in this.pTdoColumns) {
                if (readColumnsName.Contains(colTdo.ColumnName)) {
                    colTdo.ObjectValue = dataReader[dataReader.GetOrdinal(colTdo.ColumnName)];
                }
            }

            return true;
        }

        /// <summary>
        /// Reads from a DataRow the initialization values
        /// </summary>
        /// <param name="dataRow">The DataRow from witch we take the initialization values</param>
        public virtual void LoadFromDataRow(DataRow dataRow) {

            if (dataRow.RowState == DataRowState.Deleted || dataRow.RowState == DataRowState.Detached)
                return;

            foreach (ITdoColumn column in pTdoColumns) {
                if (dataRow.Table.Columns.Contains(column.ColumnName)) {
                    column.ObjectValue = dataRow[column.ColumnName];
                }
            }
        }

        /// <summary>
        /// Deletes the current table's rows specified by the 'clauses' parameter.
        /// </summary>
        /// <param name="clauses">Restrict positional which row to deletes</param>
        /// <returns>An IAsyncResult instance that represents the status of an asynchronous operation.</returns>
        public virtual IAsyncResult BeginDelete(string clauses) {
            return this.BeginDelete(null, null, clauses);
        }

        /// <summary>
        /// Deletes the current table's rows specified by the 'clauses' parameter.
        /// </summary>
        /// <param name="callBack">Asynchronous function that is invoked when the BeginDelete's execution is ended </param>
        /// <param name="stateObject">A user-defined object that contains any information that you need in the callBack function.</param>
        /// <param name="clauses">Restrict positional which row to deletes</param>
        /// <returns>An IAsyncResult instance that represents the status of an asynchronous operation.</returns>
        public virtual IAsyncResult BeginDelete(AsyncCallback callBack, object stateObject, string clauses) {

            string sCommand = "";

            sCommand = "delete from " + this.FullEntityName + " ";

            sCommand = sCommand + " " + clauses;

            try {

                TdoHelper.PrepareAutomaticConnection();
                TdoHelper.PrepareAutomaticTransaction();

                SqlCommand sqlDeleteCommand = TdoHelper.CreateCommand(sCommand);

                sqlDeleteCommand.StatementCompleted += new StatementCompletedEventHandler(this.internalTdoCommandStatementCompleted);
                sqlDeleteCommand.StatementCompleted += new StatementCompletedEventHandler(TdoHelper.internalStatementCompletedEventHandler);

                //Add queued parameters
                sqlDeleteCommand.Parameters.AddRange(TdoParameterCollection.ParameterCollection.ToArray());
                TdoParameterCollection.Reset();

                AsyncCallback internalCallBack = new AsyncCallback(this.internalAsyncCommandTerminated);
                TdoStateObject stateObjectValue = new TdoStateObject(callBack, stateObject, "Delete");

                TdoHelper.SqlCommandAsyncStore.Add(stateObjectValue.AsyncCommandUniqueIdentifier, sqlDeleteCommand);
                return sqlDeleteCommand.BeginExecuteNonQuery(internalCallBack, stateObjectValue);

            } finally {
                this.EndEdit();
            }
        }

        /// <summary>
        /// Deletes the current table's rows specified by the 'clauses' parameter.
        /// </summary>
        /// <param name="clauses">Restrict positional which row to deletes</param>
        /// <exception cref="System.Data.SqlClient.SqlException">Errors have been encountered while the component was executing.</exception>
        /// <exception cref="System.Data.SqlClient.SqlTransaction">Errors have been encountered while the components was committing or rolling back the transaction.</exception>
        /// <returns>Returns the number of rows affected.</returns>
        public virtual int Delete(string clauses) {

            SqlCommand sqlDeleteCommand;
            string sCommand = "";

            sCommand = "delete from " + this.FullEntityName + " ";

            sCommand = sCommand + " " + clauses;

            try {

                TdoHelper.PrepareAutomaticConnection();
                TdoHelper.PrepareAutomaticTransaction();

                sqlDeleteCommand = TdoHelper.CreateCommand(sCommand);

                sqlDeleteCommand.StatementCompleted += new StatementCompletedEventHandler(this.internalTdoCommandStatementCompleted);
                sqlDeleteCommand.StatementCompleted += new StatementCompletedEventHandler(TdoHelper.internalStatementCompletedEventHandler);

                //Add queued parameters
                sqlDeleteCommand.Parameters.AddRange(TdoParameterCollection.ParameterCollection.ToArray());
                TdoParameterCollection.Reset();

                pLastaffectedrecords = sqlDeleteCommand.ExecuteNonQuery();

                return pLastaffectedrecords;

            } finally {
                TdoHelper.UnPrepareAutomaticTransaction();
                TdoHelper.UnPrepareAutomaticConnection();
                this.EndEdit();
            }

        }

        /// <summary>
        /// Start an asynchronous insert of the modified fields in the current table.
        /// It retrive also the last inserted identity value.
        /// </summary>
        /// <returns>An IAsyncResult instance that represents the status of an asynchronous operation.</returns>
        public virtual IAsyncResult BeginInsert() {
            return this.BeginInsert(null, null);
        }

        /// <summary>
        /// Start an asynchronous insert of the modified fields in the current table.
        /// It retrive also the last inserted identity value.
        /// </summary>
        /// <param name="callBack">Asynchronous function that is invoked when the BeginInsert's execution is ended </param>
        /// <param name="stateObject">A user-defined object that contains any information that you need in the callBack function.</param>
        /// <returns>An IAsyncResult instance that represents the status of an asynchronous operation.</returns>
        public virtual IAsyncResult BeginInsert(AsyncCallback callBack, object stateObject) {

            string sCommand = string.Empty;
            string valuesCommand = string.Empty;
            ITdoColumn identityColumn = null;

            sCommand = "insert into " + this.FullEntityName + " (";
            foreach (ITdoColumn column in pTdoColumns) {
                if (column.ReadOnly == false) {
                    sCommand += (column.Modified ? column.ColumnName + "," : string.Empty);
                    valuesCommand += (column.Modified ? column.ColumnNameForParameter + "," : string.Empty);
                }
                if (column.AutoIncrement == true) {
                    identityColumn = column;
                }
            }
            sCommand = sCommand + ") values (" + valuesCommand;
            sCommand += ")";
            sCommand = sCommand.Replace(",)", ")");

            try {

                TdoHelper.PrepareAutomaticConnection();
                TdoHelper.PrepareAutomaticTransaction();

                if (identityColumn != null) {
                    string sVersion = TdoHelper.ServerVersion;
                    sVersion = sVersion.Split('.')[0];
                    int iVersion = Convert.ToInt32(sVersion);

                    if (iVersion == 7) {
                        sCommand += ";SELECT @@IDENTITY";
                    } else if (iVersion >= 8) {
                        sCommand += ";SELECT SCOPE_IDENTITY()";
                    } else {
                        throw new InvalidOperationException("Unsupported Sql Server version (" + sVersion + "). Unable to retrive SCOPE_IDENTITY");
                    }
                }

                SqlCommand sqlInsertCommand = TdoHelper.CreateCommand(sCommand);

                foreach (ITdoColumn column in pTdoColumns) {
                    if (column.Modified == true) {
                        sqlInsertCommand.Parameters.AddWithValue(column.ColumnNameForParameter, column.ObjectValue);
                    }
                }

                TdoParameterCollection.Reset();

                AsyncCallback internalCallBack = new AsyncCallback(this.internalAsyncCommandTerminated);
                TdoStateObject stateObjectValue = new TdoStateObject(callBack, stateObject, "Insert");

                TdoHelper.SqlCommandAsyncStore.Add(stateObjectValue.AsyncCommandUniqueIdentifier, sqlInsertCommand);
                return sqlInsertCommand.BeginExecuteReader(internalCallBack, stateObjectValue);

            } finally {
                this.EndEdit();
            }
        }

        /// <summary>
        /// Ends the asynchronous execution of BeginDelete command.
        /// </summary>
        /// <param name="asyncResult"> The reference to the pending asynchronous request to finish.</param>
        /// <exception cref="System.Data.SqlClient.SqlException">Errors have been encountered while the component was executing.</exception>
        /// <exception cref="System.Data.SqlClient.SqlTransaction">Errors have been encountered while the components was committing or rolling back the transaction.</exception>
        /// <returns>The RecordsAffected field contains -1 until all rows are read and the reader is closed. Therefore, cast to int the object returned and refers to Recordaffected as return value.</returns>
        public int EndDelete(IAsyncResult asyncResult) {
            return (int)this.internalEndAsyncCommand(asyncResult);
        }

        /// <summary>
        /// Ends the asynchronous execution of BeginUpdate command.
        /// </summary>
        /// <param name="asyncResult"> The reference to the pending asynchronous request to finish.</param>
        /// <exception cref="System.Data.SqlClient.SqlException">Errors have been encountered while the component was executing.</exception>
        /// <exception cref="System.Data.SqlClient.SqlTransaction">Errors have been encountered while the components was committing or rolling back the transaction.</exception>
        /// <returns>The RecordsAffected field contains -1 until all rows are read and the reader is closed. Therefore, cast to int the object returned and refers to Recordaffected as return value.</returns>
        public int EndUpdate(IAsyncResult asyncResult) {
            return (int)this.internalEndAsyncCommand(asyncResult);
        }

        /// <summary>
        /// Ends the asynchronous execution of BeginInsert command.
        /// </summary>
        /// <param name="asyncResult"> The reference to the pending asynchronous request to finish.</param>
        /// <exception cref="System.Data.SqlClient.SqlException">Errors have been encountered while the component was executing.</exception>
        /// <exception cref="System.Data.SqlClient.SqlTransaction">Errors have been encountered while the components was committing or rolling back the transaction.</exception>
        /// <returns>The RecordsAffected field contains -1 until all rows are read and the reader is closed. Therefore, cast to int the object returned and refers to Recordaffected as return value.</returns>
        public int EndInsert(IAsyncResult asyncResult) {

            SqlDataReader sqlDataReader = null;

            try {

                sqlDataReader = (SqlDataReader)this.internalEndAsyncCommand(asyncResult);

                pLastaffectedrecords = sqlDataReader.RecordsAffected;

                ITdoColumn identityColumn = null;

                foreach (ITdoColumn column in pTdoColumns) {
                    if (column.AutoIncrement == true) {
                        identityColumn = column;
                        break;
                    }
                }

                if (identityColumn != null) {

                    sqlDataReader.Read();
                    pLastIdentity = Convert.ToInt32(sqlDataReader[0]);

                    if (identityColumn.SqlDbType == SqlDbType.Int) {
                        identityColumn.ObjectValue = Convert.ToInt32(sqlDataReader[0]);
                    } else if (identityColumn.SqlDbType == SqlDbType.BigInt) {
                        identityColumn.ObjectValue = Convert.ToInt64(sqlDataReader[0]);
                    } else if (identityColumn.SqlDbType == SqlDbType.SmallInt) {
                        identityColumn.ObjectValue = Convert.ToInt16(sqlDataReader[0]);
                    } else if (identityColumn.SqlDbType == SqlDbType.TinyInt) {
                        identityColumn.ObjectValue = Convert.ToByte(sqlDataReader[0]);
                    } else if (identityColumn.SqlDbType == SqlDbType.Decimal) {
                        identityColumn.ObjectValue = Convert.ToDecimal(sqlDataReader[0]);
                    } else {
                        throw new System.InvalidCastException("Error during IDENTITY retrieve. " + sqlDataReader[0].GetType().FullName + " is unsupported.");
                    }

                } else {
                    pLastIdentity = -1;
                }

                return pLastaffectedrecords;

            } finally {
                if (sqlDataReader != null) {
                    sqlDataReader.Close();
                }

                TdoHelper.UnPrepareAutomaticTransaction();
                TdoHelper.UnPrepareAutomaticConnection();
            }

        }

        /// <summary>
        /// Start a synchronous insert of the modified fields in the current table.
        /// It retrive also the last inserted identity value.
        /// </summary>
        /// <returns>Returns the number of rows affected.</returns>
        public virtual int Insert() {

            string sCommand = string.Empty;
            string valuesCommand = string.Empty;
            ITdoColumn identityColumn = null;

            sCommand = "insert into " + this.FullEntityName + " (";
            foreach (ITdoColumn column in pTdoColumns) {
                if (column.ReadOnly == false) {
                    sCommand += (column.Modified ? column.ColumnName + "," : string.Empty);
                    valuesCommand += (column.Modified ? column.ColumnNameForParameter + "," : string.Empty);
                }
                if (column.AutoIncrement == true) {
                    identityColumn = column;
                }
            }
            sCommand = sCommand + ") values (" + valuesCommand;
            sCommand += ")";
            sCommand = sCommand.Replace(",)", ")");

            TdoHelper.PrepareAutomaticConnection();
            TdoHelper.PrepareAutomaticTransaction();

            if (identityColumn != null) {
                string sVersion = TdoHelper.ServerVersion;
                sVersion = sVersion.Split('.')[0];
                int iVersion = Convert.ToInt32(sVersion);

                if (iVersion == 7) {
                    sCommand += ";SELECT @@IDENTITY";
                } else if (iVersion >= 8) {
                    sCommand += ";SELECT SCOPE_IDENTITY()";
                } else {
                    throw new InvalidOperationException("Unsupported Sql Server version (" + sVersion + "). Unable to retrive SCOPE_IDENTITY");
                }
            }

            SqlDataReader dataReader = null;
            try {

                SqlCommand sqlInsertCommand = TdoHelper.CreateCommand(sCommand);

                foreach (ITdoColumn column in pTdoColumns) {
                    if (column.Modified == true) {
                        sqlInsertCommand.Parameters.AddWithValue(column.ColumnNameForParameter, column.ObjectValue);
                    }
                }

                dataReader = sqlInsertCommand.ExecuteReader();

                pLastaffectedrecords = dataReader.RecordsAffected;

                if (identityColumn != null) {

                    dataReader.Read();
                    pLastIdentity = Convert.ToInt32(dataReader[0]);

                    if (identityColumn.SqlDbType == SqlDbType.Int) {
                        identityColumn.ObjectValue = Convert.ToInt32(dataReader[0]);
                    } else if (identityColumn.SqlDbType == SqlDbType.BigInt) {
                        identityColumn.ObjectValue = Convert.ToInt64(dataReader[0]);
                    } else if (identityColumn.SqlDbType == SqlDbType.SmallInt) {
                        identityColumn.ObjectValue = Convert.ToInt16(dataReader[0]);
                    } else if (identityColumn.SqlDbType == SqlDbType.TinyInt) {
                        identityColumn.ObjectValue = Convert.ToByte(dataReader[0]);
                    } else if (identityColumn.SqlDbType == SqlDbType.Decimal) {
                        identityColumn.ObjectValue = Convert.ToDecimal(dataReader[0]);
                    } else {
                        throw new System.InvalidCastException("Error during IDENTITY retrieve. " + dataReader[0].GetType().FullName + " is unsupported.");
                    }

                } else {
                    pLastIdentity = -1;
                }

                return pLastaffectedrecords;

            } finally {
                if (dataReader != null) {
                    dataReader.Close();
                }

                TdoHelper.UnPrepareAutomaticTransaction();
                TdoHelper.UnPrepareAutomaticConnection();
                this.EndEdit();
            }
        }

        /// <summary>
        /// Start an asynchronous call of modified field in the current table.
        /// WARNING: To make effective the update you need to call the EndUpdate
        /// </summary>
        /// <param name="clauses">Restrict positional which row to updates</param>
        /// <returns>An IAsyncResult instance that represents the status of an asynchronous operation.</returns>
        public virtual IAsyncResult BeginUpdate(string clauses) {
            return this.BeginUpdate(null, null, clauses);
        }

        /// <summary>
        /// Start an asynchronous call of modified field in the current table.
        /// WARNING: To make effective the update you need to call the EndUpdate
        /// </summary>
        /// <param name="callBack">Asynchronous function that is invoked when the BeginUpdate's execution is ended</param>
        /// <param name="stateObject">A user-defined object that contains any information that you need in the callBack function.</param>
        /// <param name="clauses">Restrict positional which row to updates</param>
        /// <returns>An IAsyncResult instance that represents the status of an asynchronous operation.</returns>
        public virtual IAsyncResult BeginUpdate(AsyncCallback callBack, object stateObject, string clauses) {

            string sCommand = "";

            sCommand = "update " + this.FullEntityName + " SET ";
            foreach (ITdoColumn column in pTdoColumns) {
                if (column.Modified == true) {
                    sCommand += column.ColumnName + "=" + column.ColumnNameForParameter + ",";
                }
            }
            sCommand = sCommand.Substring(0, sCommand.Length - 1);
            sCommand = sCommand + " " + clauses;

            try {

                TdoHelper.PrepareAutomaticConnection();
                TdoHelper.PrepareAutomaticTransaction();

                SqlCommand sqlUpdateCommand = TdoHelper.CreateCommand(sCommand);

                sqlUpdateCommand.StatementCompleted += new StatementCompletedEventHandler(this.internalTdoCommandStatementCompleted);
                sqlUpdateCommand.StatementCompleted += new StatementCompletedEventHandler(TdoHelper.internalStatementCompletedEventHandler);

                sqlUpdateCommand.Parameters.AddRange(TdoParameterCollection.ParameterCollection.ToArray());

                foreach (ITdoColumn column in pTdoColumns) {
                    if (column.Modified == true) {
                        sqlUpdateCommand.Parameters.AddWithValue(column.ColumnNameForParameter, column.ObjectValue);
                    }
                }

                TdoParameterCollection.Reset();

                AsyncCallback internalCallBack = new AsyncCallback(this.internalAsyncCommandTerminated);
                TdoStateObject stateObjectValue = new TdoStateObject(callBack, stateObject, "Update");

                TdoHelper.SqlCommandAsyncStore.Add(stateObjectValue.AsyncCommandUniqueIdentifier, sqlUpdateCommand);
                return sqlUpdateCommand.BeginExecuteNonQuery(internalCallBack, stateObjectValue);

            } finally {
                this.EndEdit();
            }
        }

        /// <summary>
        /// Start an synchronous call of modified field in the current table.
        /// </summary>
        /// <param name="clauses">Restrict positional which row to updates</param>
        /// <returns>Returns the number of rows affected</returns>
        public virtual int Update(string clauses) {

            string sCommand = "";

            sCommand = "update " + this.FullEntityName + " SET ";
            foreach (ITdoColumn column in pTdoColumns) {
                if (column.Modified == true) {
                    sCommand += column.ColumnName + "=" + column.ColumnNameForParameter + ",";
                }
            }
            sCommand = sCommand.Substring(0, sCommand.Length - 1);
            sCommand = sCommand + " " + clauses;

            try {

                TdoHelper.PrepareAutomaticConnection();
                TdoHelper.PrepareAutomaticTransaction();

                SqlCommand sqlUpdateCommand = TdoHelper.CreateCommand(sCommand);

                sqlUpdateCommand.Parameters.AddRange(TdoParameterCollection.ParameterCollection.ToArray());

                sqlUpdateCommand.StatementCompleted += new StatementCompletedEventHandler(this.internalTdoCommandStatementCompleted);
                sqlUpdateCommand.StatementCompleted += new StatementCompletedEventHandler(TdoHelper.internalStatementCompletedEventHandler);

                foreach (ITdoColumn column in pTdoColumns) {
                    if (column.Modified == true) {
                        sqlUpdateCommand.Parameters.AddWithValue(column.ColumnNameForParameter, column.ObjectValue);
                    }
                }

                TdoParameterCollection.Reset();

                pLastaffectedrecords = sqlUpdateCommand.ExecuteNonQuery();

                return pLastaffectedrecords;

            } finally {
                TdoHelper.UnPrepareAutomaticTransaction();
                TdoHelper.UnPrepareAutomaticConnection();
                this.EndEdit();
            }

        }

    }
}
