using System;
using System.Collections.Generic;
using Encore.Exception;
using Encore.Utilities;
using Npgsql;

namespace Encore.DAL
{
    /// <summary>
    /// Runs all SQL of the data access classes. Values always go in as positional parameters
    /// ($1, $2, ...). Inside a DALTransaction on this thread the command joins it; outside one each
    /// call opens its own connection. A database failure comes out as DataAccessException.
    /// </summary>
    internal static class SqlHelper
    {
        private const string DEFAULT_CONNECTION_STRING = "Host=localhost;Username=encore;Password=encore;Database=encore";

        internal static NpgsqlConnection OpenConnection()
        {
            NpgsqlConnection connection = new NpgsqlConnection(Config.GetString("EncoreConnectionString", DEFAULT_CONNECTION_STRING));
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Runs a statement and returns the number of rows it touched.
        /// </summary>
        public static int Execute(string sql, params object[] values)
        {
            return Run(sql, values, command => command.ExecuteNonQuery());
        }

        /// <summary>
        /// The first column of the first row, or null when there is none.
        /// </summary>
        public static object Scalar(string sql, params object[] values)
        {
            return Run(sql, values, command =>
            {
                object result = command.ExecuteScalar();
                return result == DBNull.Value ? null : result;
            });
        }

        /// <summary>
        /// One item for each row, made by the map.
        /// </summary>
        public static List<T> Query<T>(string sql, Func<NpgsqlDataReader, T> map, params object[] values)
        {
            return Run(sql, values, command =>
            {
                List<T> items = new List<T>();
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        items.Add(map(reader));
                    }
                }
                return items;
            });
        }

        /// <summary>
        /// The value of the column, or the default of T when it is null.
        /// </summary>
        public static T Get<T>(NpgsqlDataReader reader, string column)
        {
            object value = reader[column];
            return value == DBNull.Value ? default(T) : (T)value;
        }

        private static T Run<T>(string sql, object[] values, Func<NpgsqlCommand, T> work)
        {
            NpgsqlConnection connection = DALTransaction.CurrentConnection;
            bool ownConnection = connection == null;
            try
            {
                if (ownConnection)
                {
                    connection = OpenConnection();
                }
                using (NpgsqlCommand command = new NpgsqlCommand(sql, connection, DALTransaction.CurrentTransaction))
                {
                    foreach (object value in values)
                    {
                        command.Parameters.Add(new NpgsqlParameter { Value = ToParameterValue(value) });
                    }
                    return work(command);
                }
            }
            catch (NpgsqlException ex)
            {
                throw new DataAccessException("Database call failed: " + ex.Message, ex);
            }
            finally
            {
                if (ownConnection && connection != null)
                {
                    connection.Dispose();
                }
            }
        }

        private static object ToParameterValue(object value)
        {
            if (value == null)
            {
                return DBNull.Value;
            }
            if (value is Enum)
            {
                return Convert.ToInt32(value);
            }
            return value;
        }
    }
}
