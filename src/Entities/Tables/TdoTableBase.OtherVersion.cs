/*
 * Turns a table entity's column objects into SQL Server DELETE, INSERT and UPDATE commands. It
 * runs them either synchronously or through Begin/End asynchronous pairs, and it also loads column
 * values back from a data reader or a DataRow. Statements are built from pTdoColumns, mostly from
 * the modified columns only, with values passed as command parameters named by
 * ColumnNameForParameter. Delete and Update also add any parameters queued in
 * TdoParameterCollection, then reset that collection. Synchronous methods prepare the automatic
 * connection and transaction, execute, and then in finally unprepare them in reverse order and
 * call EndEdit. Begin methods store the command in TdoHelper.SqlCommandAsyncStore and route
 * completion through internalAsyncCommandTerminated.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Specialized;
using System.Xml.Serialization;

using Tdo.Common;
using Tdo.Common.Helpers;
using Tdo.Common.Interfaces;
using Tdo.Common.TdoTypes;

namespace Tdo.Common.Entities.Tables
{
	[Serializable]
	[CLSCompliant(true)]
	public class TdoTableBase : TdoEntityBase, ITdoTable, ITdoEntity, IDisposable
	{
		#region pragma region 'Protected' data

		/// <summary>
		/// Holds -1 when no identity has been captured. That is the case after construction and
		/// after an insert on a table with no auto-increment column; otherwise it holds the last
		/// returned identity converted to int.
		/// </summary>
		private int pLastIdentity;												//!<Last identity generated inside the DB Table

		#endregion

		#region pragma region 'Constructors and destructors'
		
		/// <summary>
		/// Default ctor
		/// </summary>
		public TdoTableBase()
		{
			// Both counters start at -1 so a caller can tell that no insert or statement has
			// produced a value yet.
			pLastIdentity = -1;
			pLastaffectedrecords = -1;
		}

		#endregion pragma region 'Constructors and destructors'

		#region pragma region 'Interface Implementation'

		/// <summary>
		/// Exposes the Identity generated inside the DB Table
		/// </summary>
		[XmlIgnore]
		public virtual int LastIdentity
		{
			get
			{
				return pLastIdentity;
			}
			// The setter is reachable from subclasses and from the same assembly, so code outside
			// the insert paths can overwrite the captured identity.
			protected internal set
			{
				pLastIdentity = value;
			}
		}

		#region pragma region 'Editing Data Entity'

		/// <summary>
		/// Prepare the data entity when data editing goes on
		/// </summary>
		public virtual void BeginEdit()
		{
			// Only writable columns enter edit mode, whereas EndEdit and CancelEdit below are
			// called on every column, including read-only ones skipped here.
			foreach(ITdoColumn TableColumn in pTdoColumns)
			{
				if(!TableColumn.ReadOnly) { TableColumn.BeginEdit(); }
			}
		}

		/// <summary>
		/// Finish data editing
		/// </summary>
		public virtual void EndEdit()
		{
			foreach(ITdoColumn TableColumn in pTdoColumns)
			{
				// Every data-changing method calls this from its finally block, so columns leave
				// edit mode even when the statement throws.
				TableColumn.EndEdit();
			}

		}

		/// <summary>
		/// Cancel data editing and restore each column to the previous state
		/// </summary>
		public virtual void CancelEdit()
		{
			foreach(ITdoColumn TableColumn in pTdoColumns)
			{
				TableColumn.CancelEdit();
			}
		}

		/// <summary>
		/// Loads the entity's columns from a SqlDataReader
		/// </summary>
		/// <param name="dataReader">SqlDataReader to unpack</param>
		public virtual bool LoadFromDataReader(SqlDataReader dataReader)
		{
			// Returns false and leaves columns untouched when the reader has no rows. The method
			// never calls Read itself, so the caller must already have positioned the reader on
			// the row to load.
			if(!dataReader.HasRows) { return false; }

			// Result field names are collected first so that columns absent from the result set
			// are skipped instead of making GetOrdinal throw. StringCollection.Contains compares
			// case-sensitively, so a field whose name differs only in case is skipped.
			StringCollection FieldNames = new StringCollection();
			for(int i = 0; i < dataReader.FieldCount; i++)
			{
				FieldNames.Add(dataReader.GetName(i));
			}

			foreach(ITdoColumn column in pTdoColumns)
			{
				if(FieldNames.Contains(column.ColumnName))
				{
          // The value goes through each column type's ObjectValue setter. In TdoGuid, for example,
          // that setter turns DBNull into SqlGuid.Null and marks a writable column Modified, so
          // loaded columns take part in a later Insert or Update.
          column.ObjectValue = dataReader[dataReader.GetOrdinal(column.ColumnName)];
				}
			}
			return true;
		}

		/// <summary>
		/// Loads the entity's columns from a DataRow
		/// </summary>
		/// <param name="dataRow">DataRow to unpack</param>
		public virtual void LoadFromDataRow(DataRow dataRow)
		{
			// Deleted and detached rows are ignored without any signal to the caller, since the
			// method returns nothing.
			if(dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached)
			{
				foreach(ITdoColumn column in pTdoColumns)
				{
					// The lookup checks the schema of the row's table, so a column missing from
					// that table keeps its current value.
					if(dataRow.Table.Columns.Contains(column.ColumnName))
					{
						column.ObjectValue = dataRow[column.ColumnName];
					}
				}
			}
		}
		#endregion pragma region 'Editing Data Entity'

		#region pragma region 'Manipulating data associated to Data Entity'

      #region pragma region 'Deleting'
         /// <summary>
         /// Begins an asynchronous delete
         /// </summary>
         /// <param name="clauses">Clauses appended to the delete statement</param>
         public virtual IAsyncResult BeginDelete(string clauses)
         {
            // Passes no user callback or state; completion is still routed through
            // internalAsyncCommandTerminated.
            return BeginDelete(null, null, clauses);
         }

         /// <summary>
         /// Starts a delete without waiting for it. The returned IAsyncResult must later be handed
         /// to EndDelete to get the affected-row count.
         /// </summary>
         public virtual IAsyncResult BeginDelete(AsyncCallback callBack, object stateObject, string clauses)
         {
            string sqlCommandText = "";
            // Example: with FullEntityName [dbo].[T] and clauses "where Id = @id", the text
            // becomes "delete from [dbo].[T]  where Id = @id". With empty clauses there is no
            // WHERE and every row is targeted.
            sqlCommandText = "delete from " + FullEntityName + " ";
            sqlCommandText = sqlCommandText + " " + clauses;

            try
            {
               TdoHelper.PrepareAutomaticConnection();
               TdoHelper.PrepareAutomaticTransaction();
               SqlCommand deleteCommand = TdoHelper.CreateCommand(sqlCommandText);

               // Both completion handlers are attached before execution so they are subscribed
               // when the statement finishes.
               deleteCommand.StatementCompleted += new StatementCompletedEventHandler(internalTdoCommandStatementCompleted);
               deleteCommand.StatementCompleted += new StatementCompletedEventHandler(TdoHelper.internalStatementCompletedEventHandler);
               // Queued parameters are copied into the command first and only then reset, so they
               // are consumed by this command and do not carry over into the next one.
               deleteCommand.Parameters.AddRange(TdoParameterCollection.ParameterCollection.ToArray());
               TdoParameterCollection.Reset();

               AsyncCallback baseCallBack = new AsyncCallback(internalAsyncCommandTerminated);
               TdoStateObject sob = new TdoStateObject(callBack, stateObject, "Delete");

               // The command is stored under the state object's identifier so the End call can
               // locate it after completion.
               TdoHelper.SqlCommandAsyncStore.Add(sob.AsyncCommandUniqueIdentifier, deleteCommand);
               IAsyncResult sar = deleteCommand.BeginExecuteNonQuery(baseCallBack, sob);
               return sar;
            }
            finally
            {
               // EndEdit runs as soon as the command has started, not when it finishes. The
               // connection and transaction are not unprepared here because the command is still
               // running on them.
               this.EndEdit();
            }
         }

         /// <summary>
         /// Delete
         /// </summary>
         /// <param name="clauses">Clauses appended to the delete statement</param>
         /// <returns>Number of deleted records</returns>
         public virtual int Delete(string clauses)
         {
            SqlCommand deleteCommand;
            string sqlCommandText = "";
            sqlCommandText = "delete from " + FullEntityName + " ";
            sqlCommandText = sqlCommandText + " " + clauses;

            try
            {
               TdoHelper.PrepareAutomaticConnection();
               TdoHelper.PrepareAutomaticTransaction();
               deleteCommand = TdoHelper.CreateCommand(sqlCommandText);

               deleteCommand.StatementCompleted += new StatementCompletedEventHandler(internalTdoCommandStatementCompleted);
               deleteCommand.StatementCompleted += new StatementCompletedEventHandler(TdoHelper.internalStatementCompletedEventHandler);

               deleteCommand.Parameters.AddRange(TdoParameterCollection.ParameterCollection.ToArray());
               TdoParameterCollection.Reset();

               // The count is kept in pLastaffectedrecords as well as returned.
               pLastaffectedrecords = deleteCommand.ExecuteNonQuery();

               return pLastaffectedrecords;
            }
            finally
            {
               // Unpreparing happens in the reverse order of preparing, and it runs even if
               // ExecuteNonQuery throws.
               TdoHelper.UnPrepareAutomaticTransaction();
               TdoHelper.UnPrepareAutomaticConnection();
               this.EndEdit();
            }
         }
      #endregion pragma region 'Deleting'

      #region pragma region 'Saving ... aka Insert and Update'
      /// <summary>
      /// Begins an asynchronous insert
      /// </summary>
      public virtual IAsyncResult BeginInsert()
      {
         // Passes no user callback or state; EndInsert reads the result.
         return this.BeginInsert(null, null);
      }

      public virtual IAsyncResult BeginInsert(AsyncCallback callBack, object stateObject)
      {
         string sqlCommandText = string.Empty;
         string sqlSubCommandText = string.Empty;
         ITdoColumn autoincrementColumn = null;
         // Example: if only Name is modified and writable, with ColumnNameForParameter @Name, the
         // text becomes "insert into T (Name,) values (@Name,)". The Replace below turns it into
         // "insert into T (Name) values (@Name)".
         sqlCommandText = "insert into " + FullEntityName + " (";
         foreach (ITdoColumn column in pTdoColumns)
         {
            if (!column.ReadOnly)
            {
               sqlCommandText += column.Modified ? column.ColumnName + "," : string.Empty;
               sqlSubCommandText += column.Modified ? column.ColumnNameForParameter + "," : string.Empty;
            }
            // Detection ignores ReadOnly and Modified. When several columns are auto-increment,
            // the last one in the loop is kept here.
            if (column.AutoIncrement) { autoincrementColumn = column; }
         }
         sqlCommandText = sqlCommandText + ") values (" + sqlSubCommandText;
         sqlCommandText += ")";
         // Removes the trailing comma from both the column list and the values list in one pass.
         sqlCommandText = sqlCommandText.Replace(",)", ")");
         try
         {             
            TdoHelper.PrepareAutomaticConnection();
            TdoHelper.PrepareAutomaticTransaction();

            if (autoincrementColumn != null)
            {
               /* This code allows us to catch the ID of the indexed table created by this insert query.
                * @@IDENTITY works with MSSQL 7.0, and SCOPE_IDENTITY with MSSQL 2000. */

               #region --- This is SQL_CLR 2.0 aware
               string serverVersion = TdoHelper.ServerVersion;
               // Only the major version is kept. For example, "09.00.1399" gives 9 and selects
               // SCOPE_IDENTITY, while "07.00.0623" gives 7 and selects @@IDENTITY. Anything below
               // 7 throws before any command is created.
               serverVersion = serverVersion.Split('.')[0];
               int serverVersionNumeric = Convert.ToInt32(serverVersion);
              
               if (serverVersionNumeric == 7)       // Releases 7.x
              {
                  sqlCommandText += ";SELECT @@IDENTITY";
              }
              else if (serverVersionNumeric >= 8)         // Releases 8.x and over (SQL_CLR included)
              {
                  // SCOPE_IDENTITY reports only identities created in the current scope, so an
                  // insert made by a trigger does not replace the value read back.
                  sqlCommandText += ";SELECT SCOPE_IDENTITY()";
              }
              else
              {
                  throw new InvalidOperationException("Unsupported Sql Server version (" + serverVersion + "). Unable to retrive SCOPE_IDENTITY");
              }
               #endregion --- This is SQL_CLR 2.0 aware
            }

            SqlCommand dbCommand = TdoHelper.CreateCommand(sqlCommandText);


            // A parameter is added for each modified column, matching the names written into the
            // values list above.
            foreach (ITdoColumn column in pTdoColumns)
            {
               if (column.Modified)
               {
                  dbCommand.Parameters.AddWithValue(column.ColumnNameForParameter, column.ObjectValue);
               }
            }

            // Queued parameters are discarded without being added to the insert command.
            TdoParameterCollection.Reset();


            AsyncCallback baseCallBack = new AsyncCallback(internalAsyncCommandTerminated);
            TdoStateObject sob = new TdoStateObject(callBack, stateObject, "Insert");

            TdoHelper.SqlCommandAsyncStore.Add(sob.AsyncCommandUniqueIdentifier, dbCommand);
            // A reader is used rather than a non-query call because the appended identity SELECT
            // returns a row that EndInsert reads.
            IAsyncResult sar = dbCommand.BeginExecuteReader(baseCallBack, sob);
            return sar;
         }
         finally
         {
            this.EndEdit();
         }
      }


      /// <summary>
      /// Insert
      /// </summary>
      /// <returns>Number of inserted records</returns>
      public virtual int Insert()
      {
         // Builds and runs the same insert text as BeginInsert, then reads back the identity on
         // the same thread.
         string sqlCommandText = string.Empty;
         string sqlSubCommandText = string.Empty;
         ITdoColumn autoincrementColumn = null;
			sqlCommandText = "insert into " + FullEntityName + " (";
        
         foreach(ITdoColumn column in pTdoColumns)
         {
            if (!column.ReadOnly)
            {
               sqlCommandText += column.Modified ? column.ColumnName + "," : string.Empty;
               sqlSubCommandText += column.Modified ? column.ColumnNameForParameter + "," : string.Empty;
            }
            if(column.AutoIncrement) { autoincrementColumn = column; }
         }

			sqlCommandText = sqlCommandText + ") values (" + sqlSubCommandText;
			sqlCommandText += ")";
			sqlCommandText =  sqlCommandText.Replace(",)",")");


			// Preparing happens before the try block, so the finally below only covers command
			// creation and execution.
			TdoHelper.PrepareAutomaticConnection();
			TdoHelper.PrepareAutomaticTransaction();

			if(autoincrementColumn != null)
			{
            #region --- This is SQL_CLR 2.0 aware
            string serverVersion = TdoHelper.ServerVersion;
            serverVersion = serverVersion.Split('.')[0];
            int serverVersionNumeric = Convert.ToInt32(serverVersion);
           
				if(serverVersionNumeric == 7)				// Releases 7.x
			    {
				    sqlCommandText += ";SELECT @@IDENTITY";
			    }
			    else if(serverVersionNumeric >= 8)			// Releases 8.x and over (SQL_CLR included)
			    {
				    sqlCommandText += ";SELECT SCOPE_IDENTITY()";
			    }
			    else
			    {
				    throw new InvalidOperationException("Unsupported Sql Server version (" + serverVersion + "). Unable to retrive SCOPE_IDENTITY");
			    }
            #endregion --- This is SQL_CLR 2.0 aware
         }

         #region --- Using SqlDataReader

			SqlDataReader dbReader = null;
			try
			{
		   SqlCommand dbCommand = TdoHelper.CreateCommand(sqlCommandText);


         /* PARAMETERS SERIALIZE CALL */
         foreach (ITdoColumn column in pTdoColumns)
         {
            if (column.Modified)
            {
               dbCommand.Parameters.AddWithValue(column.ColumnNameForParameter, column.ObjectValue);
            }
         }
			// The insert itself returns no result set, so the reader's first result is the
			// identity SELECT when one was appended.
			dbReader = dbCommand.ExecuteReader();
			pLastaffectedrecords = dbReader.RecordsAffected;
			if(autoincrementColumn != null)
			{
			    
			    // Moves to the single row returned by SCOPE_IDENTITY or @@IDENTITY.
			    dbReader.Read();
                pLastIdentity = Convert.ToInt32(dbReader[0]);
                // The identity comes back as a numeric value and is converted to the CLR type
                // matching the column. For example, 42 becomes Int32 42 for an Int column and
                // Int64 42 for a BigInt column. Any other SqlDbType throws InvalidCastException.
                if (autoincrementColumn.SqlDbType == SqlDbType.Int)
                {
                    autoincrementColumn.ObjectValue = Convert.ToInt32(dbReader[0]);
                }
                else if (autoincrementColumn.SqlDbType == SqlDbType.BigInt)
                {
                    autoincrementColumn.ObjectValue = Convert.ToInt64(dbReader[0]);
                }
                else if (autoincrementColumn.SqlDbType == SqlDbType.SmallInt)
                {
                    autoincrementColumn.ObjectValue = Convert.ToInt16(dbReader[0]);
                }
                else if (autoincrementColumn.SqlDbType == SqlDbType.TinyInt)
                {
                    autoincrementColumn.ObjectValue = Convert.ToByte(dbReader[0]);
                }
                else
                {
                    throw new InvalidCastException("Error during IDENTITY retrieve. " + dbReader[0].GetType().FullName + " is unsupported.");
                }
			}
			else
			{
				// Resets the identity so a value from an earlier insert is not mistaken for this
				// one.
				pLastIdentity = -1;
			}
         #endregion --- Using SqlDataReader
			return pLastaffectedrecords;
			}
			finally
			{
				// dbReader is still null if CreateCommand or ExecuteReader threw. When it is set,
				// it is closed before the connection is unprepared, since the open reader occupies
				// that connection.
				if (dbReader != null)
					dbReader.Close();
				TdoHelper.UnPrepareAutomaticTransaction();
				TdoHelper.UnPrepareAutomaticConnection();
				this.EndEdit();
			}
		}

        /// <summary>
        /// Update async first iteration
        /// </summary>
        /// <param name="clauses">Clauses appended to the update statement</param>
        public virtual IAsyncResult BeginUpdate(string clauses)
        {
            // Passes no user callback or state; EndUpdate returns the affected-row count.
            return BeginUpdate(null, null, clauses);
        }

        /// <summary>
        /// Update async second iteration
        /// </summary>
        /// <param name="callBack">Callback invoked when the command completes</param>
        /// <param name="stateObject">User state object</param>
        /// <param name="clauses">Clauses appended to the update statement</param>
        public virtual IAsyncResult BeginUpdate(AsyncCallback callBack, object stateObject, string clauses)
        {
            // Example: with Name and Price modified, the text becomes "update T SET
            // Name=@Name,Price=@Price,". The Substring below drops the final character, and then
            // clauses are appended. With no modified column, the dropped character is the space
            // after SET.
            string sqlCommandText = "";
            sqlCommandText = "update " + FullEntityName + " SET ";
            foreach (ITdoColumn column in pTdoColumns)
            {
                if (column.Modified)
                {
                    sqlCommandText += column.ColumnName + "=" + column.ColumnNameForParameter + ",";
                }
            }
            sqlCommandText = sqlCommandText.Substring(0, sqlCommandText.Length - 1);
            sqlCommandText = sqlCommandText + " " + clauses;
            try
            {
                TdoHelper.PrepareAutomaticConnection();
                TdoHelper.PrepareAutomaticTransaction();
                SqlCommand updateCommand = TdoHelper.CreateCommand(sqlCommandText);
                updateCommand.StatementCompleted += new StatementCompletedEventHandler(internalTdoCommandStatementCompleted);
                updateCommand.StatementCompleted += new StatementCompletedEventHandler(TdoHelper.internalStatementCompletedEventHandler);

                // Queued parameters are added ahead of the per-column parameters, so both sets end
                // up on the same command.
                updateCommand.Parameters.AddRange(TdoParameterCollection.ParameterCollection.ToArray());

                /* PARAMETERS SERIALIZE CALL */
                foreach (ITdoColumn column in pTdoColumns)
                {
                    if (column.Modified)
                        updateCommand.Parameters.AddWithValue(column.ColumnNameForParameter, column.ObjectValue);
                }
                // The reset follows the copy so the queued parameters are consumed by this command
                // only.
                TdoParameterCollection.Reset();

                AsyncCallback baseCallBack = new AsyncCallback(internalAsyncCommandTerminated);
                TdoStateObject sob = new TdoStateObject(callBack, stateObject, "Update");

                TdoHelper.SqlCommandAsyncStore.Add(sob.AsyncCommandUniqueIdentifier, updateCommand);
                // Uses a non-query call because an update returns only an affected-row count.
                IAsyncResult sar = updateCommand.BeginExecuteNonQuery(baseCallBack, sob);
                return sar;
            }
            finally
            {
                this.EndEdit();
            }
        }

		/// <summary>
		/// Update
		/// </summary>
		/// <param name="clauses">Clauses appended to the update statement</param>
		/// <returns>Nombre d'enregistrements modifiés</returns>
		public virtual int Update(string clauses)
		{
			string sqlCommandText = "";
			sqlCommandText = "update " + FullEntityName + " SET ";
			foreach(ITdoColumn column in pTdoColumns)
			{
				if(column.Modified) 
				{
					sqlCommandText += column.ColumnName + "=" + column.ColumnNameForParameter + ",";
				}
			}
            sqlCommandText = sqlCommandText.Substring(0, sqlCommandText.Length - 1);
			sqlCommandText = sqlCommandText + " " + clauses;
			try
			{
				TdoHelper.PrepareAutomaticConnection();
				TdoHelper.PrepareAutomaticTransaction();
				SqlCommand updateCommand = TdoHelper.CreateCommand(sqlCommandText);
				// Attaching the handlers after adding parameters makes no difference, because
				// neither step runs the command.
				updateCommand.Parameters.AddRange(TdoParameterCollection.ParameterCollection.ToArray());
				updateCommand.StatementCompleted += new StatementCompletedEventHandler(internalTdoCommandStatementCompleted);
				updateCommand.StatementCompleted += new StatementCompletedEventHandler(TdoHelper.internalStatementCompletedEventHandler);
				/* PARAMETERS SERIALIZE CALL */
				foreach(ITdoColumn column in pTdoColumns)
				{
					if (column.Modified) updateCommand.Parameters.AddWithValue(column.ColumnNameForParameter, column.ObjectValue);
				}
				TdoParameterCollection.Reset();
				// The count is kept in pLastaffectedrecords as well as returned.
				pLastaffectedrecords = updateCommand.ExecuteNonQuery();
				return pLastaffectedrecords;
			}
			finally
			{
				TdoHelper.UnPrepareAutomaticTransaction();
				TdoHelper.UnPrepareAutomaticConnection();
				this.EndEdit();
			}
		}

        /// <summary>
        /// End the Delete asynchronous call
        /// </summary>
        /// <param name="asyncResult">Result of the BeginDelete call</param>
        public int EndDelete(IAsyncResult asyncResult)
        {
            // The cast requires internalEndAsyncCommand to yield the boxed int from the finished
            // non-query command.
            return (int)this.internalEndAsyncCommand(asyncResult);
        }

        /// <summary>
        /// End the Update asynchronous call
        /// </summary>
        /// <param name="asyncResult">Result of the BeginUpdate call</param>
        public int EndUpdate(IAsyncResult asyncResult)
        {
            // Same as EndDelete: the cast requires a boxed int from the finished non-query
            // command.
            return (int)this.internalEndAsyncCommand(asyncResult);
        }

        /// <summary>
        /// End the Insert asynchronous call
        /// </summary>
        /// <param name="asyncResult">Result of the BeginInsert call</param>
        public int EndInsert(IAsyncResult asyncResult)
        {
            // BeginInsert used BeginExecuteReader, so the finished command yields a reader here.
            SqlDataReader dbReader = (SqlDataReader)this.internalEndAsyncCommand(asyncResult);

            try
            {
                pLastaffectedrecords = dbReader.RecordsAffected;

                /* Get the first identity column */
                ITdoColumn autoincrementColumn = null;

                // Takes the first auto-increment column and stops looking at the first match.
                foreach (ITdoColumn column in pTdoColumns)
                {
                    if (column.AutoIncrement)
                    {
                        autoincrementColumn = column;
                        break;
                    }
                }

                // The row is read only when an auto-increment column exists, which mirrors
                // BeginInsert appending the identity SELECT only in that case.
                if (autoincrementColumn != null)
                {

                    dbReader.Read();
                    // Uses the same numeric conversion rules as the synchronous Insert.
                    pLastIdentity = Convert.ToInt32(dbReader[0]);
                    if (autoincrementColumn.SqlDbType == SqlDbType.Int)
                    {
                        autoincrementColumn.ObjectValue = Convert.ToInt32(dbReader[0]);
                    }
                    else if (autoincrementColumn.SqlDbType == SqlDbType.BigInt)
                    {
                        autoincrementColumn.ObjectValue = Convert.ToInt64(dbReader[0]);
                    }
                    else if (autoincrementColumn.SqlDbType == SqlDbType.SmallInt)
                    {
                        autoincrementColumn.ObjectValue = Convert.ToInt16(dbReader[0]);
                    }
                    else if (autoincrementColumn.SqlDbType == SqlDbType.TinyInt)
                    {
                        autoincrementColumn.ObjectValue = Convert.ToByte(dbReader[0]);
                    }
                    else
                    {
                        throw new InvalidCastException("Error during IDENTITY retrieve. " + dbReader[0].GetType().FullName + " is unsupported.");
                    }
                }
                else
                {
                    pLastIdentity = -1;
                }
                return pLastaffectedrecords;
            }
            finally
            {
                // Releases the connection and transaction that BeginInsert prepared. EndEdit is
                // not called here because BeginInsert already called it.
                dbReader.Close();
                TdoHelper.UnPrepareAutomaticTransaction();
                TdoHelper.UnPrepareAutomaticConnection();
            }
        }
        #endregion pragma region 'Saving ... aka Insert and Update'

      #endregion pragma region 'Manipulating data associated to Data Entity'

   #endregion pragma region 'Interface Implementation'
}
}
