// Stand-in for Devart's MySQL provider (namespace Devart.Data.MySql): only the members that
// VisaNetService.Service1 calls, each handing the real work on to MySqlConnector.
using System.Data;
using System.Text.RegularExpressions;

namespace Devart.Data.MySql
{
    public class MySqlConnection
    {
        internal readonly MySqlConnector.MySqlConnection Inner;

        public MySqlConnection(string connectionString)
        {
            Inner = new MySqlConnector.MySqlConnection(connectionString);
        }

        public ConnectionState State => Inner.State;

        public void Open() => Inner.Open();

        public void Close() => Inner.Close();

        public MySqlCommand CreateCommand() => new MySqlCommand("", this);
    }

    public class MySqlCommand
    {
        internal readonly MySqlConnector.MySqlCommand Inner;

        public MySqlCommand(string sql, MySqlConnection connection) : this(new MySqlConnector.MySqlCommand(sql, connection.Inner)) { }

        internal MySqlCommand(MySqlConnector.MySqlCommand inner)
        {
            Inner = inner;
        }

        public string CommandText
        {
            get => Inner.CommandText;
            set => Inner.CommandText = value;
        }

        public MySqlConnector.MySqlParameterCollection Parameters => Inner.Parameters;

        // The provider names parameters ":name"; MySqlConnector takes "@name" for the names in Parameters.
        public int ExecuteNonQuery()
        {
            Inner.CommandText = Regex.Replace(Inner.CommandText, @":(\w+)",
                m => Inner.Parameters.Contains(m.Groups[1].Value) ? "@" + m.Groups[1].Value : m.Value);
            return Inner.ExecuteNonQuery();
        }
    }

    public class MySqlDataAdapter
    {
        internal readonly MySqlConnector.MySqlDataAdapter Inner;

        public MySqlDataAdapter(string sql, string connectionString) : this(sql, new MySqlConnection(connectionString)) { }

        public MySqlDataAdapter(string sql, MySqlConnection connection) : this(new MySqlCommand(sql, connection)) { }

        public MySqlDataAdapter(MySqlCommand selectCommand)
        {
            SelectCommand = selectCommand;
            Inner = new MySqlConnector.MySqlDataAdapter(selectCommand.Inner);
        }

        /// <summary>
        /// Only a getter is given here, while the provider's adapter also lets SelectCommand be
        /// replaced after construction.
        /// </summary>
        public MySqlCommand SelectCommand { get; }

        /// <summary>
        /// Only a setter is given here, while the provider's adapter also lets InsertCommand be
        /// read back.
        /// </summary>
        public MySqlCommand InsertCommand
        {
            set => Inner.InsertCommand = value.Inner;
        }

        public int Fill(DataSet dataSet) => Inner.Fill(dataSet);

        public int Fill(DataSet dataSet, string srcTable) => Inner.Fill(dataSet, srcTable);

        public DataTable[] FillSchema(DataSet dataSet, SchemaType schemaType, string srcTable) => Inner.FillSchema(dataSet, schemaType, srcTable);

        public int Update(DataSet dataSet) => Inner.Update(dataSet);

        public int Update(DataTable dataTable) => Inner.Update(dataTable);

        public int Update(DataSet dataSet, string srcTable) => Inner.Update(dataSet, srcTable);
    }

    public class MySqlCommandBuilder
    {
        private readonly MySqlConnector.MySqlCommandBuilder Inner;

        public MySqlCommandBuilder(MySqlDataAdapter adapter)
        {
            Inner = new MySqlConnector.MySqlCommandBuilder(adapter.Inner);
        }

        public MySqlCommand GetInsertCommand() => new MySqlCommand(Inner.GetInsertCommand());
    }
}
