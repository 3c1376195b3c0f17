// Stand-in for FreeSql's entry points; FreeSql itself is not served by the package registry here.
// It talks to MySQL through MySqlConnector and knows only what the image cache calls.

using FreeSql;

public interface IFreeSql
{
    MySqlSelect<T> Select<T>() where T : class;

    MySqlUpdate<T> Update<T>() where T : class;

    MySqlInsert<T> Insert<T>(T source) where T : class;
}

namespace FreeSql
{
    public enum DataType
    {
        MySql
    }

    public class FreeSqlBuilder
    {
        private string _connectionString;

        public FreeSqlBuilder UseConnectionString(DataType dataType, string connectionString)
        {
            _connectionString = connectionString;
            return this;
        }

        /// <summary>
        /// MySqlConnector's own connection pool is the only pool here, so there is nothing to switch.
        /// </summary>
        public FreeSqlBuilder UseAdoConnectionPool(bool value)
        {
            return this;
        }

        public IFreeSql Build()
        {
            return new MySqlFreeSql(_connectionString);
        }
    }

    internal sealed class MySqlFreeSql : IFreeSql
    {
        private readonly string _connectionString;

        public MySqlFreeSql(string connectionString)
        {
            _connectionString = connectionString;
        }

        public MySqlSelect<T> Select<T>() where T : class => new(_connectionString);

        public MySqlUpdate<T> Update<T>() where T : class => new(_connectionString);

        public MySqlInsert<T> Insert<T>(T source) where T : class => new(_connectionString, source);
    }
}
