// Stand-in for System.Data.OleDb, compiled into ZenvoLia only off Windows: Mono's OleDbConnection is not
// implemented.  It acts as the OLE DB Provider for ODBC Drivers (Provider=MSDASQL) and hands the rest of the
// connection string to System.Data.Odbc; any other provider is refused.  Only what ScriptOleDbConnection calls.
using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        internal readonly OdbcConnection Odbc;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder(true);
            builder.ConnectionString = connectionString;
            object provider;
            if (!builder.TryGetValue("Provider", out provider) || !provider.ToString().StartsWith("MSDASQL", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("The OLE DB provider '" + provider + "' is not available; only MSDASQL (ODBC drivers) is.");

            builder.Remove("Provider");
            Odbc = new OdbcConnection(builder.ConnectionString);
        }

        public void Open()
        {
            Odbc.Open();
        }

        public void Close()
        {
            Odbc.Close();
        }

        public void Dispose()
        {
            Odbc.Dispose();
        }
    }

    public class OleDbCommand
    {
        private readonly OdbcCommand _command;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            _command = new OdbcCommand(cmdText, connection.Odbc);
        }

        public int ExecuteNonQuery()
        {
            return _command.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            return _command.ExecuteScalar();
        }
    }

    public class OleDbDataAdapter
    {
        private readonly OdbcDataAdapter _adapter;

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            _adapter = new OdbcDataAdapter(selectCommandText, selectConnection.Odbc);
        }

        public int Fill(DataTable dataTable)
        {
            return _adapter.Fill(dataTable);
        }
    }
}
