/*
 * NPoco access to a local SQLite file, plus the row classes mapped onto its tables. The first
 * DataContext made for a connection string runs schema.sql, so the tables exist before any query.
 * The helpers wrap NPoco's fetch and execute calls with a plain argument list. StoredRow holds the
 * identity and audit columns shared by lists, sessions and lead rows. LeadRow adds the contact and
 * category columns that both the run detail table and the tool's result table store.
 */
using Mono.Data.Sqlite;
using NPoco;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Obsalin
{
    /// <summary>The local SQLite database named in App.config's connectionStrings; its tables come from schema.sql on first use.</summary>
    public class DataContext : Database
    {
        /// <summary>
        /// Kept in memory only, so schema.sql runs again against the existing file on each program
        /// start, once per connection string; the lock stops two contexts created at the same
        /// moment from both running it.
        /// </summary>
        private static readonly HashSet<string> Created = new HashSet<string>();

        public DataContext(string name) : base(LocalConnectionString(name), NPoco.DatabaseType.SQLite, SqliteFactory.Instance)
        {
            lock (Created)
            {
                if (Created.Add(ConnectionString))
                    Execute(File.ReadAllText("schema.sql".GetFullPathOf()));
            }
        }

        private static string LocalConnectionString(string name)
        {
            Directory.CreateDirectory(App.PathData);
            // The connection string's |DataDirectory| token becomes the data folder, which ends in
            // a separator, so "Data Source=|DataDirectory|local.db" points at Data\local.db. A
            // name missing from the config gives null, and the call throws.
            return ConfigurationManager.ConnectionStrings[name].ConnectionString.Replace("|DataDirectory|", App.PathData);
        }

        /// <summary>
        /// Passes the args on as one array, with no cancellation.
        /// </summary>
        public Task<List<T>> FetchAsync<T>(string sql, params object[] args) => base.FetchAsync<T>(sql, args, default(CancellationToken));

        public Task<int> ExecuteAsync(string sql, params object[] args) => base.ExecuteAsync(sql, args, default(CancellationToken));

        /// <summary>
        /// Returns default (null for classes) when the query gives no row.
        /// </summary>
        public T FetchFirst<T>(string sql, params object[] args) => Fetch<T>(sql, args).FirstOrDefault();

        public async Task<T> FetchFirstAsync<T>(string sql, params object[] args) => (await FetchAsync<T>(sql, args)).FirstOrDefault();

        /// <summary>The first column of the first row the statement returns, as int; else the count of rows it changed.</summary>
        public async Task<object> ExecuteReturnAsync(string sql, params object[] args)
        {
            // Holding the shared connection keeps it open for the command and reader; the finally
            // releases it even when the command throws.
            OpenSharedConnection();
            try
            {
                using var cmd = CreateCommand(Connection, CommandType.Text, sql, args);
                using var reader = cmd.ExecuteReader();
                // A statement whose first row starts with 42 yields 42; an UPDATE that returns no
                // row yields the number of rows it changed, e.g. 3.
                return reader.Read() ? Convert.ToInt32(reader[0]) : reader.RecordsAffected;
            }
            finally
            {
                CloseSharedConnection();
            }
        }

        /// <summary>Inserts the row, or replaces the row with the same primary key.</summary>
        public async Task InsertOrUpdateAsync<T>(T poco)
        {
            // NPoco's IsNew decides from the primary key whether the row is inserted or updated.
            if (IsNew(poco))
                await InsertAsync(poco);
            else
                await UpdateAsync(poco);
        }
    }

    /// <summary>Columns that every stored row has.</summary>
    public abstract class StoredRow
    {
        /// <summary>
        /// The key NPoco uses for the tables that declare PrimaryKey("Id").
        /// </summary>
        public int Id { get; set; }
        public string Account { get; set; }
        public DateTime CreatedTime { get; set; }
        public string CreatedBy { get; set; }
        public DateTime UpdatedTime { get; set; }
        public string UpdatedBy { get; set; }
        public string Action { get; set; }
        public string Base64Url { get; set; }
    }

    [TableName(nameof(AppList)), PrimaryKey("Id")]
    public class AppList : StoredRow
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public string Tool { get; set; }
        public int Count { get; set; }
        /// <summary>
        /// ResultColumn values are filled when a query selects them but are left out of inserts and
        /// updates, so these two come only from queries.
        /// </summary>
        [ResultColumn] public string RootText { get; set; }
        [ResultColumn] public int RootValue { get; set; }
    }

    /// <summary>
    /// Maps only these two columns and declares no primary key attribute.
    /// </summary>
    [TableName(nameof(IndividualSelect))]
    public class IndividualSelect
    {
        public int RootValue { get; set; }
        public string RootText { get; set; }
    }

    [TableName(nameof(AppSessionHistory)), PrimaryKey("Id")]
    public class AppSessionHistory
    {
        public int Id { get; set; }
    }

    /// <summary>A result row of a run, as kept per session and per tool.</summary>
    public abstract class LeadRow : StoredRow
    {
        public int SessionId { get; set; }
        public string SessionName { get; set; }
        public string Category { get; set; }
        public string ProfileName { get; set; }
        public string BrandName { get; set; }
        public string ContactPersonTitle { get; set; }
        /// <summary>
        /// IsCompany reads a null or empty ContactPersonName as a company.
        /// </summary>
        public string ContactPersonName { get; set; }
        public string IsContactPersonMan { get; set; }
        public string CompanyEmail { get; set; }
        public string CompanyWebsite { get; set; }
        public string CompanyPhone { get; set; }
        public string CompanyPhone2 { get; set; }
        public string CompanyMobile { get; set; }
        public string CompanyFax { get; set; }
        public string CompanyAddress { get; set; }
        public string City { get; set; }
        public string Province { get; set; }
        public string Country { get; set; }
        public string Category2 { get; set; }
        public string Category3 { get; set; }
        public string Category4 { get; set; }
        public string Category5 { get; set; }
        public string Category6 { get; set; }
        public string Category7 { get; set; }
        public string Category8 { get; set; }
        public string Category9 { get; set; }
        public string Category10 { get; set; }
        public string Facebook { get; set; }
        public string Instagram { get; set; }
        public string LinkedIn { get; set; }
        public string YouTube { get; set; }
        public string Twitter { get; set; }
        public string ResultA1 { get; set; }
        public string Base64Id { get; set; }
        public string StrValue1 { get; set; }
    }

    [TableName(nameof(AppSessionDetail)), PrimaryKey("Id")]
    public class AppSessionDetail : LeadRow
    {
        public string Tool { get; set; }
        public int Idx { get; set; }
        public string Result { get; set; }
    }

    /// <summary>
    /// AutoIncrement is off, so the caller sets _idx before inserting; the database does not number
    /// these rows.
    /// </summary>
    [TableName(nameof(BusinesslistCoKe)), PrimaryKey("_idx", AutoIncrement = false)]
    public class BusinesslistCoKe : LeadRow
    {
        public int _idx { get; set; }
        public int RunId { get; set; }
        public string Type { get; set; }
        public string ColA1 { get; set; }
        public string ColA2 { get; set; }
        public string LicenseNumber { get; set; }
        public string StrValue2 { get; set; }
        public string StrValue3 { get; set; }
    }
}

namespace Obsalin.Shared.ObsalinModels
{
    /// <summary>A run as saved in localDB (table AppSession; the flags are bytes).</summary>
    [TableName(nameof(AppSession)), PrimaryKey("Id")]
    public class AppSession : StoredRow
    {
        public string Name { get; set; }
        public string Tool { get; set; }
        public string ToolName { get; set; }
        public string BaseUrl { get; set; }
        public string Query { get; set; }
        public string Type { get; set; }
        public string TypeList { get; set; }
        public string ListNumber { get; set; }
        public string Category { get; set; }
        public string Country { get; set; }
        public string Prov { get; set; }
        public string City { get; set; }
        public string ChannelId { get; set; }
        /// <summary>
        /// The flags are bytes, 1 or 0, in the form ToByte makes from a bool.
        /// </summary>
        public byte IsProcessing { get; set; }
        public byte IsBlock { get; set; }
        public byte IsSaveData { get; set; }
        public byte CountsOf { get; set; }
        public int UntilMark { get; set; }
        public byte OnlyToday { get; set; }
        public byte IsOverwrite { get; set; }
        public string LogFileName { get; set; }
        public string Config { get; set; }
        public int DataList { get; set; }
        public DateTime ExecutedTime { get; set; }
    }
}
