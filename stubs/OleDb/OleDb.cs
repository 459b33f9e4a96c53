/*
 * Stand-in for the Jet OLE DB provider, which Mono lacks: reads one worksheet of an .xls file
 * through ExcelDataReader, with only the members the plug-in calls.
 */
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using ExcelDataReader;

namespace System.Data.OleDb
{
	public class OleDbConnection
	{
		public OleDbConnection(string connectionString)
		{
			FileName = Regex.Match(connectionString, @"data source=([^;]*)", RegexOptions.IgnoreCase).Groups[1].Value.Trim();
		}

		public string FileName { get; }

		public void Close()
		{
		}
	}

	public class OleDbDataAdapter
	{
		private readonly string selectCommand;
		private readonly OleDbConnection connection;

		public OleDbDataAdapter(string selectCommand, OleDbConnection connection)
		{
			this.selectCommand = selectCommand;
			this.connection = connection;
		}

		/// <summary>
		/// Adds the sheet named in [Name$] as a table of string columns named by its first row.
		/// </summary>
		public int Fill(DataSet dataSet)
		{
			string sheet = Regex.Match(selectCommand, @"\[(.*)\$\]").Groups[1].Value;
			using (FileStream stream = File.OpenRead(connection.FileName))
			using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream)) {
				do {
					if (!string.Equals(reader.Name, sheet, StringComparison.OrdinalIgnoreCase))
						continue;
					DataTable table = dataSet.Tables.Add(reader.Name);
					while (reader.Read()) {
						object[] values = new object[reader.FieldCount];
						for (int i = 0; i < reader.FieldCount; i++)
							values[i] = reader.GetValue(i) == null ? (object)DBNull.Value : reader.GetValue(i).ToString();
						if (table.Columns.Count == 0) {
							foreach (object name in values)
								table.Columns.Add(name as string, typeof(string));
						} else {
							table.Rows.Add(values);
						}
					}
					return table.Rows.Count;
				} while (reader.NextResult());
			}
			throw new ArgumentException("No worksheet named " + sheet);
		}
	}
}
