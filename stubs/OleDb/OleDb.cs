/*
 * Stand-in for the Jet OLE DB provider, which Mono lacks: reads one worksheet of an .xls file
 * through ExcelDataReader, with only the members the plug-in calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ExcelDataReader;

namespace System.Data.OleDb
{
	public class OleDbConnection
	{
		public OleDbConnection(string connectionString)
		{
			FileName = Regex.Match(connectionString, @"data source=([^;]*)", RegexOptions.IgnoreCase).Groups[1].Value.Trim();
			ImportMode = Regex.IsMatch(connectionString, @"IMEX=1", RegexOptions.IgnoreCase);
		}

		public string FileName { get; }

		/// <summary>IMEX=1 in Extended Properties: every cell is read as text.</summary>
		public bool ImportMode { get; }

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
		/// Adds the sheet named in [Name$] as a table whose columns are named by its first row.
		/// Each column takes the type most of its first eight rows hold, as Jet does, and cells of
		/// another type are read as null; in import mode every cell is read as text first.
		/// </summary>
		public int Fill(DataSet dataSet)
		{
			string sheet = Regex.Match(selectCommand, @"\[(.*)\$\]").Groups[1].Value;
			using (FileStream stream = File.OpenRead(connection.FileName))
			using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream)) {
				do {
					if (!string.Equals(reader.Name, sheet, StringComparison.OrdinalIgnoreCase))
						continue;
					List<object[]> rows = new List<object[]>();
					while (reader.Read()) {
						object[] values = new object[reader.FieldCount];
						reader.GetValues(values);
						rows.Add(connection.ImportMode ? values.Select(v => v?.ToString()).ToArray() : values);
					}
					DataTable table = dataSet.Tables.Add(reader.Name);
					for (int i = 0; rows.Count > 0 && i < rows[0].Length; i++) {
						Type type = rows.Skip(1).Take(8).Select(r => r[i]).Where(v => v != null)
							.GroupBy(v => v.GetType()).OrderByDescending(g => g.Count()).Select(g => g.Key).FirstOrDefault();
						table.Columns.Add(rows[0][i] as string, type ?? typeof(string));
					}
					foreach (object[] values in rows.Skip(1))
						table.Rows.Add(values.Select((v, i) => v != null && v.GetType() == table.Columns[i].DataType ? v : DBNull.Value).ToArray());
					return table.Rows.Count;
				} while (reader.NextResult());
			}
			throw new ArgumentException("No worksheet named " + sheet);
		}
	}
}
