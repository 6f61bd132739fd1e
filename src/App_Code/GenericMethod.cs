using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Web;

public class GenericMethod
{
    /// <summary>The int result of a scalar function called with the arguments "arg1~arg2".</summary>
    public int CallGeneric_ScalerFunction_Int(string function, string arguments)
    {
        string[] values = arguments.Split('~');
        using (SqlConnection con = new SqlConnection(ConfigurationManager.AppSettings["DBConnectionDefault"]))
        {
            SqlCommand cmd = new SqlCommand { Connection = con };
            string names = "";
            for (int i = 0; i < values.Length; i++)
            {
                names += (i == 0 ? "@p" : ", @p") + i;
                cmd.Parameters.AddWithValue("@p" + i, values[i]);
            }
            cmd.CommandText = "select dbo." + function + "(" + names + ")";
            con.Open();
            return Convert.ToInt32(cmd.ExecuteScalar());
        }
    }

    /// <summary>Writes the text to a file under the site, the path taken relative to the current page.</summary>
    public void WriteFile(string text, string path, bool append)
    {
        string file = HttpContext.Current.Server.MapPath(path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        using (StreamWriter writer = new StreamWriter(file, append))
        {
            writer.Write(text);
        }
    }
}
