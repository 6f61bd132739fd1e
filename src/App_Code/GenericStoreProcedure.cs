/*
 * Runs a stored procedure whose parameters arrive as pipe-separated entries and returns all of its
 * result sets in a DataSet; it can also render the same call as an exec text. Each entry splits
 * into name, SqlDbType name, size, value and direction, in that order. The second part must be a
 * SqlDbType name such as NVarChar or Enum.Parse throws, and the size must parse as an int.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Text;

/// <summary>Calls a stored procedure from entries "Name|DBType|Size|Value|ParamType".</summary>
public class GenericStoreProcedure
{
    public enum ParamDBType { NVarChar, VarChar, Char, NChar, Int, BigInt, Decimal, DateTime, Bit, Text, NText }

    public enum ParamType { Variable, Output }

    public DataSet Procedure_DataSet(string[] entries, string procedure)
    {
        DataSet ds = new DataSet();
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand(procedure, con);
            cmd.CommandType = CommandType.StoredProcedure;
            // A timeout of 0 lets the procedure run without a time limit.
            cmd.CommandTimeout = 0;
            foreach (string entry in entries)
            {
                string[] part = entry.Split('|');
                SqlParameter parameter = new SqlParameter("@" + part[0], (SqlDbType)Enum.Parse(typeof(SqlDbType), part[1]), Convert.ToInt32(part[2]));
                // The value is always sent as the entry's string, and the server converts it to
                // the declared type.
                parameter.Value = part[3];
                // Only the exact text Output makes an output parameter; any other fifth part gives
                // an input.
                parameter.Direction = part[4] == ParamType.Output.ToString() ? ParameterDirection.Output : ParameterDirection.Input;
                cmd.Parameters.Add(parameter);
            }
            new SqlDataAdapter(cmd).Fill(ds);
        }
        return ds;
    }

    /// <summary>The same call as an exec text.</summary>
    public string PrepareExecuteSpContent(string[] entries, string procedure)
    {
        StringBuilder text = new StringBuilder("exec " + procedure);
        for (int i = 0; i < entries.Length; i++)
        {
            string[] part = entries[i].Split('|');
            // Every value is quoted and its single quotes doubled: the entry
            // Note|VarChar|10|it's|Variable becomes @Note='it''s'.
            text.Append(i == 0 ? " " : ", ").Append("@").Append(part[0]).Append("='").Append(part[3].Replace("'", "''")).Append("'");
        }
        return text.ToString();
    }
}
