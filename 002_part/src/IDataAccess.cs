/*
 * Declares getting a SqlCommand for a named stored procedure.
 */
using System.Data.SqlClient;

namespace MagicAccess
{

    public interface IDataAccess
    {
        SqlCommand connect(string storedProcedure);

    }

}
