// Stand-in for SQL Server: rewrites the T-SQL that PostgreSQL can't parse; what PostgreSQL can run
// once a function, operator or domain exists is created by builtins.sql instead.
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn;

static class TSql
{
    static readonly Regex Literal = new(@"'(?:[^']|'')*'|""[^""]*""", RegexOptions.Compiled);
    static readonly Regex Top = new(@"\bselect(\s+distinct)?\s+top\s*(\(\s*(\d+)\s*\)|(\d+))", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public static string Rewrite(string sql)
    {
        var result = new StringBuilder();
        string limit = null;
        int at = 0;
        foreach (Match m in Literal.Matches(sql))
        {
            result.Append(RewriteCode(sql.Substring(at, m.Index - at), ref limit)).Append(m.Value);
            at = m.Index + m.Length;
        }
        result.Append(RewriteCode(sql.Substring(at), ref limit));
        string text = result.ToString().TrimEnd().TrimEnd(';');
        return limit == null ? text : text + " LIMIT " + limit;
    }

    static string RewriteCode(string code, ref string limit)
    {
        code = Regex.Replace(code, @"\[([^\]]+)\]", m => Regex.IsMatch(m.Groups[1].Value, @"^\w+$") ? m.Groups[1].Value : "\"" + m.Groups[1].Value + "\"");
        code = Regex.Replace(code, @"\bdbo\.", "", RegexOptions.IgnoreCase);
        code = Regex.Replace(code, @"\bconvert\s*\(\s*n?(?:var)?char\s*(?:\(\s*(\d+)\s*\))?\s*,", m => "tsql_convert(" + (m.Groups[1].Success ? m.Groups[1].Value : "30") + ",", RegexOptions.IgnoreCase);
        if (limit == null)
        {
            string found = null;
            // Only the first TOP in the whole batch becomes a LIMIT, and that LIMIT is appended at
            // the very end. SQL Server applies each TOP to its own SELECT, subqueries included.
            code = Top.Replace(code, m => { found = m.Groups[3].Success ? m.Groups[3].Value : m.Groups[4].Value; return "select" + m.Groups[1].Value; }, 1);
            limit = found;
        }
        return code;
    }
}
