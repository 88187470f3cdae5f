/*
 * Holds the mutable state of one scraping session: identity, search options, paging and scroll
 * position, processing flags, collected targets, results, logs and insert/update/ignore counters.
 * The constructor gives every list an empty instance and sets defaults, so callers can add to
 * Targets, Results and Logs without null checks until a setter replaces a list. SetData swaps in
 * new result and log lists and stamps LastUpdate. The form's settings timer calls it just before
 * saving the session.
 */
using System;
using System.Collections.Generic;

namespace Obsalin
{
	public class AppSession
	{
		private string _code;

		private string _name;

		private string _lastProcess;

		private string _searchKeyword;

		private string _category;

		/// <summary>
		/// Cap on the targets the list pass collects. ScrapeList stops adding once Targets.Count
		/// reaches it, so a value of 0 or below adds none.
		/// </summary>
		private int _targetLimit;

		private bool _isDebug;

		private bool _isLoadImage;

		private int _page;

		private int _scrollKe;

		private bool _isProcessing;

		private bool _isStopScroll;

		private AppSettings _cfg;

		/// <summary>
		/// Kept across runs: the form treats a non-empty list at load as a session that was left
		/// unfinished.
		/// </summary>
		private List<LeadTarget> _targets;

		private List<Lead> _results;

		private List<Log> _logs;

		private List<string> _listIds;

		private List<string> _listIdsStr;

		private int _jmlInsert;

		private int _jmlUpdate;

		private int _jmlIgnored;

		/// <summary>
		/// UTC time of the last bulk change; only the constructor and SetData write it, and the
		/// other setters leave it alone.
		/// </summary>
		private DateTime _lastUpdate;

		private int _id;

		/// <summary>
		/// Numeric id of the tree node picked as the save destination, written by
		/// SaveToList_AfterSelect.
		/// </summary>
		private int _dataList;

		private string _config;

		private bool _isBlock;

		private object _additionalData;

		private string _openingUrl;

		public string Code
		{
			get { return _code; }
			set { _code = value; }
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public string LastProcess
		{
			get { return _lastProcess; }
			set { _lastProcess = value; }
		}

		public string SearchKeyword
		{
			get { return _searchKeyword; }
			set { _searchKeyword = value; }
		}

		public string Category
		{
			get { return _category; }
			set { _category = value; }
		}

		public int TargetLimit
		{
			get { return _targetLimit; }
			set { _targetLimit = value; }
		}

		public bool IsDebug
		{
			get { return _isDebug; }
			set { _isDebug = value; }
		}

		public bool IsLoadImage
		{
			get { return _isLoadImage; }
			set { _isLoadImage = value; }
		}

		public int Page
		{
			get { return _page; }
			set { _page = value; }
		}

		public int ScrollKe
		{
			get { return _scrollKe; }
			set { _scrollKe = value; }
		}

		public bool IsProcessing
		{
			get { return _isProcessing; }
			set { _isProcessing = value; }
		}

		public bool IsStopScroll
		{
			get { return _isStopScroll; }
			set { _isStopScroll = value; }
		}

		public AppSettings Cfg
		{
			get { return _cfg; }
			set { _cfg = value; }
		}

		public List<LeadTarget> Targets
		{
			get { return _targets; }
			set { _targets = value; }
		}

		public List<Lead> Results
		{
			get { return _results; }
			set { _results = value; }
		}

		public List<Log> Logs
		{
			get { return _logs; }
			set { _logs = value; }
		}

		public List<string> ListIds
		{
			get { return _listIds; }
			set { _listIds = value; }
		}

		public List<string> ListIdsStr
		{
			get { return _listIdsStr; }
			set { _listIdsStr = value; }
		}

		public int JmlInsert
		{
			get { return _jmlInsert; }
			set { _jmlInsert = value; }
		}

		public int JmlUpdate
		{
			get { return _jmlUpdate; }
			set { _jmlUpdate = value; }
		}

		public int JmlIgnored
		{
			get { return _jmlIgnored; }
			set { _jmlIgnored = value; }
		}

		public DateTime LastUpdate
		{
			get { return _lastUpdate; }
			set { _lastUpdate = value; }
		}

		public int Id
		{
			get { return _id; }
			set { _id = value; }
		}

		public int DataList
		{
			get { return _dataList; }
			set { _dataList = value; }
		}

		public string Config
		{
			get { return _config; }
			set { _config = value; }
		}

		public bool IsBlock
		{
			get { return _isBlock; }
			set { _isBlock = value; }
		}

		public object AdditionalData
		{
			get { return _additionalData; }
			set { _additionalData = value; }
		}

		public string OpeningUrl
		{
			get { return _openingUrl; }
			set { _openingUrl = value; }
		}

		/// <summary>
		/// Only code, name and cfg come from the caller. Id, DataList, Config, IsBlock,
		/// AdditionalData and OpeningUrl keep their type defaults (0, null or false).
		/// </summary>
		public AppSession(string code, string name, AppSettings cfg)
		{
			Code = code;
			Name = name;
			LastProcess = "";
			SearchKeyword = "";
			Category = "";
			// A new session collects at most 10 targets per list pass unless changed.
			TargetLimit = 10;
			IsDebug = false;
			IsLoadImage = false;
			Page = 1;
			ScrollKe = 1;
			IsProcessing = false;
			IsStopScroll = false;
			Cfg = cfg;
			Targets = new List<LeadTarget>();
			Results = new List<Lead>();
			Logs = new List<Log>();
			ListIds = new List<string>();
			ListIdsStr = new List<string>();
			JmlInsert = 0;
			JmlUpdate = 0;
			JmlIgnored = 0;
			LastUpdate = DateTime.UtcNow;
		}

		/// <summary>
		/// Stores the given lists by reference rather than copying them, so later changes to those
		/// lists show through the session. A null argument is stored as it is.
		/// </summary>
		public void SetData(List<Lead> results, List<Log> logs)
		{
			Results = results;
			Logs = logs;
			LastUpdate = DateTime.UtcNow;
		}

		/// <summary>
		/// The URL a run opens: the browser's opening URL, stored at start.
		/// </summary>
		public string GetOpeningUrl()
		{
			// Returns null until the form assigns OpeningUrl, since the constructor never sets it.
			return OpeningUrl;
		}
	}
}
