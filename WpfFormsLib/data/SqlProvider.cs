using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace CommonDataProviderLib
{
    /// <summary>
    /// The program's database on Microsoft SQL Server: runs a statement and returns its rows, each
    /// a map from the column name in upper case to the value (DBNull as null, integers as Int32).
    /// </summary>
    public class SqlProvider
    {
        readonly string connectionString;

        public SqlProvider(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>The rows of the statement's first result; never null.</summary>
        public virtual List<Dictionary<string, object>> ExecuteQuery(string sql, params SqlParameter[] pars)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(pars);
                conn.Open();
                using (SqlDataReader r = cmd.ExecuteReader())
                    return readRows(r);
            }
        }

        public static List<Dictionary<string, object>> readRows(IDataReader r)
        {
            List<Dictionary<string, object>> res = new List<Dictionary<string, object>>();
            while (r.Read())
            {
                Dictionary<string, object> row = new Dictionary<string, object>();
                for (int i = 0; i < r.FieldCount; i++)
                {
                    object v = r.GetValue(i);
                    if (v is DBNull) v = null;
                    else if (v is long || v is short || v is byte) v = Convert.ToInt32(v);
                    row[r.GetName(i).ToUpperInvariant()] = v;
                }
                res.Add(row);
            }
            return res;
        }
    }
}
