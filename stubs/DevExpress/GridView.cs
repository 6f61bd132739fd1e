// Stand-in for the DevExpress ASPx grid view and callback panel (no registry serves them): the grid renders
// its bound data as an HTML table and keeps what it shows across postbacks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxClasses;

namespace DevExpress.Web.ASPxGridView
{
    public class GridViewDataColumn
    {
        public string FieldName { get; set; }
        public string Caption { get; set; }
    }

    public class GridViewDataTextColumn : GridViewDataColumn { }

    public class GridViewColumnCollection : List<GridViewDataColumn> { }

    public class ASPxGridViewCustomCallbackEventArgs : EventArgs
    {
        public ASPxGridViewCustomCallbackEventArgs(string parameters) { Parameters = parameters; }
        public string Parameters { get; private set; }
    }

    public delegate void ASPxGridViewCustomCallbackEventHandler(object sender, ASPxGridViewCustomCallbackEventArgs e);

    public class ASPxGridViewTableDataCellEventArgs : EventArgs
    {
        public ASPxGridViewTableDataCellEventArgs(GridViewDataColumn column, object value, TableCell cell)
        {
            DataColumn = column; CellValue = value; Cell = cell;
        }
        public GridViewDataColumn DataColumn { get; private set; }
        public object CellValue { get; private set; }
        public TableCell Cell { get; private set; }
    }

    public delegate void ASPxGridViewTableDataCellEventHandler(object sender, ASPxGridViewTableDataCellEventArgs e);

    [ParseChildren(true)]
    public class ASPxGridView : ASPxWebControl
    {
        private readonly GridViewColumnCollection columns = new GridViewColumnCollection();

        public ASPxGridView() : base(HtmlTextWriterTag.Table) { }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewColumnCollection Columns { get { return columns; } }

        public object DataSource { get; set; }

        public string KeyFieldName
        {
            get { return (string)ViewState["KeyFieldName"] ?? string.Empty; }
            set { ViewState["KeyFieldName"] = value; }
        }

        public event ASPxGridViewCustomCallbackEventHandler CustomCallback;
        public event ASPxGridViewTableDataCellEventHandler HtmlDataCellPrepared;

        protected override void OnCallbackRaised(string argument)
        {
            if (CustomCallback != null) CustomCallback(this, new ASPxGridViewCustomCallbackEventArgs(argument));
        }

        /// <summary>Turns the data into the header texts, cell texts and row keys that are shown and kept.</summary>
        public override void DataBind()
        {
            base.DataBind();
            // Only a DataView or a DataTable is read. Any other data source, such as a list of
            // objects, binds no rows, while the DevExpress grid binds any enumerable source.
            DataView view = DataSource as DataView ?? (DataSource is DataTable ? ((DataTable)DataSource).DefaultView : null);
            List<GridViewDataColumn> shown = new List<GridViewDataColumn>(columns);
            if (shown.Count == 0 && view != null)
                foreach (DataColumn c in view.Table.Columns) shown.Add(new GridViewDataTextColumn { FieldName = c.ColumnName, Caption = c.ColumnName });
            ArrayList headers = new ArrayList(), rows = new ArrayList(), keys = new ArrayList();
            foreach (GridViewDataColumn c in shown) headers.Add(c.Caption ?? c.FieldName);
            if (view != null)
            {
                foreach (DataRowView row in view)
                {
                    string[] texts = new string[shown.Count];
                    for (int i = 0; i < shown.Count; i++)
                    {
                        object value = row[shown[i].FieldName];
                        TableCell cell = new TableCell { Text = HttpUtility.HtmlEncode(Convert.ToString(value)) };
                        // The event is raised while binding, whereas DevExpress raises it while
                        // rendering. Only the cell's Text is kept, so styles or attributes a
                        // handler sets on the cell never reach the page.
                        if (HtmlDataCellPrepared != null) HtmlDataCellPrepared(this, new ASPxGridViewTableDataCellEventArgs(shown[i], value, cell));
                        texts[i] = cell.Text;
                    }
                    rows.Add(texts);
                    keys.Add(KeyFieldName.Length > 0 ? Convert.ToString(row[KeyFieldName]) : string.Empty);
                }
            }
            ViewState["Headers"] = headers;
            ViewState["Rows"] = rows;
            ViewState["Keys"] = keys;
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            ArrayList headers = (ArrayList)ViewState["Headers"] ?? new ArrayList();
            ArrayList rows = (ArrayList)ViewState["Rows"] ?? new ArrayList();
            ArrayList keys = (ArrayList)ViewState["Keys"] ?? new ArrayList();
            writer.Write("<tr>");
            foreach (string h in headers) writer.Write("<th>" + HttpUtility.HtmlEncode(h) + "</th>");
            writer.Write("</tr>");
            // Every row is written on one page, while the DevExpress grid pages its rows by
            // default.
            for (int r = 0; r < rows.Count; r++)
            {
                writer.Write("<tr data-key=\"" + HttpUtility.HtmlAttributeEncode((string)keys[r]) + "\" onclick=\"" + ClientID + "_focus(" + r + ")\">");
                foreach (string text in (string[])rows[r]) writer.Write("<td>" + text + "</td>");
                writer.Write("</tr>");
            }
            if (rows.Count == 0) writer.Write("<tr><td colspan=\"" + Math.Max(headers.Count, 1) + "\">No data to display</td></tr>");
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            string name = string.IsNullOrEmpty(ClientInstanceName) ? ClientID : ClientInstanceName;
            // Any row click here sets the focused row. DevExpress keeps a focused row only when
            // focused-row behaviour is switched on.
            writer.Write("<script type=\"text/javascript\">(function (g, t) { g.focused = -1;"
                + " g.GetRowKey = function (i) { var r = t.rows[i + 1]; return r ? r.getAttribute('data-key') : null; };"
                + " g.GetFocusedRowIndex = function () { return g.focused; };"
                + " window['" + ClientID + "_focus'] = function (i) { g.focused = i; for (var k = 1; k < t.rows.length; k++) t.rows[k].style.backgroundColor = k == i + 1 ? '#ffe8a0' : ''; };"
                + "})(window[" + Js(name) + "], document.getElementById(" + Js(ClientID) + "));</script>");
        }
    }
}

namespace DevExpress.Web.ASPxCallbackPanel
{
    /// <summary>A panel whose client PerformCallback(arg) raises Callback on the server; its children render inside it.</summary>
    [ParseChildren(false), PersistChildren(true)]
    public class ASPxCallbackPanel : ASPxWebControl
    {
        public event CallbackEventHandlerBase Callback;

        protected override void OnCallbackRaised(string argument)
        {
            if (Callback != null) Callback(this, new CallbackEventArgsBase(argument));
        }
    }
}
