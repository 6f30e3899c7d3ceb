using System;
using System.Data;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;

namespace EldaTo.DataBase {
/// <summary>Provides a database-independent interface to a database.</summary>
public class DBPort {
	
	// Database connection and transaction objects.
		IDbConnection DBConn;
		IDbTransaction DBTrans;
    	
    /// <summary> Logging of SQL commands. </summary>
		private void DebugLog (string Text) {
		}

	// Open a new database transaction.
	private IDbTransaction OpenTransaction (bool Write)
	{
		if (!Write)
			return DBConn.BeginTransaction(IsolationLevel.ReadCommitted);
		
    return DBConn.BeginTransaction(IsolationLevel.ReadCommitted);
	}
	
	// Create an IDbCommand object after some validation.
	private IDbCommand CreateCommand (string SQL, CommandType cmdType, bool Write)
	{
		IDbTransaction currTransaction;
		// Check wether we are in the middle of an transaction or we need
		// to create a new one. Then open a database connection.
		if (IsTransactionOpen) 
			currTransaction = DBTrans;
		else {
			// With no open transaction, each call opens the connection and its own transaction.
			// Every public caller must then commit or roll back and close the connection in a
			// finally block.
			DBConn.Open();
			currTransaction = OpenTransaction(Write);
		}
		
		// Prepare and return the command.
		IDbCommand cmd = DBConn.CreateCommand();
		cmd.Transaction = currTransaction;
		cmd.CommandText = SQL;
		cmd.CommandType = cmdType;
		return cmd;
	}

	/// <summary>The DBPort supports connecting with any database using the database specific IDbConnection implementation. </summary>
	public DBPort (IDbConnection DBConnection) {
		DBConn = DBConnection;
		DBTrans = null;
	}

	/// <summary> A property that signals if transaction is open.</summary>
	public bool IsTransactionOpen { get { return (DBTrans != null); } }

	/// <summary>Opens a transaction.</summary>
	public void BeginTransaction (bool Write) 
	{
		// Starting a transaction while one is open silently rolls back the earlier one.
		if (IsTransactionOpen) Rollback();
		try {
			DBConn.Open();
			DBTrans = OpenTransaction(Write);
		}
		catch (Exception e) {
			// Close the connection again so a failed begin leaves no open connection and no
			// half-set transaction.
			DBConn.Close();
			DBTrans = null;
			throw e;
		}
	}

	/// <summary>Commits current transaction.</summary>
	public void Commit ()
	{
		if (!IsTransactionOpen) return;
		try {
			DBTrans.Commit();
		}
		finally {
			// Cleared in finally so that a failing Commit still ends the transaction state; the
			// next call then opens a new connection.
			DBTrans = null;
			DBConn.Close();
		}
	}

	/// <summary>Rolls back current transaction.</summary>
	public void Rollback ()
	{
		if (!IsTransactionOpen) return;
		try {
			DBTrans.Rollback();
		}
		finally {
			// Cleared in finally for the same reason as in Commit.
			DBTrans = null;
			DBConn.Close();
		}
	}

	/// <summary> Sends the SQL expression to the database and reads the first field back as string. </summary>
	public string ReadOneData (string SQL) 
	{
		string ret = "";
		try {
			DebugLog(SQL); 
			IDbCommand cmd = CreateCommand(SQL, CommandType.Text, false);
			IDataReader dataReader = cmd.ExecuteReader();	
			try {
				if (dataReader.Read())
					if (dataReader.FieldCount > 0)
						// Take first field 
						ret = dataReader.GetValue(0).ToString();
			}
			finally {
				dataReader.Close();
				// The reader must be closed before the implicit transaction is committed on the
				// same connection. Inside a caller's transaction, nothing is committed here.
				if (!IsTransactionOpen)
					// System.Data.SqlClient.SqlDataReader returns before everything is released to memory!
					cmd.Transaction.Commit();
			}
		}
		finally { if (!IsTransactionOpen) DBConn.Close(); }
		if (ret == null) ret = "";
		return ret;	
	}

	/// <summary> Sends the SQL expression to the database and reads back the result as a HTML table string. </summary>
	public string ReadHTMLTable (string SQL) 
	{
		string ret = "";
		try {
			DebugLog(SQL);
			IDbCommand cmd = CreateCommand(SQL, CommandType.Text, false);
			IDataReader dataReader = cmd.ExecuteReader();
			try {
				// Create HTML table
				string sRet = "<table><tr>";
				// The header row holds the column names and is written even when the query returns
				// no rows. Names and cell text are HTML-encoded.
				for (int i=0; i<dataReader.FieldCount; i++) 
					sRet += "<td>"+System.Net.WebUtility.HtmlEncode(dataReader.GetName(i))+"</td>";
				sRet += "</tr>";
				while (dataReader.Read()) {
					sRet += "<tr>";
					for (int i=0; i<dataReader.FieldCount; i++) 
						sRet += "<td>"+System.Net.WebUtility.HtmlEncode(dataReader.GetValue(i).ToString())+"</td>";
					sRet += "</tr>";
				}
				sRet += "</table>";
				ret = sRet;
			}
			finally {
				dataReader.Close();
				if (!IsTransactionOpen)
					// System.Data.SqlClient.SqlDataReader returns before everything is released to memory!
					cmd.Transaction.Commit();
			}
		}
		finally { if (!IsTransactionOpen) DBConn.Close(); }
		return ret;	
	}

	/// <summary>Sends the SQL expression to the database and reads back the result as an ADO.Net DataTable object.</summary>
	[EditorBrowsable (EditorBrowsableState.Advanced)]
	public DataTable ReadDataTable (string SQL)
	{
		string Error = "Empty command!";
		DataTable Ret = new DataTable();
		try {
			DebugLog(SQL);
			IDbCommand cmd = CreateCommand(SQL, CommandType.Text, false);
			IDataReader dataReader = cmd.ExecuteReader();
			try {
				for (int i=0; i<dataReader.FieldCount; i++) {
					// Columns take the reader's names and field types, so row values can be
					// assigned without conversion.
					Ret.Columns.Add(new DataColumn(dataReader.GetName(i), dataReader.GetFieldType(i)));
				}
				while (dataReader.Read()) {
					DataRow Row = Ret.NewRow();
					for (int i=0; i<dataReader.FieldCount; i++) 
						Row[i] = dataReader.GetValue(i);
					Ret.Rows.Add(Row);
				}
				// Error is cleared only once every row has been read into the table.
				Error = "";
			}
			finally {
				dataReader.Close();
				if (!IsTransactionOpen)
					// System.Data.SqlClient.SqlDataReader returns before everything is released to memory!
					cmd.Transaction.Commit();
			}
		}
		finally { if (!IsTransactionOpen) DBConn.Close(); }
		if (Error.Length > 0) return new DataTable(); else return Ret;
	}

	/// <summary>Sends the SQL expression to the database and reads back the table schema as an ADO.Net DataTable object.</summary>
	[EditorBrowsable (EditorBrowsableState.Advanced)]
	public DataTable ReadSchemaTable (string SQL)
	{
		string Error = "Empty command!";
		DataTable Ret = new DataTable();
		try {
			DebugLog(SQL);
			IDbCommand cmd = CreateCommand(SQL, CommandType.Text, false);
			IDataReader dataReader = cmd.ExecuteReader();
			try {
				// The result describes the result columns, one row per column, not the data.
				Ret = dataReader.GetSchemaTable();
				Error = "";
			}
			finally {
				dataReader.Close();
				if (!IsTransactionOpen)
					// System.Data.SqlClient.SqlDataReader returns before everything is released to memory!
					cmd.Transaction.Commit();
			}
		}
		finally { if (!IsTransactionOpen) DBConn.Close(); }
		if (Error.Length > 0) return new DataTable(); else return Ret;
	}

	/// <summary> Sends the SQL expression to the database and executes it. </summary>
	public void ExecuteCommand (string SQL) 
	{
		try {
			DebugLog(SQL);			
			IDbCommand cmd = CreateCommand(SQL, CommandType.Text, true);
			try {
				cmd.ExecuteNonQuery();
				// Without an outer transaction, this single command is committed at once. Inside
				// one, the caller's Commit or Rollback decides.
				if (!IsTransactionOpen)
					cmd.Transaction.Commit();
			}
			catch (Exception e) {
				if (!IsTransactionOpen)
					cmd.Transaction.Rollback();
				throw e;
			}
		}
		finally { if (!IsTransactionOpen) DBConn.Close(); }
	}

	/// <summary> Sends the SQL expression to the database and executes it. </summary>
	public void ExecuteCommand (string SQL, Queue<IDbDataParameter> IDbDataParameterList)
	{
		try {
			// ParamStr is built only for the debug log.
			string ParamStr = SQL+" | Param:";
			IDbCommand cmd = CreateCommand(SQL, CommandType.Text, true);
			foreach (IDbDataParameter p in IDbDataParameterList) {
				cmd.Parameters.Add(p);
				ParamStr += string.Format(" {0} {1}={2}({3});", p.Direction, p.ParameterName, p.Value, p.DbType);
			}

			try {
				DebugLog(ParamStr);
				// Prepare is called after all parameters are attached.
				cmd.Prepare();
				cmd.ExecuteNonQuery();
				if (!IsTransactionOpen)
					cmd.Transaction.Commit();
			}
			catch (Exception e) {
				if (!IsTransactionOpen)
					cmd.Transaction.Rollback();
				throw e;
			}
		}
		finally { if (!IsTransactionOpen) DBConn.Close(); }
	}

	/// <summary>Returns an empty IDbDataParameter instance.</summary>
	public IDbDataParameter CreateDataParameter () 
	{
		// The parameter is created through a command of this connection, so its type matches the
		// connection's provider.
		IDbCommand cmd = DBConn.CreateCommand();
		return cmd.CreateParameter();
	}

	/// <summary>Returns an IDbDataParameter instance filled with given values.</summary>
	public IDbDataParameter CreateDataParameter (string Name, object Data)
	{
		IDbCommand cmd = DBConn.CreateCommand();
		IDbDataParameter Ret = cmd.CreateParameter();
		// Without an explicit type, the value is sent as a string.
		Ret.DbType = DbType.String;
		Ret.Direction = ParameterDirection.Input;
		Ret.ParameterName = Name;
		Ret.Value = Data;
		return Ret;
	}

	/// <summary>Returns an IDbDataParameter instance filled with given values.</summary>
	public IDbDataParameter CreateDataParameter (string Name, object Data, DbType dbType)
	{
		IDbCommand cmd = DBConn.CreateCommand();
		IDbDataParameter Ret = cmd.CreateParameter();
		Ret.DbType = dbType;
		Ret.Direction = ParameterDirection.Input;
		Ret.ParameterName = Name;
		Ret.Value = Data;
		return Ret;
	}

	/// <summary> Sends the stored procedure name and subsequent parameter values to the database and executes.</summary>
	public void ExecuteStoredProcedure (string ProcedureName, Queue<IDbDataParameter> IDbDataParameterList)
	{
		try {
			IDbCommand cmd = CreateCommand(ProcedureName, CommandType.StoredProcedure, true);
			foreach (IDbDataParameter p in IDbDataParameterList) {
				cmd.Parameters.Add(p);
			}

			try {
				cmd.Prepare();
				cmd.ExecuteNonQuery();
				if (!IsTransactionOpen)
					cmd.Transaction.Commit();
			}
			catch (Exception e) {
				if (!IsTransactionOpen)
					cmd.Transaction.Rollback();
				throw e;
			}
		}
		finally { if (!IsTransactionOpen) DBConn.Close(); }
	}

	/// <summary>Sends the SQL expression to the database and executes each trough time.</summary>
	public void ExecuteCommandList (IEnumerator SQLs)
	{
		try {
			IDbCommand cmd = CreateCommand("", CommandType.Text, true);
			try {
				// The enumerator is rewound, so the whole sequence always runs from its first
				// element. All statements share one command and one transaction. When there is no
				// outer transaction, a failure in any of them rolls back the statements already
				// run.
				SQLs.Reset();
				while (SQLs.MoveNext()) {
					cmd.CommandText = SQLs.Current.ToString();
					DebugLog(cmd.CommandText);
					cmd.ExecuteNonQuery();
				}
				if (!IsTransactionOpen)
					cmd.Transaction.Commit();
			}
			catch (Exception e) {
				if (!IsTransactionOpen)
					cmd.Transaction.Rollback();
				throw e;
			}
		}
		finally { if (!IsTransactionOpen) DBConn.Close(); }
	}

	/// <summary>Provides access to a DataTable object using a shortened form.</summary>
	public object Item (DataTable Table, int X, int Y)
	{
		DataRow Row;
		// Y selects the row and X the column position; both are zero-based and throw when out of
		// range.
		Row = Table.Rows[Y];
		return Row.ItemArray[X];
	}

	/// <summary>Provides access to a DataTable object using a shortened form.</summary>
	public object Item (DataTable Table, string Field, int Y)
	{
		DataRow Row;
		Row = Table.Rows[Y];
		return Row[Field];
	}

	/// <summary>Provides access to a string object that holds a HTML defined table.</summary>
	public string Item (string Table, int X, int Y)
	{
		int j = 0;
		// Y and X are zero-based, and the header row counts as row 0. Each pass cuts the text just
		// past the next "<tr>", so Y+1 passes land inside row Y. For
		// "<table><tr><td>Id</td></tr><tr><td>7</td></tr></table>", Item(t,0,0) gives "Id" and
		// Item(t,0,1) gives "7".
		for (int i=0; i<=Y; i++)  {
			j = Table.IndexOf("<tr>") + 4;
			// IndexOf returned -1, so -1+4 = 3. Jumping to the end leaves an empty remainder, and
			// an out-of-range X or Y then yields "" rather than an exception.
			if (j == 3) j = Table.Length;
			Table = Table.Substring(j);
		}
		// Same cut as the row loop: X+1 passes land just after the "<td>" of column X.
		for (int i=0; i<=X; i++) {
			j = Table.IndexOf("<td>") + 4;
			if (j == 3) j = Table.Length;
			Table = Table.Substring(j);
		}
		// Cells are HTML-encoded by ReadHTMLTable, so the text is decoded back.
		if (Table.IndexOf("</td>") == -1)
			return "";
		else 
			return System.Net.WebUtility.HtmlDecode(Table.Substring(0, Table.IndexOf("</td>")));
	}
}
}
