// Stand-in for the DevExpress ASPx editors (no registry serves them): a text edit, a date edit, a combo
// box and a radio button list, each posting its value back like the standard ASP.NET inputs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Web.ASPxClasses;

namespace DevExpress.Web.ASPxEditors
{
    public class ASPxTextEdit : ASPxWebControl, IPostBackDataHandler
    {
        public ASPxTextEdit() : base(HtmlTextWriterTag.Input) { }

        public virtual string Text
        {
            get { return (string)ViewState["Text"] ?? string.Empty; }
            set { ViewState["Text"] = value; }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "text");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Value, Text);
        }

        public virtual bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            if (posted != null) Text = posted;
            return false;
        }

        /// <summary>
        /// Because LoadPostData always returns false, this empty handler never runs and no change
        /// event follows a post; DevExpress editors raise TextChanged and ValueChanged.
        /// </summary>
        public void RaisePostDataChangedEvent() { }
    }

    /// <summary>A date edit: Value is a DateTime (null when empty), shown and read in EditFormatString, kept within MinDate..MaxDate.
    /// A date before 1753, which SQL Server's datetime can't hold (the pages clear an edit with 01-01-0100), counts as empty.</summary>
    public class ASPxDateEdit : ASPxTextEdit
    {
        public object Value
        {
            get { return ViewState["Value"]; }
            set
            {
                object date = value is string ? Parse((string)value) : value;
                ViewState["Value"] = date is DateTime && ((DateTime)date).Year < 1753 ? null : date;
            }
        }

        public string EditFormatString
        {
            // Without EditFormatString this stub uses dd-MM-yyyy, whereas DevExpress formats by
            // its EditFormat setting, by default the culture's short date, and reads
            // EditFormatString only when EditFormat is Custom.
            get { return (string)ViewState["EditFormatString"] ?? "dd-MM-yyyy"; }
            set { ViewState["EditFormatString"] = value; }
        }

        public DateTime MinDate
        {
            get { return ViewState["MinDate"] == null ? DateTime.MinValue : (DateTime)ViewState["MinDate"]; }
            set { ViewState["MinDate"] = value; }
        }

        public DateTime MaxDate
        {
            get { return ViewState["MaxDate"] == null ? DateTime.MaxValue : (DateTime)ViewState["MaxDate"]; }
            set { ViewState["MaxDate"] = value; }
        }

        public override string Text
        {
            get { return Value == null ? string.Empty : ((DateTime)Value).ToString(EditFormatString, CultureInfo.InvariantCulture); }
            set { Value = value; }
        }

        private object Parse(string text)
        {
            if (string.IsNullOrEmpty(text)) return null;
            DateTime date;
            if (DateTime.TryParseExact(text, EditFormatString, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)) return date;
            return DateTime.Parse(text, CultureInfo.CurrentCulture);
        }

        public override bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            if (posted == null) return false;
            object date;
            try { date = Parse(posted.Trim()); }
            catch (FormatException) { return false; }
            if (date == null || ((DateTime)date >= MinDate && (DateTime)date <= MaxDate)) Value = date;
            return false;
        }
    }

    public class ListEditItem
    {
        public ListEditItem() { }
        public ListEditItem(string text, object value) { Text = text; Value = value; }
        public string Text { get; set; }
        public object Value { get; set; }
    }

    public class ListEditItemCollection : List<ListEditItem>
    {
        public ListEditItem Add(string text, object value)
        {
            ListEditItem item = new ListEditItem(text, value);
            Add(item);
            return item;
        }
    }

    /// <summary>Items bound from a DataSourceID, kept across postbacks; markup items; the posted choice.</summary>
    [ParseChildren(true)]
    public abstract class ASPxListEdit : ASPxWebControl, IPostBackDataHandler
    {
        private readonly ListEditItemCollection items = new ListEditItemCollection();

        protected ASPxListEdit(HtmlTextWriterTag tag) : base(tag) { }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ListEditItemCollection Items { get { return items; } }

        public int SelectedIndex
        {
            get { return ViewState["SelectedIndex"] == null ? -1 : (int)ViewState["SelectedIndex"]; }
            set { ViewState["SelectedIndex"] = value; }
        }

        public ListEditItem SelectedItem { get { return SelectedIndex >= 0 && SelectedIndex < items.Count ? items[SelectedIndex] : null; } }

        public object Value
        {
            get { return SelectedItem == null ? null : SelectedItem.Value; }
            set { SelectedIndex = items.FindIndex(i => Convert.ToString(i.Value) == Convert.ToString(value)); }
        }

        public string Text
        {
            get { return SelectedItem == null ? string.Empty : SelectedItem.Text; }
            set { SelectedIndex = items.FindIndex(i => i.Text == value); }
        }

        public string DataSourceID { get; set; }
        public string TextField { get; set; }
        public string ValueField { get; set; }

        /// <summary>
        /// Items come from DataSourceID here only when the page calls DataBind, whereas a
        /// DevExpress control with a DataSourceID binds on its own before rendering.
        /// </summary>
        public override void DataBind()
        {
            base.DataBind();
            if (string.IsNullOrEmpty(DataSourceID)) return;
            IDataSource source = (IDataSource)(NamingContainer.FindControl(DataSourceID) ?? Page.FindControl(DataSourceID));
            source.GetView(string.Empty).Select(DataSourceSelectArguments.Empty, delegate(IEnumerable data)
            {
                if (data == null) return;
                foreach (object row in data)
                    items.Add(Convert.ToString(DataBinder.GetPropertyValue(row, TextField)), DataBinder.GetPropertyValue(row, ValueField));
            });
            if (SelectedIndex >= items.Count) SelectedIndex = -1;
        }

        protected override object SaveViewState()
        {
            ArrayList list = new ArrayList();
            foreach (ListEditItem item in items) list.Add(new Pair(item.Text, Convert.ToString(item.Value)));
            return new Pair(base.SaveViewState(), list);
        }

        protected override void LoadViewState(object savedState)
        {
            Pair state = (Pair)savedState;
            base.LoadViewState(state.First);
            if (string.IsNullOrEmpty(DataSourceID)) return; // markup items stay as the page built them
            items.Clear();
            foreach (Pair item in (ArrayList)state.Second) items.Add((string)item.First, item.Second);
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            if (posted != null) Value = posted;
            return false;
        }

        public void RaisePostDataChangedEvent() { }
    }

    public class ASPxComboBox : ASPxListEdit
    {
        public ASPxComboBox() : base(HtmlTextWriterTag.Select) { }

        public event CallbackEventHandlerBase Callback;

        protected override void OnCallbackRaised(string argument)
        {
            if (Callback != null) Callback(this, new CallbackEventArgsBase(argument));
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            base.AddAttributesToRender(writer);
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (SelectedIndex < 0) writer.Write("<option value=\"\"></option>");
            for (int i = 0; i < Items.Count; i++)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Value, Convert.ToString(Items[i].Value));
                if (i == SelectedIndex) writer.AddAttribute(HtmlTextWriterAttribute.Selected, "selected");
                writer.RenderBeginTag(HtmlTextWriterTag.Option);
                writer.WriteEncodedText(Items[i].Text);
                writer.RenderEndTag();
            }
        }
    }

    public class ASPxRadioButtonList : ASPxListEdit
    {
        public ASPxRadioButtonList() : base(HtmlTextWriterTag.Span) { }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                string id = ClientID + "_" + i;
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "radio");
                writer.AddAttribute(HtmlTextWriterAttribute.Id, id);
                writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
                writer.AddAttribute(HtmlTextWriterAttribute.Value, Convert.ToString(Items[i].Value));
                if (i == SelectedIndex) writer.AddAttribute(HtmlTextWriterAttribute.Checked, "checked");
                writer.RenderBeginTag(HtmlTextWriterTag.Input);
                writer.RenderEndTag();
                writer.AddAttribute(HtmlTextWriterAttribute.For, id);
                writer.RenderBeginTag(HtmlTextWriterTag.Label);
                writer.WriteEncodedText(Items[i].Text);
                writer.RenderEndTag();
            }
        }
    }
}
