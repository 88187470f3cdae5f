/*
 * These tests cover the results grid, the Excel export and the log grid. Two sample leads are fed
 * to the results control, and the test reads back the DataTable behind the grid to check the
 * running row index and which lead property lands in which column. It then answers the save dialog
 * with a path and reopens the written workbook with ClosedXML. The log test writes from a
 * thread-pool thread and polls until the row shows up in the log's table.
 */
using ClosedXML.Excel;
using Obsalin;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class PanelTests
    {
        /// <summary>
        /// The two leads fill different fields: the first covers both phones, the city and the
        /// rating, and the second covers the website and the state.
        /// </summary>
        static readonly Lead[] Leads =
        {
            new Lead { Name = "Nairobi Fresh Farms", Phone = "202223344", Phone2 = "0722000111", City = "Nairobi", Url = "https://www.businesslist.co.ke/company/1001/nairobi-fresh-farms", Rating = "4.5" },
            new Lead { Name = "Kisumu Builders", Website = "www.kisumubuilders.co.ke", State = "Kisumu Central", Url = "https://www.businesslist.co.ke/company/1003/kisumu-builders" }
        };

        [Fact]
        public void Results_show_each_lead_under_the_named_columns_and_export_to_xlsx() => Ui.Run(async () =>
        {
            var tool = await Ui.StartTool();
            var result = tool.Get<AxScrape>("Result");
            foreach (var lead in Leads)
                result.AddData(lead);

            var table = (DataTable)result.TableResult.DataSource;
            // RowIdx counts from 1 in insertion order, so the two leads get 1 and 2.
            Assert.Equal(new[] { 1, 2 }, table.Rows.Cast<DataRow>().Select(r => r.Field<int>("RowIdx")));
            var first = table.Rows[0];
            // Column names differ from property names: Phone goes under Tel, Phone2 under Phone,
            // City under Municipa, and below, State under Region.
            Assert.Equal(("Nairobi Fresh Farms", "202223344", "0722000111", "Nairobi", "4.5"),
                (first.Field<string>("Name"), first.Field<string>("Tel"), first.Field<string>("Phone"), first.Field<string>("Municipa"), first.Field<string>("Rating")));
            Assert.Equal(Leads[0].Url, first.Field<string>("Profile Link"));
            Assert.Equal(("www.kisumubuilders.co.ke", "Kisumu Central"), (table.Rows[1].Field<string>("Website"), table.Rows[1].Field<string>("Region")));

            var file = Path.Combine(App.PathData, "leads.xlsx");
            Ui.Answer(dialog =>
            {
                var controls = All(dialog);
                // The file name box is taken as the first control whose type is exactly ComboBox
                // and whose drop-down is editable, so derived combo boxes are skipped.
                controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                controls.OfType<Button>().First(b => b.Text == "Save").PerformClick();
            });
            // The export handler is invoked by reflection with a null sender.
            tool.Call("BtnExportToExcel_Click", null, EventArgs.Empty);

            using var book = new XLWorkbook(file);
            var rows = book.Worksheet(1).RowsUsed().ToList();
            // The sheet has a first row and then one row per lead; cells are read at the DataTable
            // column's ordinal plus one, because worksheet columns count from 1.
            Assert.Equal(3, rows.Count);
            Assert.Equal("Nairobi Fresh Farms", rows[1].Cell(table.Columns["Name"].Ordinal + 1).GetString());
            Assert.Equal("Kisumu Builders", rows[2].Cell(table.Columns["Name"].Ordinal + 1).GetString());
        });

        [Fact]
        public void A_log_line_from_a_worker_thread_lands_in_the_log_grid() => Ui.Run(async () =>
        {
            var tool = await Ui.StartTool();
            // AddLog is called off the UI thread, and the test then polls the log's table rather
            // than asserting at once, because the row may arrive later.
            await Task.Run(() => tool.AddLog("written by a worker", "(Test)"));

            var log = tool.Get<AxLog>("Log");
            await Ui.Until(() => log.DsLog.Rows.Cast<DataRow>().Any(r => r.Field<string>("Message") == "written by a worker"), "the log row");
            Assert.Equal("(Test)", log.Datas.Last().Category);
        });

        /// <summary>
        /// All walks the control tree depth first, each control before its children, so controls
        /// nested anywhere in the dialog can be searched.
        /// </summary>
        static Control[] All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c))).ToArray();
    }
}
