/*
 * Wraps an ADO.NET DataTable so that scripts can read cells by row number and column name, and can
 * count rows. The connection classes fill a DataTable from a query and pass it to the public
 * constructor. From then on the table is only read through this wrapper. Each getter indexes the
 * row first and the column second, then converts the cell to a script string or number. The
 * three-argument overloads return the caller's default when the cell holds a database null. Custom
 * serialization stores the whole table under a single key.
 */
using System;
using System.Data;
using System.Runtime.Serialization;

namespace ZenvoLia
{
    [Serializable]
    [ScriptObjectClass("DataTable", "Represents one table of in-memory data retrieved from a database using a OleDbConnection or OdbcConnection instance.")]
    public class ScriptDataTable : ScriptMarshalByRefObject, ISerializable
    {
        /// <summary>
        /// The wrapped table. Only the two constructors assign it, and every other member just
        /// reads it.
        /// </summary>
        private DataTable _dataTable;

        public ScriptDataTable(DataTable dataTable)
        {
            _dataTable = dataTable;
        }

        /// <param name="rowNum">The row number</param>
        /// <param name="colName">The name of the column.</param>
        [ScriptObjectMethodParameter("columnName", "The name of the column.")]
        [ScriptObjectMethodParameter("rowNumber", "The row number")]
        [ScriptObjectMethod("Get Required Field String", "Retrieves a value from the DataTable at the specified row and column as a String.")]
        public ScriptString GetFieldString(ScriptNumber rowNum, ScriptString colName)
        {
            // Convert.ToString turns DBNull into an empty string, so a null cell gives "" here
            // rather than an error. An out-of-range row or an unknown column name makes the
            // DataTable indexer throw.
            return new ScriptString(Convert.ToString(_dataTable.Rows[(int)rowNum][colName]));
        }

        [ScriptObjectMethodParameter("columnName", "The name of the column.")]
        [ScriptObjectMethodParameter("rowNumber", "The row number")]
        [ScriptObjectMethodParameter("defaultValue", "The value to return if the specified row/column value is null.")]
        [ScriptObjectMethod("Get Field String", "Retrieves a value from the DataTable at the specified row and column as a String. If the value is null, then the specified default value is returned.")]
        public ScriptString GetFieldString(ScriptNumber rowNum, ScriptString colName, ScriptString defaultValue)
        {
            object value = _dataTable.Rows[(int)rowNum][colName];
            // DataTable marks a database null with DBNull rather than a CLR null, so only DBNull
            // selects the default.
            if (value is DBNull)
                return defaultValue;
            else
                return new ScriptString(Convert.ToString(value));
        }

        [ScriptObjectMethodParameter("columnName", "The name of the column.")]
        [ScriptObjectMethod("Get Required Field Number", "Retrieves a value from the DataTable at the specified row and column as a Number.")]
        [ScriptObjectMethodParameter("rowNumber", "The row number")]
        public ScriptNumber GetFieldNumber(ScriptNumber rowNum, ScriptString colName)
        {
            return new ScriptNumber(Convert.ToDouble(_dataTable.Rows[(int)rowNum][colName]));
        }

        [ScriptObjectMethodParameter("rowNumber", "The row number")]
        [ScriptObjectMethodParameter("columnName", "The name of the column.")]
        [ScriptObjectMethodParameter("defaultValue", "The value to return if the specified row/column value is null.")]
        [ScriptObjectMethod("Get Field Number", "Retrieves a value from the DataTable at the specified row and column as a Number. If the value is null, then the specified default value is returned.")]
        public ScriptNumber GetFieldNumber(ScriptNumber rowNum, ScriptString colName, ScriptNumber defaultValue)
        {
            object value = _dataTable.Rows[(int)rowNum][colName];
            // This is the same DBNull test as in the string overload. The default is returned
            // exactly as given.
            if (value is DBNull)
                return defaultValue;
            else
                return new ScriptNumber(Convert.ToDouble(value));
        }

        [ScriptObjectProperty("Row Count", "Gets the number of rows in the DataTable.")]
        public ScriptNumber RowCount
        {
            get { return new ScriptNumber(_dataTable.Rows.Count); }
        }

        public override string ToString()
        {
            // Produces debugging text such as "Row Count = 3".
            return "Row Count = " + _dataTable.Rows.Count;
        }


        protected ScriptDataTable(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
				throw new ArgumentNullException("info");

			// Reads back the table that GetObjectData stored under "d". The two keys must stay the
			// same.
			_dataTable = (DataTable)info.GetValue("d", typeof(DataTable));
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("d", _dataTable, typeof(DataTable));
		}
    }
}
