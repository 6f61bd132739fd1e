using System;
using System.IO;

/// <summary>Date formats and the amount formats of the pages.</summary>
public class Converter
{
    /// <summary>The date pickers' edit format.</summary>
    public string GetDateFormat(string kind)
    {
        return kind == "Date" ? "dd-MM-yyyy" : "dd-MM-yyyy HH:mm";
    }

    /// <summary>A date for headings, e.g. 13-Dec-2026.</summary>
    public string ArrangeDate2(string date)
    {
        return Convert.ToDateTime(date).ToString("dd-MMM-yyyy");
    }

    public string getFormattedvaluewithoriginalsign(decimal value)
    {
        return value.ToString("N2");
    }

    /// <summary>Two decimal places, four when the value has them.</summary>
    public string getFormattedvaluecheckorginaldecimaltwoorfour(decimal value)
    {
        return Math.Round(value, 2) == Math.Round(value, 4) ? value.ToString("N2") : value.ToString("N4");
    }

    public string getFormattedvalueWithounDecimalPlaceOriginalSign(decimal value)
    {
        return value.ToString("N0");
    }

    /// <summary>Reads the logo file; 1 when it was read.</summary>
    public int getLogoImage(string path, out byte[] logo)
    {
        logo = null;
        if (!File.Exists(path)) return 0;
        logo = File.ReadAllBytes(path);
        return 1;
    }
}
