using ClosedXML.Excel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Obsalin
{
    /// <summary>A panel that shows a DataTable in a read-only grid whose columns stay when the grid is unbound.</summary>
    public class AxGridPanel : UserControl
    {
        protected readonly DataGridView Grid = new DataGridView
        {
            Dock = DockStyle.Fill,
            ReadOnly = true,
            AllowUserToAddRows = false,
            AutoGenerateColumns = false,
            RowHeadersVisible = false,
            SelectionMode = DataGridViewSelectionMode.FullRowSelect
        };

        private readonly Thread _uiThread = Thread.CurrentThread;
        private readonly SynchronizationContext _ui = SynchronizationContext.Current;

        protected AxGridPanel(DataTable table)
        {
            Table = table;
            foreach (DataColumn column in table.Columns)
                Grid.Columns.Add(new DataGridViewTextBoxColumn { Name = column.ColumnName, DataPropertyName = column.ColumnName, HeaderText = column.ColumnName });
            Grid.BindingContext = new BindingContext();
            Grid.DataSource = table;
            Controls.Add(Grid);
        }

        protected DataTable Table { get; }

        public void Translate()
        {
            foreach (DataGridViewColumn column in Grid.Columns)
                column.HeaderText = T._(column.Name);
        }

        public void Stop() => Grid.EndEdit();

        /// <summary>True on the thread that made the panel; elsewhere posts the action to that thread and returns false.</summary>
        protected bool OnUiThread(Action action)
        {
            if (Thread.CurrentThread == _uiThread)
                return true;
            _ui.Post(_ => action(), null);
            return false;
        }

        /// <summary>Binds the grid to the table again after it was unbound (Clear cache).</summary>
        protected void Rebind()
        {
            if (Grid.DataSource == Table)
                return;
            Grid.Rows.Clear();
            Grid.DataSource = Table;
        }
    }

    public class AxLogConfig
    {
        public bool IsDataTable { get; set; } = true;
    }

    /// <summary>The log panel: one row a log line (time, tool, category, message).</summary>
    public class AxLog : AxGridPanel
    {
        public AxLog() : base(new DataTable(nameof(Log)) { Columns = { { "Time", typeof(DateTime) }, "Tool", "Category", "Message" } })
        {
            Grid.Columns["Message"].Width = 600;
        }

        public DataTable DsLog => Table;

        public List<Log> Datas { get; set; } = new List<Log>();

        public AxLogConfig Cfg { get; } = new AxLogConfig();

        /// <summary>Set to true to show Datas anew.</summary>
        public bool AdaPerubahan
        {
            get => false;
            set
            {
                if (!value) return;
                Table.Rows.Clear();
                Datas.ForEach(AddRow);
            }
        }

        /// <summary>Adds a log line; callable from any thread.</summary>
        public void AddData(string tool, string message, string category, bool addToDebug)
        {
            if (!OnUiThread(() => AddData(tool, message, category, addToDebug)))
                return;
            var log = new Log { Time = DateTime.Now, Tool = tool, Category = category, Message = message };
            Datas.Add(log);
            AddRow(log);
            if (addToDebug)
                Debug.WriteLine($"{log.Time:HH:mm:ss} {tool} {category} {message}");
        }

        public void ResetDS(DataGridView grid) => grid.DataSource = null;

        private void AddRow(Log log)
        {
            Table.Rows.Add(log.Time, log.Tool, log.Category, log.Message);
            if (Grid.Rows.Count > 0)
                Grid.FirstDisplayedScrollingRowIndex = Grid.Rows.Count - 1;
        }
    }

    /// <summary>The results panel: one row a lead, under the column names that the saving code reads.</summary>
    public class AxScrape : AxGridPanel
    {
        /// <summary>The named columns, with the lead field that fills each ("column:field").</summary>
        private static readonly string[] Named =
        {
            "Name:Name", "Title", "Contact Person", "Email", "Website:Website", "Tel:Phone", "Phone:Phone2", "Mobile", "Fax",
            "Address:Address", "Municipa:City", "Region:State", "Country:Country", "Category:Category", "Category3", "Category4",
            "Category5", "Category6", "Category7", "Category8", "Category9", "Category10", "Facebook URL", "Instagram URL",
            "LinkedIn URL", "YouTube URL", "Twitter URL", "Brand", "Profile Link:Url"
        };

        private static readonly Dictionary<string, PropertyInfo> Fields = Named.Select(n => n.Split(':'))
            .Concat(typeof(Lead).GetProperties().Select(p => new[] { p.Name, p.Name }).Where(p => !Named.Any(n => n.EndsWith(":" + p[0]))))
            .ToDictionary(n => n[0], n => n.Length > 1 ? typeof(Lead).GetProperty(n[1]) : null);

        public AxScrape() : base(CreateTable())
        {
            Grid.CellDoubleClick += (s, e) =>
            {
                if (e.RowIndex >= 0)
                    OpenUrl?.Invoke(this, Grid.Rows[e.RowIndex].Cells["Profile Link"].Value.ToStr());
            };
        }

        /// <summary>Raised with a row's profile link when the row is double-clicked.</summary>
        public event EventHandler<string> OpenUrl;

        public DataGridView TableResult => Grid;

        public List<Lead> Datas { get; set; } = new List<Lead>();

        /// <summary>Set to true to show Datas anew.</summary>
        public bool AdaPerubahan
        {
            get => false;
            set
            {
                if (!value) return;
                Table.Rows.Clear();
                Rebind();
                Datas.ForEach(AddRow);
            }
        }

        public void AddData(Lead lead)
        {
            Datas.Add(lead);
            Rebind();
            AddRow(lead);
        }

        /// <summary>Asks where to save, then writes the results to that .xlsx file.</summary>
        public void ExportData(string caption)
        {
            using var dialog = new SaveFileDialog { Title = caption, Filter = "Excel|*.xlsx", FileName = "Results.xlsx" };
            if (dialog.ShowDialog(this) != DialogResult.OK)
                return;
            using var book = new XLWorkbook();
            book.Worksheets.Add(Table);
            book.SaveAs(dialog.FileName);
        }

        private static DataTable CreateTable()
        {
            var table = new DataTable("Results");
            table.Columns.Add("RowIdx", typeof(int));
            foreach (var column in Fields.Keys)
                table.Columns.Add(column);
            return table;
        }

        private void AddRow(Lead lead)
        {
            var row = Table.NewRow();
            row["RowIdx"] = Table.Rows.Count + 1;
            foreach (var field in Fields.Where(f => f.Value != null))
                row[field.Key] = field.Value.GetValue(lead)?.ToString();
            Table.Rows.Add(row);
        }
    }
}
