using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using HtmlElement = WebView2.DevTools.Dom.HtmlElement;
using WebView2.DevTools.Dom;

namespace Obsalin
{
    public enum TNSelAction { Select }

    public static class ObsalinExtensions
    {
        public static string TrimEx(this string value) => (value ?? "").Trim();

        public static string ToStr(this object value) => value?.ToString() ?? "";

        public static int ToInt(this object value) => int.TryParse(value.ToStr(), out var number) ? number : 0;

        public static byte ToByte(this bool value) => (byte)(value ? 1 : 0);

        /// <summary>JSON of the value; a DataRow gives its columns and values.</summary>
        public static string ToJson(this object value)
        {
            if (value is DataRow row)
                value = row.Table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => row[c]);
            return JsonConvert.SerializeObject(value);
        }

        public static string ToBase64(this object owner, string value) => Convert.ToBase64String(Encoding.UTF8.GetBytes(value ?? ""));

        public static string ToBase64Url(this object value)
            => Convert.ToBase64String(Encoding.UTF8.GetBytes(value.ToJson())).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        public static dynamic AsDynamic(this object value) => JsonConvert.DeserializeObject<ExpandoObject>(value.ToJson());

        public static TResult ToObj<TResult>(this object value) => JsonConvert.DeserializeObject<TResult>(value.ToJson());

        /// <summary>The full path of a path relative to the program's folder, with '\' read as the folder separator.</summary>
        public static string GetFullPathOf(this string relativePath)
            => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relativePath.Replace('\\', Path.DirectorySeparatorChar));

        /// <summary>A lead without a contact person is a company.</summary>
        public static bool IsCompany(this BusinesslistCoKe lead) => string.IsNullOrEmpty(lead.ContactPersonName);

        public static object RowIdx(this DataGridView grid, int row) => grid.Rows[row].Cells["RowIdx"].Value;

        public static void FillWithEmptyData(this DataGridView grid, int rows, int columns)
        {
            for (var i = grid.Columns.Count; i < columns; i++)
                grid.Columns.Add("Column" + i, "");
            for (var i = 0; i < rows; i++)
                grid.Rows.Add();
        }

        /// <summary>Empties the box; its Tag keeps the value that was picked, for SetDataSource to pick again.</summary>
        public static void ClearItems(this ComboBox combo)
        {
            combo.Tag = combo.SelectedValue ?? combo.Tag;
            combo.DataSource = null;
            combo.Items.Clear();
        }

        public static void SetDataSource(this ComboBox combo, string[] values, string[] texts)
        {
            combo.DisplayMember = "Value";
            combo.ValueMember = "Key";
            combo.DataSource = values.Select((v, i) => new KeyValuePair<string, string>(v, texts[i])).ToList();
            combo.SelectedIndex = Math.Max(0, Array.IndexOf(values, combo.Tag.ToStr()));
            combo.Tag = combo.SelectedValue;
        }

        /// <summary>Empties the tree with no node selected, so that the nodes added next select none by themselves.</summary>
        public static void ClearNodes(this TreeView tree)
        {
            tree.SelectedNode = null;
            tree.Nodes.Clear();
        }

        public static void CreateControl(this TreeView tree, ref TreeNode node, string text, string value)
        {
            node.Text = text;
            node.Name = value;
            tree.Nodes.Add(node);
        }

        public static void SetSelectedNode(this TreeView tree, TreeNode node, TNSelAction action)
            => tree.SelectedNode = tree.Nodes.Find(node.Name, true).FirstOrDefault();

        public static void SetSelectedNodeByIndex(this TreeView tree, int index) => tree.SelectedNode = tree.Nodes[index];
    }
}

namespace Obsalin.Shared.MyExtensions
{
    public static class DevToolsExtensions
    {
        /// <summary>The first element the XPath expression finds now, or null (also for an invalid expression).</summary>
        public static Task<HtmlElement> FindElementSafe(this WebView2DevToolsContext driver, string xpath, bool ignoreErrors)
            => driver.WaitElementSafe(xpath, ignoreErrors, 0);

        /// <summary>The first element the XPath expression finds within timeout ms, or null.</summary>
        public static async Task<HtmlElement> WaitElementSafe(this WebView2DevToolsContext driver, string xpath, bool ignoreErrors, int timeout)
        {
            try
            {
                return await driver.WaitForXPathAsync(xpath, timeout);
            }
            catch (Exception) when (ignoreErrors)
            {
                return null;
            }
        }
    }
}
