/*
 * Runs the script connection types against a new SQLite file through the SQLite3 ODBC driver, once
 * with OdbcConnection and once with OleDbConnection and the MSDASQL provider, and checks that
 * other OLE DB providers are refused.
 */
using System;
using System.IO;
using Xunit;
using ZenvoLia;
using static ZenvoLia.Tests.LanguageTests;

namespace ZenvoLia.Tests
{
    public class DatabaseTests
    {
        // a SQLite file database through the SQLite3 ODBC driver, opened by each connection type
        static ScriptVariableCollection database(string connectionType, string provider)
        {
            ScriptVariableCollection v = new ScriptVariableCollection();
            // Each call names a fresh file by GUID in the temp folder, so runs do not see each
            // other's table; the connection stays in the script variable c for later Run calls on
            // the same collection.
            v["cs"] = new ScriptString(provider + "Driver=SQLite3;Database=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db"));
            Run("c = new " + connectionType + "(cs); c.Execute(\"create table t (id integer, name text, price real)\");", v);
            return v;
        }

        [Theory]
        [InlineData("OdbcConnection", "")]
        [InlineData("OleDbConnection", "Provider=MSDASQL;")]
        public void QueriesFromAScript(string connectionType, string provider)
        {
            ScriptVariableCollection v = database(connectionType, provider);
            // Execute returns the affected row count, 3 for this one insert.
            Assert.Equal(3, Run("c.Execute(\"insert into t values (1, 'apple', 1.5), (2, 'pear', null), (3, null, 3)\");", v).ToPrimitiveDouble());
            // With a second argument GetValue returns it when no row matches, as "none" shows; a
            // found value still wins, so the default 0 for id 3 gives 3.
            Assert.Equal("apple|3|3|none", Run("c.GetValue(\"select name from t where id = 1\") + \"|\" + c.GetValue(\"select count(*) from t\") + \"|\" + c.GetValue(\"select price from t where id = 3\", 0) + \"|\" + c.GetValue(\"select name from t where id = 9\", \"none\");", v).ToPrimitiveString());
            Assert.Null(Run("c.GetValue(\"select name from t where id = 9\");", v));
            Assert.Equal("3|apple|1.5|dflt|-1", Run("dt = c.GetDataTable(\"select * from t order by id\"); dt.RowCount + \"|\" + dt.GetFieldString(0, \"name\") + \"|\" + dt.GetFieldNumber(0, \"price\") + \"|\" + dt.GetFieldString(2, \"name\", \"dflt\") + \"|\" + dt.GetFieldNumber(1, \"price\", -1);", v).ToPrimitiveString());
            // Reading a null field without a default fails; the same null with a default gave -1
            // above.
            Assert.Contains("DBNull", Fails("dt.GetFieldNumber(1, \"price\");", v));
            Assert.Contains("nope", Fails("dt.GetFieldString(0, \"nope\");", v));
            Assert.Contains("syntax error", Fails("c.Execute(\"bad sql\");", v));
            Run("c.Close();", v);
        }

        [Fact]
        public void OleDbRefusesOtherProviders()
        {
            Assert.Contains("Microsoft.Jet.OLEDB.4.0", Fails("new OleDbConnection(\"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=x.mdb\");"));
        }
    }
}
