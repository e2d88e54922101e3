using System;
using System.Data;

namespace DataBase
{
    /// <summary>
    /// A transaction begun on a database object's connection
    /// </summary>
    public class DBTransaction
    {
        private IDbTransaction dbtTransaction;

        /// <summary>
        /// Wraps the connection's transaction
        /// </summary>
        /// <param name="Transaction">The transaction begun on the connection</param>
        internal DBTransaction(IDbTransaction Transaction)
        {
            dbtTransaction = Transaction;
        }

        /// <summary>
        /// Gets the provider's transaction
        /// </summary>
        internal IDbTransaction InnerTransaction
        {
            get
            {
                return dbtTransaction;
            }
        }

        /// <summary>
        /// Commits the transaction
        /// </summary>
        public void Commit()
        {
            dbtTransaction.Commit();
        }

        /// <summary>
        /// Rolls the transaction back
        /// </summary>
        public void Rollback()
        {
            dbtTransaction.Rollback();
        }
    }
}
