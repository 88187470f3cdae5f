// Stand-in for WebView2.DevTools.Dom (not served by NuGet), written from this program's calls: a DevTools
// context over the page of the WebView2 stand-in, with CSS and XPath 1.0 lookups (System.Xml.XPath over the
// AngleSharp nodes) and JS functions run by AngleSharp.Js/Jint.
using AngleSharp.Dom;
using Jint;
using Jint.Native;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.XPath;
using WebView = Microsoft.Web.WebView2.WinForms.WebView2;

namespace WebView2.DevTools.Dom
{
    public static class WebView2Extensions
    {
        /// <summary>
        /// The stub ignores ignoreHttpsErrors and builds the context at once over the stub control;
        /// the real extension passes the flag on so that HTTPS certificate errors are ignored.
        /// </summary>
        public static Task<WebView2DevToolsContext> GetDevToolsContext(this WebView view, bool ignoreHttpsErrors)
            => Task.FromResult(new WebView2DevToolsContext(view));
    }

    public class DevToolsProtocolClient
    {
        readonly CoreWebView2 _core;
        internal DevToolsProtocolClient(CoreWebView2 core) { _core = core; }
        public Task<string> SendAsync(string method) => _core.CallDevToolsProtocolMethodAsync(method, "{}");
        public Task PerformCommandAsync(string method) => SendAsync(method);
    }

    public class WebView2DevToolsContext
    {
        readonly WebView _view;

        internal WebView2DevToolsContext(WebView view)
        {
            _view = view;
            EndToEnd = new DevToolsProtocolClient(view.CoreWebView2);
        }

        public DevToolsProtocolClient EndToEnd { get; }

        public Task<List<HtmlElement>> QuerySelectorAll(string selector)
            => Task.FromResult(_view.Document.QuerySelectorAll(selector).Select(e => new HtmlElement(_view, e)).ToList());

        /// <summary>The first node the XPath expression selects, waited for up to timeout ms; throws on time-out
        /// and on an invalid expression.</summary>
        public async Task<HtmlElement> WaitForXPathAsync(string xpath, int timeout = 30000)
        {
            for (var waited = 0; ; waited += 100)
            {
                var found = _view.Document == null ? null : new DomNavigator(_view.Document).SelectSingleNode(xpath);
                if (found != null)
                    return new HtmlElement(_view, (INode)found.UnderlyingObject);
                if (waited >= timeout)
                    throw new TimeoutException($"Waiting for XPath '{xpath}' failed: timeout {timeout}ms exceeded");
                await Task.Delay(100);
            }
        }

        /// <summary>
        /// This does nothing in the stub, whereas the real context releases its DevTools connection
        /// here.
        /// </summary>
        public Task DisposeAsync() => Task.CompletedTask;
    }

    public class HtmlElement
    {
        readonly WebView _view;
        internal readonly INode Node;

        internal HtmlElement(WebView view, INode node)
        {
            _view = view;
            Node = node;
        }

        public Task<T> EvaluateFunctionAsync<T>(string script, params object[] args)
        {
            var engine = _view.Script();
            var values = args.Select(a => JsValue.FromObject(engine, a is HtmlElement e ? e.Node : a)).ToArray();
            var result = engine.Invoke(engine.Evaluate("(" + script + ")"), values).ToObject();
            return Task.FromResult(result == null ? default : (T)Convert.ChangeType(result, typeof(T)));
        }

        /// <summary>
        /// This does nothing in the stub, unlike the real method, which scrolls the element into
        /// view when it is not already visible.
        /// </summary>
        public Task ScrollIntoViewIfNeededAsync() => Task.CompletedTask;
    }

    /// <summary>XPath navigation over an AngleSharp document: elements, attributes, text and comments.</summary>
    class DomNavigator : XPathNavigator
    {
        INode _node;
        int _attribute = -1;

        public DomNavigator(INode node) { _node = node; }

        IElement Element => _node as IElement;
        IAttr Attribute => _attribute >= 0 ? Element.Attributes[_attribute] : null;

        static bool Visible(INode n) => n is IElement || n.NodeType == AngleSharp.Dom.NodeType.Text || n.NodeType == AngleSharp.Dom.NodeType.Comment;

        public override object UnderlyingObject => _node;
        public override XPathNavigator Clone() => new DomNavigator(_node) { _attribute = _attribute };
        public override XmlNameTable NameTable { get; } = new NameTable();
        public override string BaseURI => "";
        public override string NamespaceURI => "";
        public override string Prefix => "";
        public override bool IsEmptyElement => Element != null && _attribute < 0 && !_node.HasChildNodes;
        public override string LocalName => Attribute?.LocalName ?? Element?.LocalName ?? "";
        public override string Name => LocalName;
        public override string Value => Attribute?.Value ?? _node.TextContent ?? "";

        public override XPathNodeType NodeType =>
            _attribute >= 0 ? XPathNodeType.Attribute :
            _node is IDocument ? XPathNodeType.Root :
            _node is IElement ? XPathNodeType.Element :
            _node.NodeType == AngleSharp.Dom.NodeType.Comment ? System.Xml.XPath.XPathNodeType.Comment : System.Xml.XPath.XPathNodeType.Text;

        public override bool IsSamePosition(XPathNavigator other)
            => other is DomNavigator n && n._node == _node && n._attribute == _attribute;

        public override bool MoveTo(XPathNavigator other)
        {
            if (!(other is DomNavigator n)) return false;
            _node = n._node;
            _attribute = n._attribute;
            return true;
        }

        public override bool MoveToFirstAttribute() => MoveToAttribute(0);
        public override bool MoveToNextAttribute() => _attribute >= 0 && MoveToAttribute(_attribute + 1);

        bool MoveToAttribute(int index)
        {
            if (Element == null || index >= Element.Attributes.Length) return false;
            _attribute = index;
            return true;
        }

        public override bool MoveToFirstNamespace(XPathNamespaceScope scope) => false;
        public override bool MoveToNextNamespace(XPathNamespaceScope scope) => false;
        public override bool MoveToId(string id) => false;

        public override bool MoveToFirstChild() => _attribute < 0 && MoveToNode(_node.ChildNodes.FirstOrDefault(Visible));

        public override bool MoveToNext() => _attribute < 0 && MoveToSibling(n => n.NextSibling);
        public override bool MoveToPrevious() => _attribute < 0 && MoveToSibling(n => n.PreviousSibling);

        bool MoveToSibling(Func<INode, INode> step)
        {
            var n = step(_node);
            while (n != null && !Visible(n)) n = step(n);
            return MoveToNode(n);
        }

        public override bool MoveToParent()
        {
            if (_attribute >= 0)
            {
                _attribute = -1;
                return true;
            }
            return MoveToNode(_node.Parent);
        }

        bool MoveToNode(INode node)
        {
            if (node == null) return false;
            _node = node;
            return true;
        }
    }
}
