// Stand-in for SQL Server: an ADO.NET provider over SQLite (Mono.Data.Sqlite, reached through
// DbProviderFactories). It keeps the body of each CREATE PROCEDURE in the database and runs it for
// EXEC and CommandType.StoredProcedure; a body RETURN (...) sets the return value.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace Stubs
{
    public sealed class SqlServerFactory : DbProviderFactory
    {
        public static readonly SqlServerFactory Instance = new SqlServerFactory();

        public override DbConnection CreateConnection() { return new SqlServerConnection(); }
        public override DbCommand CreateCommand() { return new SqlServerCommand(); }
        public override DbParameter CreateParameter() { return new SqlParameter(); }
    }

    public sealed class SqlServerConnection : DbConnection
    {
        internal readonly DbConnection Sqlite = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection();

        public SqlServerConnection() { }
        public SqlServerConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString { get { return Sqlite.ConnectionString; } set { Sqlite.ConnectionString = value; } }
        public override string Database { get { return Sqlite.Database; } }
        public override string DataSource { get { return Sqlite.DataSource; } }
        public override string ServerVersion { get { return Sqlite.ServerVersion; } }
        public override ConnectionState State { get { return Sqlite.State; } }
        public override void ChangeDatabase(string databaseName) { Sqlite.ChangeDatabase(databaseName); }
        public override void Open() { Sqlite.Open(); }
        public override void Close() { Sqlite.Close(); }
        /// <summary>
        /// The isolation level is ignored here and the SQLite connection's own transaction is
        /// begun, unlike SqlConnection, which starts the transaction at the level asked for.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { return new SqlServerTransaction(this); }
        protected override DbCommand CreateDbCommand() { return new SqlServerCommand { Connection = this }; }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Sqlite.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class SqlServerTransaction : DbTransaction
    {
        private readonly SqlServerConnection connection;
        internal readonly DbTransaction Sqlite;

        public SqlServerTransaction(SqlServerConnection connection)
        {
            this.connection = connection;
            Sqlite = connection.Sqlite.BeginTransaction();
        }

        public override IsolationLevel IsolationLevel { get { return Sqlite.IsolationLevel; } }
        protected override DbConnection DbConnection { get { return connection; } }
        public override void Commit() { Sqlite.Commit(); }
        public override void Rollback() { Sqlite.Rollback(); }
    }

    public sealed class SqlServerCommand : DbCommand
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private static readonly Regex CreateProcedure = new Regex(@"^\s*CREATE\s+PROCEDURE\s+\[?(\w+)\]?.*?\bAS\b\s*(.*?)\s*$", Options);
        private static readonly Regex DropProcedure = new Regex(@"\bDROP\s+PROCEDURE\s+IF\s+EXISTS\s+\[?(\w+)\]?", Options);
        private static readonly Regex Exec = new Regex(@"^\s*EXEC(?:UTE)?\s+(?:(@\w+)\s*=\s*)?\[?(\w+)\]?(.*)$", Options);
        private static readonly Regex Argument = new Regex(@"@(\w+)\s*=\s*(@\w+)");
        private static readonly Regex Return = new Regex(@"^RETURN\b(.*)$", Options);

        private readonly SqlParameterCollection parameters = new SqlCommand().Parameters;
        private SqlServerConnection connection;

        public override string CommandText { get; set; }
        /// <summary>
        /// CommandTimeout is stored but never passed to the SQLite command, and it starts at 0,
        /// unlike SqlCommand, whose default is 30 seconds and which enforces it.
        /// </summary>
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }
        protected override DbTransaction DbTransaction { get; set; }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (SqlServerConnection)value; }
        }

        /// <summary>
        /// Cancel and Prepare do nothing here, unlike SqlCommand, where Cancel tries to stop a
        /// running command and Prepare prepares it on the server.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new SqlParameter(); }

        public override int ExecuteNonQuery()
        {
            Match create = CreateProcedure.Match(CommandText);
            // CREATE PROCEDURE and DROP PROCEDURE IF EXISTS only store or delete the text in
            // StandIn_Procedures, so unlike SQL Server the body is not parsed or checked until a
            // call runs it.
            if (CommandType == CommandType.Text && (create.Success || DropProcedure.IsMatch(CommandText)))
            {
                var names = new Dictionary<string, object>();
                string text = create.Success
                    ? "INSERT INTO StandIn_Procedures (Name, Body) VALUES (@Name, @Body)"
                    : DropProcedure.Replace(CommandText, m =>
                    {
                        string key = "Name" + names.Count;
                        names[key] = m.Groups[1].Value;
                        return "DELETE FROM StandIn_Procedures WHERE Name = @" + key;
                    });
                if (create.Success)
                {
                    names["Name"] = create.Groups[1].Value;
                    names["Body"] = create.Groups[2].Value;
                }
                using (DbCommand command = Command("CREATE TABLE IF NOT EXISTS StandIn_Procedures (Name TEXT PRIMARY KEY, Body TEXT NOT NULL);" + text, names))
                    return command.ExecuteNonQuery();
            }

            using (DbCommand command = Translate())
                return command.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            using (DbCommand command = Translate())
                return command.ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return Translate().ExecuteReader(behavior);
        }

        /// <summary>
        /// The SQLite command for this one: the procedure's body with its arguments for a call,
        /// otherwise the text itself with the input parameters.
        /// </summary>
        private DbCommand Translate()
        {
            var arguments = parameters.Cast<SqlParameter>()
                .Where(p => p.Direction == ParameterDirection.Input || p.Direction == ParameterDirection.InputOutput)
                .ToDictionary(p => p.ParameterName.TrimStart('@'), p => p.Value);
            Match exec = Exec.Match(CommandText);
            bool isProcedure = CommandType == CommandType.StoredProcedure;
            if (!isProcedure && !exec.Success)
                return Command(CommandText, arguments);

            string name = isProcedure ? CommandText.Trim('[', ']') : exec.Groups[2].Value;
            if (!isProcedure)
                arguments = Argument.Matches(exec.Groups[3].Value).Cast<Match>()
                    .ToDictionary(a => a.Groups[1].Value, a => parameters[a.Groups[2].Value].Value);

            string body;
            using (DbCommand command = Command("SELECT Body FROM StandIn_Procedures WHERE Name = @Name", new Dictionary<string, object> { { "Name", name } }))
                body = command.ExecuteScalar() as string;
            if (body == null)
                throw new InvalidOperationException(string.Format("Could not find stored procedure '{0}'.", name));

            // Only a body that starts with RETURN gives a return value, and SELECT of the rest is
            // run for it; unlike SQL Server, a RETURN after other statements is not recognized,
            // and Output parameters are never set.
            Match ret = Return.Match(body);
            DbCommand call = Command(ret.Success ? "SELECT " + ret.Groups[1].Value : body, arguments);
            object value = ret.Success ? Convert.ToInt32(call.ExecuteScalar()) : 0;
            foreach (SqlParameter parameter in parameters)
                if (parameter.Direction == ParameterDirection.ReturnValue || parameter.ParameterName == exec.Groups[1].Value)
                    parameter.Value = value;
            return call;
        }

        private DbCommand Command(string text, IDictionary<string, object> arguments)
        {
            DbCommand command = connection.Sqlite.CreateCommand();
            command.CommandText = text;
            command.Transaction = Transaction == null ? null : ((SqlServerTransaction)Transaction).Sqlite;
            foreach (KeyValuePair<string, object> argument in arguments)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@" + argument.Key;
                parameter.Value = argument.Value ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }
    }
}
