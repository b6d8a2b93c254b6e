/*
 * Holds one PostgreSQL connection and one transaction per thread in thread-static fields, and
 * SqlHelper reads them so its commands join them. BeginTransaction must come first. Commit or
 * rollback then disposes the connection and clears both fields, after which calls on the thread
 * open their own connections again.
 */
using Encore.SqlServer.Contract;
using Npgsql;

namespace Encore.DAL
{
    /// <summary>
    /// Opens a connection and transaction for the current thread; every data access call on the
    /// thread joins it until it is committed or rolled back.
    /// </summary>
    public class DALTransaction : IDALTransaction
    {
        /// <summary>
        /// ThreadStatic gives each thread its own copy, so a transaction begun on one thread is not
        /// seen by others.
        /// </summary>
        [System.ThreadStatic]
        private static NpgsqlConnection _connection;
        [System.ThreadStatic]
        private static NpgsqlTransaction _transaction;

        internal static NpgsqlConnection CurrentConnection
        {
            get { return _connection; }
        }

        internal static NpgsqlTransaction CurrentTransaction
        {
            get { return _transaction; }
        }

        public void BeginTransaction()
        {
            _connection = SqlHelper.OpenConnection();
            _transaction = _connection.BeginTransaction();
        }

        public void CommitTransaction()
        {
            try
            {
                _transaction.Commit();
            }
            finally
            {
                // Runs even when Commit throws, so the connection is disposed and the thread is
                // reset either way.
                Close();
            }
        }

        public void RollbackTransaction()
        {
            try
            {
                // The null check lets rollback be called when no transaction was begun; Close
                // still resets the thread.
                if (_transaction != null)
                {
                    _transaction.Rollback();
                }
            }
            finally
            {
                Close();
            }
        }

        private static void Close()
        {
            if (_connection != null)
            {
                _connection.Dispose();
            }
            _transaction = null;
            _connection = null;
        }
    }
}
