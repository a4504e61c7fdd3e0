/*
 * Runs SQL text for scripts over an OLE DB connection that opens as soon as the object is
 * constructed. Execute, GetValue and GetDataTable each create a fresh command or adapter on the
 * one shared connection. GetValue converts the first cell of the result into the closest script
 * type, and GetDataTable passes a filled DataTable to ScriptDataTable. Close ends the connection,
 * and later calls depend on it being open.
 */
using System;
using System.Data.OleDb;

namespace ZenvoLia
{
    [ScriptObjectClass("OleDbConnection", "Represents a connection to a data source (such as a database). With a client/server database system, it is equivalent to a network connection to the server.")]
    public class ScriptOleDbConnection : ScriptMarshalByRefObject
    {
        private OleDbConnection _connection;

        [ScriptObjectConstructorParameter("connectionString", "The connection used to open the data source.")]
        [ScriptObjectConstructor("OleDbConnection", "Initializes a new OleDbConnection instance with the specified OLE DB connection string.")]
        public ScriptOleDbConnection(ScriptString connectionString)
        {
            _connection = new OleDbConnection(connectionString);
            // Opening in the constructor means a bad OLE DB connection string fails the script's
            // constructor call itself.
            _connection.Open();
        }

        /// <summary>
        /// Lets host code reach the same open OleDbConnection that the script uses.
        /// </summary>
        public OleDbConnection Connection
        {
            get { return _connection; }
        }

        [ScriptObjectMethod("Close", "Closes the connection to the data source.")]
        public void Close()
        {
            _connection.Close();
        }

        [ScriptObjectMethodParameter("sqlStatement", "The text of the sql statement.")]
        [ScriptObjectMethod("Execute", "Executes a SQL command (such as SQL INSERT, DELETE, UPDATE, and SET statements) against the connection and returns the number of rows affected.")]
        public ScriptNumber Execute(ScriptString sqlStatement)
        {
            OleDbCommand cmd = new OleDbCommand(sqlStatement, _connection);
            // The returned count is -1 for statements that change no rows.
            return new ScriptNumber(cmd.ExecuteNonQuery());
        }

	    [ScriptObjectMethodParameter("sqlStatement", "The text of the sql statement.")]
        [ScriptObjectMethod("Get Value", "Executes the query and returns the first column of the first row in the result set by the query. Additional columns and rows are ignored.")]
        public IScriptObject GetValue(ScriptString sqlStatement)
        {
            // Forwards with a null default, so an empty result returns null to the script.
            return GetValue(sqlStatement, null);
        }

		[ScriptObjectMethod("Get Value", "Executes the query and returns the first column of the first row in the result set by the query if any, otherwise returns the default value. Additional columns and rows are ignored.")]
	    [ScriptObjectMethodParameter("sqlStatement", "The text of the sql statement.")]
        [ScriptObjectMethodParameter("defaultValue", "The value to return if the result set is empty.")]
        public IScriptObject GetValue(ScriptString sqlStatement, IScriptObject defaultValue)
        {
            OleDbCommand cmd = new OleDbCommand(sqlStatement, _connection);
            object value = cmd.ExecuteScalar();

            // Both a missing row (null) and a null cell (DBNull) return the default. Example: a
            // decimal cell of 12.50 becomes ScriptNumber 12.5 if IsNumericDataType accepts
            // decimal; otherwise it becomes the string "12.50".
            if (value == null || value is DBNull)
                return defaultValue;
            else if (value is string)
                return new ScriptString((string)value);
            else if (value is bool)
                return new ScriptBoolean((bool)value);
            else if (value is DateTime)
                return new ScriptDateTime((DateTime)value);
            else if (ScriptMarshalByRefObject.IsNumericDataType(value.GetType()))
                return new ScriptNumber(Convert.ToDouble(value));
            else
                return new ScriptString(Convert.ToString(value));
        }

        [ScriptObjectMethodParameter("sqlStatement", "A string that is an SQL SELECT statement or stored procedure.")]
        [ScriptObjectMethod("Get Data Table", "Executes the SQL SELECT query and returns a DataTable instance containing the result set.")]
        public ScriptDataTable GetDataTable(ScriptString sqlStatement)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            OleDbDataAdapter da = new OleDbDataAdapter(sqlStatement, _connection);
            // The adapter runs the SELECT on the open connection and adds one DataTable column per
            // result column.
            da.Fill(dt);
            return new ScriptDataTable(dt);
        }
    }
}
