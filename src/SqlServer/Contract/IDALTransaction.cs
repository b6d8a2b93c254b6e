namespace Encore.SqlServer.Contract
{
    /// <summary>
    /// A transaction for the current thread: every data access call on the thread joins it until
    /// it is committed or rolled back.
    /// </summary>
    public interface IDALTransaction
    {
        void BeginTransaction();
        void CommitTransaction();
        void RollbackTransaction();
    }
}
