/*
 * Plain data holders with no behaviour. Lead carries one business. The results panel in Panels.cs
 * turns Lead's properties into grid columns by reflection. LeadTarget, Log and the category-list
 * classes carry a target page, a log line and a site's categories.
 */
using System;
using System.Collections.Generic;

namespace Obsalin
{
    /// <summary>
    /// Each public property becomes a results column. Those listed in AxScrape's Named array appear
    /// under that column's name, such as Phone as Tel, City as Municipa and Url as Profile Link.
    /// The rest, such as Id, Progres or Photo, appear under their own name. A new property named
    /// like an existing column, such as Title or Email, makes the panel's ToDictionary throw a
    /// duplicate-key error.
    /// </summary>
    public class Lead
    {
        public int Id { get; set; }
        public string ExtId { get; set; }
        public string Url { get; set; }
        public string Name { get; set; }
        public int Progres { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string Category { get; set; }
        public string Phone { get; set; }
        public string Phone2 { get; set; }
        public string Website { get; set; }
        public string Photo { get; set; }
        public string Reviews { get; set; }
        public string Rating { get; set; }
        /// <summary>
        /// Values are held as text. AddRow copies each property through ToString, so the grid
        /// parses no numbers.
        /// </summary>
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string Location { get; set; }
        public string OpenHours { get; set; }
    }

    public class LeadTarget
    {
        public int Id { get; set; }
        public string ExtId { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
    }

    public class Log
    {
        /// <summary>
        /// AxLog stamps this with DateTime.Now, so it is local time; the log table's Time column is
        /// typed DateTime.
        /// </summary>
        public DateTime Time { get; set; }
        public string Tool { get; set; }
        public string Category { get; set; }
        public string Message { get; set; }
    }

    public class OlxUserData
    {
    }

    public class Pluginsetting
    {
        public string Kd { get; set; }
    }

    public class ObsalinEventArgs : EventArgs
    {
        public string Url { get; set; }
    }

    /// <summary>A site of the category data list (Content\DataLists\Scrape).</summary>
    public class JsSite
    {
        public string CompanyUrl { get; set; }
        public List<CatData> CatData { get; set; }
    }

    public class CatData
    {
        public string category { get; set; }
        public string numCategory { get; set; }
    }
}
