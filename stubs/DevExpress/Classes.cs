// Stand-in for the DevExpress ASPx controls, which no registry serves: only the types and members that
// the pages use. Each control gets a client object named as in the markup; its PerformCallback(arg)
// posts the page back and the server raises the control's callback event with arg.
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Web.ASPxClasses
{
    public class CallbackEventArgsBase : EventArgs
    {
        public CallbackEventArgsBase(string parameter) { Parameter = parameter; }
        public string Parameter { get; private set; }
    }

    public delegate void CallbackEventHandlerBase(object source, CallbackEventArgsBase e);

    public class CustomJSPropertiesEventArgs : EventArgs
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();
        public Dictionary<string, object> Properties { get { return properties; } }
    }

    public delegate void CustomJSPropertiesEventHandler(object sender, CustomJSPropertiesEventArgs e);

    /// <summary>Base of the stand-in controls: the client object, the postback that carries a callback, CustomJSProperties.</summary>
    public abstract class ASPxWebControl : WebControl, IPostBackEventHandler
    {
        /// <summary>
        /// The client object here has only these few methods, where DevExpress client objects have
        /// many more, and their PerformCallback sends a callback without a page postback.
        /// </summary>
        private const string ClientLibrary = @"function dxClientObject(uniqueId, elementId, props) {
  var o = props || {};
  o.PerformCallback = function (arg) {
    dxPending.push([uniqueId, arg == null ? '' : String(arg)]);
    if (dxPending.length == 1) setTimeout(dxFlush, 0);
  };
  o.GetMainElement = function () { return document.getElementById(elementId); };
  o.GetValue = function () { var e = o.GetMainElement(); return e ? e.value : null; };
  o.SetValue = function (v) { var e = o.GetMainElement(); if (e) e.value = v; };
  o.GetText = o.GetValue; o.SetText = o.SetValue;
  o.SetVisible = function (v) { var e = o.GetMainElement(); if (e) e.style.display = v ? '' : 'none'; };
  return o;
}
var dxPending = [];
function dxFlush() {
  var first = dxPending.shift(), rest = [];
  for (var i = 0; i < dxPending.length; i++) rest.push(dxPending[i][0] + '\t' + dxPending[i][1]);
  dxPending = [];
  document.getElementById('__DXCALLBACKS').value = rest.join('\n');
  __doPostBack(first[0], first[1]);
}";

        protected ASPxWebControl() : base(HtmlTextWriterTag.Div) { }
        protected ASPxWebControl(HtmlTextWriterTag tag) : base(tag) { }

        public string ClientInstanceName
        {
            get { return (string)ViewState["ClientInstanceName"] ?? string.Empty; }
            set { ViewState["ClientInstanceName"] = value; }
        }

        public event CustomJSPropertiesEventHandler CustomJSProperties;

        public void RaisePostBackEvent(string eventArgument) { OnCallbackRaised(eventArgument); }

        protected virtual void OnCallbackRaised(string argument) { }

        /// <summary>Callbacks made together on the client come in one postback: the first as its event, the others listed here.</summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            string queued = Page.IsPostBack ? Page.Request.Form["__DXCALLBACKS"] : null;
            if (string.IsNullOrEmpty(queued)) return;
            foreach (string entry in queued.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] part = entry.Split(new[] { '\t' }, 2);
                if (part.Length == 2 && part[0] == UniqueID) OnCallbackRaised(part[1]);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.ClientScript.GetPostBackEventReference(this, string.Empty);
            Page.ClientScript.RegisterClientScriptBlock(typeof(ASPxWebControl), "dxClientObject", ClientLibrary, true);
            Page.ClientScript.RegisterHiddenField("__DXCALLBACKS", string.Empty);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            CustomJSPropertiesEventArgs args = new CustomJSPropertiesEventArgs();
            if (CustomJSProperties != null) CustomJSProperties(this, args);
            StringBuilder props = new StringBuilder("{");
            foreach (KeyValuePair<string, object> p in args.Properties)
                props.Append(props.Length > 1 ? "," : "").Append(Js(p.Key)).Append(":").Append(Js(Convert.ToString(p.Value)));
            props.Append("}");
            string name = string.IsNullOrEmpty(ClientInstanceName) ? ClientID : ClientInstanceName;
            writer.Write("<script type=\"text/javascript\">window[" + Js(name) + "] = dxClientObject(" + Js(UniqueID) + ", " + Js(ClientID) + ", " + props + ");</script>");
        }

        protected static string Js(string value)
        {
            return HttpUtility.JavaScriptStringEncode(value ?? string.Empty, true);
        }
    }
}
