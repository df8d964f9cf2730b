// Stands in for SQLite.Net-PCL (SQLite.Net, SQLite.Net.Async, SQLite.Net.Attributes), written from this app's calls,
// handing on to the served sqlite-net-pcl (namespace SQLite). sqlite-net honours a derived [Table] but matches
// [Column] and [PrimaryKey] by exact type, so the schema, insert and select SQL are made here from these attributes;
// sqlite-net binds the values and reads the rows.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace SQLite.Net.Attributes
{
	[AttributeUsage(AttributeTargets.Class)]
	public class TableAttribute : global::SQLite.TableAttribute
	{
		public TableAttribute(string name) : base(name) { }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class ColumnAttribute : global::SQLite.ColumnAttribute
	{
		public ColumnAttribute(string name) : base(name) { }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class PrimaryKeyAttribute : global::SQLite.PrimaryKeyAttribute
	{
	}
}

namespace SQLite.Net
{
	/// <summary>A type's table: name, columns, and the SQL made from them.</summary>
	class Mapping
	{
		static readonly ConcurrentDictionary<Type, Mapping> all = new ConcurrentDictionary<Type, Mapping>();
		public readonly string Create, Drop, Insert, Select;
		readonly PropertyInfo[] properties;

		public static Mapping Of(Type type) => all.GetOrAdd(type, t => new Mapping(t));

		Mapping(Type type)
		{
			var table = Quote(type.GetCustomAttribute<Attributes.TableAttribute>(true)?.Name ?? type.Name);
			properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0).ToArray();
			var columns = properties.Select(p => Quote(p.GetCustomAttribute<Attributes.ColumnAttribute>(true)?.Name ?? p.Name)).ToArray();
			var decls = properties.Select((p, i) => columns[i] + " " + SqlType(p.PropertyType) + (p.IsDefined(typeof(Attributes.PrimaryKeyAttribute), true) ? " primary key not null" : ""));
			Create = $"create table if not exists {table}({string.Join(", ", decls)})";
			Drop = $"drop table if exists {table}";
			Insert = $"insert or replace into {table}({string.Join(", ", columns)}) values ({string.Join(", ", columns.Select(_ => "?"))})";
			Select = $"select {string.Join(", ", properties.Select((p, i) => columns[i] + " as " + Quote(p.Name)))} from {table}";
		}

		public object[] Values(object row) => properties.Select(p => p.GetValue(row)).ToArray();

		static string Quote(string name) => "\"" + name + "\"";

		static string SqlType(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			return type == typeof(string) ? "varchar" : type == typeof(double) || type == typeof(float) ? "float" : type == typeof(byte[]) ? "blob" : "integer";
		}
	}

	public class SQLiteConnection
	{
		readonly global::SQLite.SQLiteConnection db;

		public SQLiteConnection(string databasePath) { db = new global::SQLite.SQLiteConnection(databasePath); }

		public int CreateTable<T>() => CreateTable(typeof(T));
		/// <summary>
		/// Against an existing table this only runs "create table if not exists", so a newly added
		/// property gets no column, unlike SQLite.Net, whose CreateTable also adds missing columns
		/// to the table.
		/// </summary>
		public int CreateTable(Type type) => db.Execute(Mapping.Of(type).Create);
		public int DropTable<T>() => db.Execute(Mapping.Of(typeof(T)).Drop);

		public int InsertOrReplace(object row)
		{
			var map = Mapping.Of(row.GetType());
			return db.Execute(map.Insert, map.Values(row));
		}

		public int InsertOrReplaceAll(IEnumerable rows)
		{
			var count = 0;
			RunInTransaction(() => { foreach (var row in rows) count += InsertOrReplace(row); });
			return count;
		}

		/// <summary>
		/// Returns the rows of the full select, read at once, unlike SQLite.Net, which returns a
		/// TableQuery that can still be filtered and ordered in SQL before it runs.
		/// </summary>
		public IEnumerable<T> Table<T>() where T : new() => db.Query<T>(Mapping.Of(typeof(T)).Select);

		/// <summary>Runs the action atomically: on an exception everything it did is rolled back.</summary>
		public void RunInTransaction(Action action) => db.RunInTransaction(action);
	}
}

namespace SQLite.Net.Async
{
	/// <summary>Connections to one file share one SQLiteConnection; each call runs on the pool, one at a time.</summary>
	public class SQLiteAsyncConnection
	{
		static readonly Dictionary<string, SQLiteConnection> open = new Dictionary<string, SQLiteConnection>();
		readonly SQLiteConnection connection;

		public SQLiteAsyncConnection(string databasePath)
		{
			lock (open)
				if (!open.TryGetValue(databasePath, out connection))
					open.Add(databasePath, connection = new SQLiteConnection(databasePath));
		}

		internal Task<T> Run<T>(Func<SQLiteConnection, T> work) => Task.Run(() => { lock (connection) return work(connection); });

		public Task<int> CreateTablesAsync(params Type[] types) => Run(c => types.Sum(c.CreateTable));
		public Task<int> InsertOrReplaceAsync(object row) => Run(c => c.InsertOrReplace(row));
		public Task<int> InsertOrReplaceAllAsync(IEnumerable rows) => Run(c => c.InsertOrReplaceAll(rows));
		public Task RunInTransactionAsync(Action<SQLiteConnection> action) => Run(c => { c.RunInTransaction(() => action(c)); return 0; });
		public AsyncTableQuery<T> Table<T>() where T : new() => new AsyncTableQuery<T>(this);
	}

	public class AsyncTableQuery<T> where T : new()
	{
		readonly SQLiteAsyncConnection connection;

		internal AsyncTableQuery(SQLiteAsyncConnection connection) { this.connection = connection; }

		public Task<List<T>> ToListAsync() => connection.Run(c => c.Table<T>().ToList());
	}
}
