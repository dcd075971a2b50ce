/*
 * Declares a data-access contract. A parameter factory builds DbParameter values, and each Execute
 * method runs a stored procedure by name with those parameters.
 */
using System.Data;
using System.Data.Common;

namespace Privobex.Data
{
    /// <summary>
    /// Provides methods that may be called on a data factory.
    /// </summary>
    public interface IDataFactory
    {
        DbParameter CreateParameter(string parameterName, DbType dbType, int size, ParameterDirection direction, object value);

        void ExecuteNonQuery(string storedProcName, DbParameter[] parameters);

        /// <summary>
        /// The tableNames array is passed along with the procedure name, to name the tables of the
        /// returned DataSet.
        /// </summary>
        DataSet ExecuteDataSet(string storedProcName, string[] tableNames, DbParameter[] parameters);

        DataTable ExecuteDataTable(string storedProcName, DbParameter[] parameters);

        DataRow ExecuteDataRow(string storedProcName, DbParameter[] parameters);

        object ExecuteScalar(string storedProcName, DbParameter[] parameters);
    }
}
