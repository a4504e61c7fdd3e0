/*
 * Opens an ODBC connection from a script-supplied connection string and runs SQL text against it.
 * Execute returns a count of affected rows, GetValue maps the first cell of a result to a script
 * value, and GetDataTable loads a whole result into a ScriptDataTable. Each call creates its own
 * command or adapter on the single shared connection, which stays open until Close.
 */
using System;
using System.Data.Odbc;

namespace ZenvoLia
{
    [ScriptObjectClass("OdbcConnection", "Represents a connection to a data source (such as a database). With a client/server database system, it is equivalent to a network connection to the server.")]
    public class ScriptOdbcConnection : ScriptMarshalByRefObject
    {
        private OdbcConnection _connection;

        [ScriptObjectConstructorParameter("connectionString", "The connection used to open the data source.")]
        [ScriptObjectConstructor("OdbcConnection", "Initializes a new OdbcConnection instance with the specified connection string.")]
        public ScriptOdbcConnection(ScriptString connectionString)
        {
            _connection = new OdbcConnection(connectionString);
            // The connection is opened here, so a bad connection string or an unreachable data
            // source makes the script's constructor call fail.
            _connection.Open();
        }

        /// <summary>
        /// Exposes the underlying open connection to host code.
        /// </summary>
        public OdbcConnection Connection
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
            OdbcCommand cmd = new OdbcCommand(sqlStatement, _connection);
            // ExecuteNonQuery returns -1 for statements that do not change rows, such as a SELECT.
            return new ScriptNumber(cmd.ExecuteNonQuery());
        }

        [ScriptObjectMethod("Get Value", "Executes the query and returns the first column of the first row in the result set by the query. Additional columns and rows are ignored.")]
	    [ScriptObjectMethodParameter("sqlStatement", "The text of the sql statement.")]
        public IScriptObject GetValue(ScriptString sqlStatement)
        {
            // A null default means an empty result, or a null first cell, returns null.
            return GetValue(sqlStatement, null);
        }

		[ScriptObjectMethod("Get Value", "Executes the query and returns the first column of the first row in the result set by the query if any, otherwise returns the default value. Additional columns and rows are ignored.")]
	    [ScriptObjectMethodParameter("sqlStatement", "The text of the sql statement.")]
        [ScriptObjectMethodParameter("defaultValue", "The value to return if the result set is empty.")]
        public IScriptObject GetValue(ScriptString sqlStatement, IScriptObject defaultValue)
        {
            OdbcCommand cmd = new OdbcCommand(sqlStatement, _connection);
            object value = cmd.ExecuteScalar();

            // ExecuteScalar gives null when there are no rows and DBNull when the first cell is
            // null, and both select the default. String, bool and DateTime are tested before the
            // numeric check. Any other type, such as a Guid, falls back to its string form.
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
            OdbcDataAdapter da = new OdbcDataAdapter(sqlStatement, _connection);
            // Fill leaves the already open connection open and creates one table column per result
            // column.
            da.Fill(dt);
            return new ScriptDataTable(dt);
        }
    }
}
