// Stand-in of the host platform for this project: the GUI controls (OzGPC_*) as a tree in memory.
// The host steps are Click, PostClientAction and Render (indented text: type, ID, text or value).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ozeki
{
    public enum OzListItemType
    {
        Vertical,
        Horizontal,
        Table
    }

    public enum OzOrientation
    {
        Horizontal,
        Vertical
    }

    public enum OzFontWeight
    {
        Normal,
        Light,
        Bold
    }

    public enum OzScriptType
    {
        OnClickAndReturnFalse
    }

    public enum OzDialogType
    {
        Info,
        Error
    }

    public class OzColor
    {
        public static readonly OzColor Gray = new OzColor("#808080");

        public OzColor(string html)
        {
            Html = html;
        }

        public string Html { get; private set; }
    }

    public static class OzColorTranslator
    {
        public static OzColor FromHtml(string html)
        {
            return new OzColor(html);
        }
    }

    public class OzCSS
    {
        public readonly OzCSSBox Box = new OzCSSBox();
        public readonly OzCSSText Text = new OzCSSText();
        public readonly OzCSSColor Color = new OzCSSColor();
    }

    public class OzCSSBox
    {
        public string Width { get; set; }
        public string Height { get; set; }
        public string Margin { get; set; }
        public string MarginTop { get; set; }
        public string MarginBottom { get; set; }
        public string MarginLeft { get; set; }
        public string Padding { get; set; }
        public string Flex { get; set; }
    }

    public class OzCSSText
    {
        public string FontSize { get; set; }
        public OzFontWeight FontWeight { get; set; }
    }

    public class OzCSSColor
    {
        public OzColor Color { get; set; }
    }

    public class OzJSFunction
    {
        public OzJSFunction(string code)
        {
            Code = code;
        }

        public string Code { get; private set; }
    }

    public class OzJSEvent
    {
        public OzJSFunction Function { get; set; }
    }

    public class OzJSScript
    {
        public OzJSEvent OnClick { get; private set; }

        public void InitScript(OzScriptType type)
        {
            OnClick = new OzJSEvent();
        }
    }

    public class OzJS
    {
        public readonly OzJSScript Script = new OzJSScript();

        public event EventHandler<OzAjaxUpdateArgs> OnClick;

        internal void CallOnClick(object sender, OzAjaxUpdateArgs args)
        {
            OnClick.Raise(sender, args);
        }
    }

    /// <summary>
    /// The response records the scripts the browser is told to run.
    /// </summary>
    public class OzAjaxResponse
    {
        public readonly List<string> Scripts = new List<string>();

        public void ExecuteInCurrentResponse(string script)
        {
            Scripts.Add(script);
        }
    }

    public class OzAjaxUpdateArgs : EventArgs
    {
        public readonly OzAjaxResponse Response = new OzAjaxResponse();
    }

    public class OzHtmlHead
    {
        public OzHtmlHead(string file)
        {
            File = file;
        }

        public string File { get; private set; }
    }

    public class OzHtmlHead_CSS : OzHtmlHead
    {
        public OzHtmlHead_CSS(string file) : base(file)
        {
        }
    }

    public class OzHtmlHead_Script : OzHtmlHead
    {
        public OzHtmlHead_Script(string file) : base(file)
        {
        }
    }

    public class OzGPC : IDisposable
    {
        private static int _lastID;

        protected readonly object SYNC = new object();

        public OzGPC()
        {
            ID = "gpc" + System.Threading.Interlocked.Increment(ref _lastID);
        }

        public string ID { get; set; }
        public string Class { get; set; } = "";
        public readonly OzCSS CSS = new OzCSS();
        public readonly OzJS JS = new OzJS();
        public bool IsDisposed { get; private set; }

        public void AddClass(string name)
        {
            Class = (Class + " " + name).Trim();
        }

        /// <summary>
        /// Sends the CSS to the browser; the stand-in keeps it on the control.
        /// </summary>
        public void CSSUpdate()
        {
        }

        /// <summary>
        /// Sends the control again to the browser; the stand-in's tree is always current.
        /// </summary>
        public void Refresh()
        {
        }

        public virtual IEnumerable<OzGPC> Children => Enumerable.Empty<OzGPC>();

        protected virtual string RenderText => null;

        public IEnumerable<OzGPC> Descendants()
        {
            foreach (var child in Children)
            {
                yield return child;
                foreach (var descendant in child.Descendants())
                {
                    yield return descendant;
                }
            }
        }

        public virtual void IndexB(OzHttpRequestParams r)
        {
            foreach (var child in Children.ToArray())
            {
                child.IndexB(r);
            }
        }

        public virtual void OnClientActionReceived(OzHttpRequestParams request)
        {
        }

        protected virtual List<OzHtmlHead> HeadElements()
        {
            return new List<OzHtmlHead>();
        }

        /// <summary>
        /// Host step: the head elements the page loads for this control.
        /// </summary>
        public List<OzHtmlHead> GetHeadElements()
        {
            return HeadElements();
        }

        /// <summary>
        /// Host step: a click in the browser.
        /// </summary>
        public OzAjaxUpdateArgs Click()
        {
            var args = new OzAjaxUpdateArgs();
            JS.CallOnClick(this, args);
            return args;
        }

        /// <summary>
        /// Host step: a posted client action sets the inputs by element ID, then reaches the control.
        /// </summary>
        public void PostClientAction(OzHttpSession session, Dictionary<string, string> fields)
        {
            foreach (var input in Descendants().OfType<IOzPostedInput>())
            {
                if (fields.TryGetValue(((OzGPC)input).ID, out var value))
                {
                    input.SetPostedValue(value);
                }
            }

            OnClientActionReceived(new OzHttpRequestParams(session, fields));
        }

        public string Render()
        {
            var text = new StringBuilder();
            render(text, 0);
            return text.ToString();
        }

        private void render(StringBuilder text, int depth)
        {
            text.Append(new string(' ', depth * 2)).Append(GetType().Name).Append(" #").Append(ID);
            if (RenderText != null)
            {
                text.Append(" \"").Append(RenderText).Append('"');
            }

            text.AppendLine();
            foreach (var child in Children)
            {
                child.render(text, depth + 1);
            }
        }

        public virtual void Dispose()
        {
            IsDisposed = true;
        }
    }

    public class OzGPC_Container : OzGPC
    {
        public OzGPC Content { get; set; }

        public override IEnumerable<OzGPC> Children => Content == null ? Enumerable.Empty<OzGPC>() : new[] { Content };
    }

    public class OzGPC_List : OzGPC
    {
        private readonly List<OzGPC> _items = new List<OzGPC>();

        public OzListItemType Orientation { get; set; }
        public string ItemDistance { get; set; }

        public override IEnumerable<OzGPC> Children => _items;

        public void Add(OzGPC item)
        {
            _items.Add(item);
        }

        public void AddItems(params OzGPC[] items)
        {
            _items.AddRange(items);
        }

        public OzGPC_Label Add_Label(string text)
        {
            var label = new OzGPC_Label(text);
            Add(label);
            return label;
        }

        public OzGPC_Button Add_Button(string text)
        {
            var button = new OzGPC_Button(text);
            Add(button);
            return button;
        }
    }

    public class OzGPC_Label : OzGPC
    {
        public OzGPC_Label(string text, string fontSize = null, bool bold = false)
        {
            Text = text;
            CSS.Text.FontSize = fontSize;
            CSS.Text.FontWeight = bold ? OzFontWeight.Bold : OzFontWeight.Normal;
        }

        public string Text { get; set; }

        protected override string RenderText => Text;
    }

    public class OzGPC_PasswordLabel : OzGPC_Label
    {
        public OzGPC_PasswordLabel(string password) : base(new string('*', (password ?? "").Length))
        {
        }
    }

    public class OzGPC_SectionTitle : OzGPC_Label
    {
        public OzGPC_SectionTitle(string text) : base(text)
        {
        }
    }

    public class OzGPC_Image : OzGPC
    {
        public OzGPC_Image(string source)
        {
            Source = source;
        }

        public string Source { get; private set; }

        protected override string RenderText => Source;

        public static OzGPC CreateIconWithName(string icon, string name)
        {
            var list = new OzGPC_List { Orientation = OzListItemType.Horizontal };
            list.AddItems(new OzGPC_Image(icon), new OzGPC_Label(name));
            return list;
        }
    }

    public class OzGPC_Button : OzGPC
    {
        public OzGPC_Button(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        protected override string RenderText => Text;
    }

    public class OzGPC_Button_Url : OzGPC_Button
    {
        public OzGPC_Button_Url(string url, string text) : base(text)
        {
            Url = url;
        }

        public string Url { get; private set; }
    }

    internal interface IOzPostedInput
    {
        void SetPostedValue(string value);
    }

    public class OzGPC_Input<T> : OzGPC, IOzPostedInput
    {
        public T Value { get; set; }

        protected override string RenderText => Convert.ToString(Value);

        void IOzPostedInput.SetPostedValue(string value)
        {
            Value = (T)Convert.ChangeType(value, typeof(T));
        }
    }

    public class OzGPC_TextBox : OzGPC_Input<string>
    {
        public OzGPC_TextBox(string name, string value)
        {
            Value = value;
        }
    }

    public class OzGPC_PasswordBox : OzGPC_TextBox
    {
        public OzGPC_PasswordBox(string name, string value) : base(name, value)
        {
        }
    }

    public class OzGPC_TextArea : OzGPC_Input<string>
    {
    }

    public class OzGPC_CheckBox : OzGPC_Input<bool>
    {
    }

    public class OzGPC_HtmlInclude : OzGPC
    {
        private readonly string _html;
        private readonly OzGPC _included;

        public OzGPC_HtmlInclude(string html)
        {
            _html = string.Join(" ", html.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
        }

        public OzGPC_HtmlInclude(OzGPC included)
        {
            _included = included;
        }

        public override IEnumerable<OzGPC> Children => _included == null ? Enumerable.Empty<OzGPC>() : new[] { _included };

        protected override string RenderText => _html;
    }

    public class OzGPC_TabControl : OzGPC_List
    {
        public void AddTab(OzGPC header, OzGPC content)
        {
            var tab = new OzGPC_List();
            tab.AddItems(header, content);
            Add(tab);
        }
    }

    /// <summary>
    /// A dialog shows a message at the control it is anchored to.
    /// </summary>
    public class OzGPC_ListDialog : OzGPC_Label
    {
        private OzGPC_ListDialog(OzDialogType type, string message) : base(type + ": " + message)
        {
        }

        public static void ShowMessage(OzGPC_List anchor, OzDialogType type, string message)
        {
            anchor.Add(new OzGPC_ListDialog(type, message));
        }
    }

    /// <summary>
    /// Shows the entries of a log source.
    /// </summary>
    public class OzGPC_Logviewer : OzGPC
    {
        private readonly OzLogSource _source;

        public OzGPC_Logviewer(OzLogSource source)
        {
            _source = source;
        }

        public override IEnumerable<OzGPC> Children
        {
            get
            {
                lock (_source.Entries)
                {
                    return _source.Entries.Select(e => new OzGPC_Label(e)).ToList();
                }
            }
        }
    }

    /// <summary>
    /// The grid of an item manager: its title, action buttons and one row per item that passes
    /// the filters.
    /// </summary>
    public class OzGPC_Grid<T> : OzGPC where T : OzEntity
    {
        private readonly OzItemManager<T> _manager;

        public OzGPC_Grid(OzItemManager<T> manager)
        {
            _manager = manager;
        }

        public readonly OzGridDisplay Display = new OzGridDisplay();
        public readonly List<OzGPC> ActionsButtons = new List<OzGPC>();
        public readonly OzGridFilterManager<T> FilterManager = new OzGridFilterManager<T>();

        public IEnumerable<T> Rows => _manager.Items.Where(i => FilterManager.Filter.All(f => f(i)));

        /// <summary>
        /// Host step: a click on the row of that ID, for a request. Where an app's sitemap holds a
        /// details page for the entity type, the browser opens its link; else the row shows the
        /// parts' own details control for the type, or the platform's.
        /// </summary>
        public OzGPC OpenRow(string id, OzHttpRequestParams request)
        {
            var item = Rows.First(r => r.ID == id);
            var page = OzSiteMap.Instance.Descendants().FirstOrDefault(n => n.FindEntity != null && n.Name == typeof(T).Name);
            if (page != null)
            {
                var app = page.SelfAndAncestors().First(n => n.Prefix != null);
                var link = "/" + OzHttpUtility.UrlEncode(app.Prefix) + "/?a=" + OzHttpUtility.UrlEncode(page.Name) + "&id=" + id;
                return OzSiteMap.Instance.Open(link, request.Session);
            }

            var details = OzPartTypes.Find("OzGPC_{0}Details", typeof(T)) ?? typeof(OzGPC_EntityDetails);
            return (OzGPC)Activator.CreateInstance(details, request, item);
        }

        public override IEnumerable<OzGPC> Children
        {
            get
            {
                var children = new List<OzGPC> { new OzGPC_Label(Display.TitleLabel) };
                children.AddRange(ActionsButtons);
                children.AddRange(Rows.Select(r => new OzGPC_Label(r.ToString())));
                return children;
            }
        }
    }

    public class OzGridDisplay
    {
        public string TitleLabel { get; private set; }

        public void SetTitleLabel(string title)
        {
            TitleLabel = title;
        }
    }

    public class OzGridFilterManager<T>
    {
        public readonly List<Func<T, bool>> Filter = new List<Func<T, bool>>();
    }

    public class OzGPC_GWF<T> : OzGPC_Container where T : OzEntity
    {
        public OzGPC_GWF(OzItemManager<T> manager, OzEntityDescription desc, OzListItemType type)
        {
            Grid = new OzGPC_Grid<T>(manager);
            Grid.Display.SetTitleLabel(desc.NiceTypeName);
            Content = Grid;
        }

        public OzGPC_Grid<T> Grid { get; private set; }
    }
}
