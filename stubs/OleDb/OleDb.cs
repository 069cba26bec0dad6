// Stand-in for System.Data.OleDb with the Jet provider, which Mono does not implement and Linux does not have.
// Compiled into the site's assembly, these types take precedence over System.Data's (warning CS0436), so
// SettingsAccessDatabaseFunctions stays as written. They hold only the members it calls and hand the work to
// SQLite through Mono's Mono.Data.Sqlite provider: settings.mdb is a SQLite file under the Access file's name.
// OleDb's rules are kept: parameters bind by position whatever their names, the SQL marks them with ? or @Name,
// the connection string's Data Source is the file, and Jet's SELECT TOP n reads as LIMIT n.
using System.Data.Common;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
	public enum OleDbType { BSTR, Boolean, Integer }

	public class OleDbException : Exception
	{
		public OleDbException(string pMessage, Exception pInner) : base(pMessage, pInner) { }
	}

	public class OleDbConnection
	{
		internal DbConnection Inner;

		public string ConnectionString { get; set; }

		public ConnectionState State
		{
			get { return Inner == null ? ConnectionState.Closed : Inner.State; }
		}

		public void Open()
		{
			var lBuilder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
			Inner = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection();
			Inner.ConnectionString = "Data Source=" + lBuilder["Data Source"];
			try
			{
				Inner.Open();
			}
			catch (DbException eError)
			{
				throw new OleDbException(eError.Message, eError);
			}
		}

		public void Close()
		{
			if (Inner != null)
				Inner.Close();
		}
	}

	public class OleDbParameter
	{
		public string ParameterName;
		public object Value;
	}

	public class OleDbParameterCollection : Collections.Generic.List<OleDbParameter>
	{
		public OleDbParameter AddWithValue(string pName, object pValue)
		{
			var lParameter = new OleDbParameter { ParameterName = pName, Value = pValue };
			Add(lParameter);
			return lParameter;
		}

		public OleDbParameter Add(string pName, OleDbType pType, int pSize = 0)
		{
			return AddWithValue(pName, null);
		}
	}

	public class OleDbCommand : IDisposable
	{
		private DbCommand _inner;
		private OleDbDataReader _reader;

		public OleDbConnection Connection { get; set; }
		public CommandType CommandType { get; set; }
		public string CommandText { get; set; }
		public OleDbParameterCollection Parameters { get; private set; }

		public OleDbCommand()
		{
			Parameters = new OleDbParameterCollection();
		}

		// the SQLite command: Jet's dialect translated, parameters bound in the order they were added
		private DbCommand Prepare()
		{
			if (Connection == null || Connection.State != ConnectionState.Open)
				throw new InvalidOperationException("Connection is not open");
			string lSql = Regex.Replace(CommandText, @"@\w+", "?");
			lSql = Regex.Replace(lSql, @"^\s*SELECT\s+TOP\s+(\d+)\s+(.*)$", "SELECT $2 LIMIT $1", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			// Jet makes a table with no columns; SQLite needs one
			lSql = Regex.Replace(lSql, @"^\s*CREATE\s+TABLE\s+(\w+)\s*$", "CREATE TABLE $1 (ID INTEGER PRIMARY KEY)", RegexOptions.IgnoreCase);
			_inner = Connection.Inner.CreateCommand();
			_inner.CommandText = lSql;
			foreach (OleDbParameter lParameter in Parameters)
			{
				DbParameter lInnerParameter = _inner.CreateParameter();
				lInnerParameter.Value = lParameter.Value ?? DBNull.Value;
				_inner.Parameters.Add(lInnerParameter);
			}
			return _inner;
		}

		public int ExecuteNonQuery()
		{
			return Prepare().ExecuteNonQuery();
		}

		public object ExecuteScalar()
		{
			return Prepare().ExecuteScalar();
		}

		public OleDbDataReader ExecuteReader()
		{
			_reader = new OleDbDataReader(Prepare().ExecuteReader());
			return _reader;
		}

		public void Dispose()
		{
			// a reader left open keeps its SQLite statement alive: close it with its command
			if (_reader != null)
				_reader.Close();
			if (_inner != null)
				_inner.Dispose();
		}
	}

	public class OleDbDataReader : IDisposable
	{
		private readonly DbDataReader _inner;

		internal OleDbDataReader(DbDataReader pInner)
		{
			_inner = pInner;
		}

		public bool HasRows { get { return _inner.HasRows; } }
		public object this[int pIndex] { get { return _inner[pIndex]; } }
		public object this[string pName] { get { return _inner[pName]; } }
		public bool Read() { return _inner.Read(); }
		public DataTable GetSchemaTable() { return _inner.GetSchemaTable(); }
		public void Close() { _inner.Close(); }
		public void Dispose() { _inner.Dispose(); }
	}
}
