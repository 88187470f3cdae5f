CREATE TABLE IF NOT EXISTS AppList (Id INTEGER PRIMARY KEY AUTOINCREMENT, Account TEXT, Code TEXT, Description TEXT, Type TEXT, Tool TEXT, Count INTEGER,
    CreatedTime DATETIME, CreatedBy TEXT, UpdatedTime DATETIME, UpdatedBy TEXT, Action TEXT, Base64Url TEXT);

CREATE TABLE IF NOT EXISTS AppSession (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, Account TEXT, Tool TEXT, ToolName TEXT, BaseUrl TEXT, Query TEXT,
    Type TEXT, TypeList TEXT, ListNumber TEXT, Category TEXT, Country TEXT, Prov TEXT, City TEXT, ChannelId TEXT, IsProcessing INTEGER, IsBlock INTEGER,
    IsSaveData INTEGER, CountsOf INTEGER, UntilMark INTEGER, OnlyToday INTEGER, IsOverwrite INTEGER, LogFileName TEXT, Config TEXT, DataList INTEGER,
    ExecutedTime DATETIME, CreatedTime DATETIME, CreatedBy TEXT, UpdatedTime DATETIME, UpdatedBy TEXT, Action TEXT, Base64Url TEXT);

CREATE TABLE IF NOT EXISTS AppSessionHistory (Id INTEGER PRIMARY KEY AUTOINCREMENT, SessionId INTEGER, Name TEXT, Account TEXT, Tool TEXT, ToolName TEXT,
    BaseUrl TEXT, Query TEXT, Type TEXT, TypeList TEXT, ListNumber TEXT, Category TEXT, Country TEXT, Prov TEXT, City TEXT, ChannelId TEXT,
    IsProcessing INTEGER, IsBlock INTEGER, IsSaveData INTEGER, CountsOf INTEGER, UntilMark INTEGER, OnlyToday INTEGER, IsOverwrite INTEGER,
    LogFileName TEXT, Config TEXT, DataList INTEGER, ExecutedTime DATETIME, CreatedTime DATETIME, CreatedBy TEXT, UpdatedTime DATETIME,
    UpdatedBy TEXT, Action TEXT, Base64Url TEXT);

CREATE TABLE IF NOT EXISTS AppSessionDetail (Id INTEGER PRIMARY KEY AUTOINCREMENT, Account TEXT, Tool TEXT, SessionId INTEGER, SessionName TEXT,
    Idx INTEGER, Result TEXT, Category TEXT, ProfileName TEXT, BrandName TEXT, ContactPersonTitle TEXT, ContactPersonName TEXT, IsContactPersonMan TEXT,
    CompanyEmail TEXT, CompanyWebsite TEXT, CompanyPhone TEXT, CompanyPhone2 TEXT, CompanyMobile TEXT, CompanyFax TEXT, CompanyAddress TEXT, City TEXT,
    Province TEXT, Country TEXT, Category2 TEXT, Category3 TEXT, Category4 TEXT, Category5 TEXT, Category6 TEXT, Category7 TEXT, Category8 TEXT,
    Category9 TEXT, Category10 TEXT, Facebook TEXT, Instagram TEXT, LinkedIn TEXT, YouTube TEXT, Twitter TEXT, ResultA1 TEXT, Base64Id TEXT,
    Base64Url TEXT, StrValue1 TEXT, CreatedTime DATETIME, CreatedBy TEXT, UpdatedTime DATETIME, UpdatedBy TEXT, Action TEXT);

CREATE TABLE IF NOT EXISTS ScrapeRunning (Tool TEXT PRIMARY KEY, _idx INTEGER);

CREATE TABLE IF NOT EXISTS BusinesslistCoKe (_idx INTEGER PRIMARY KEY, Id INTEGER, RunId INTEGER, Type TEXT, Account TEXT, SessionId INTEGER,
    SessionName TEXT, Category TEXT, ProfileName TEXT, BrandName TEXT, ContactPersonTitle TEXT, ContactPersonName TEXT, IsContactPersonMan TEXT,
    CompanyEmail TEXT, CompanyWebsite TEXT, CompanyPhone TEXT, CompanyPhone2 TEXT, CompanyMobile TEXT, CompanyFax TEXT, CompanyAddress TEXT, City TEXT,
    Province TEXT, Country TEXT, Category2 TEXT, Category3 TEXT, Category4 TEXT, Category5 TEXT, Category6 TEXT, Category7 TEXT, Category8 TEXT,
    Category9 TEXT, Category10 TEXT, ColA1 TEXT, ColA2 TEXT, ResultA1 TEXT, LicenseNumber TEXT, Facebook TEXT, Instagram TEXT, LinkedIn TEXT,
    YouTube TEXT, Twitter TEXT, Base64Id TEXT, Base64Url TEXT, StrValue1 TEXT, StrValue2 TEXT, StrValue3 TEXT,
    CreatedTime DATETIME, CreatedBy TEXT, UpdatedTime DATETIME, UpdatedBy TEXT, Action TEXT);

CREATE TABLE IF NOT EXISTS IndividualSelect (ListId INTEGER, TblName TEXT, IndividualId INTEGER, PRIMARY KEY (ListId, TblName, IndividualId));

CREATE TABLE IF NOT EXISTS Organizations (_idx, Account, ListId, SessionUrl, CompanyEmail, Id, Description, Category, CompanyWebsite, CompanyAddress,
    CompanyTwitter, CompanyLinkedIn, CountryCode, Phone, OwnerName, OwnerPhone, Owner, Managers, TemplateId, ListOwner, ListManager, ThreadId,
    ThreadStatus, ThreadCampaignId, CampaignId, CampaignStatus, CampaignMedia, CampaignContacted, CampaignReplied, StatusA, StatusB, StatusC, StatusD,
    Reminders, Profession, SalesPotential, NextVisitStatus, NextVisit, NextVisitReminder, NextSampleStatus, NextSample, CreatedBy, CreatedTime,
    UpdatedBy, UpdatedTime, NextSampleReminder, Base64Id, Base64Url, StrValue1, StrValue2, StrValue3, StrValue4, StrValue5, Tool);

CREATE TABLE IF NOT EXISTS Individuals (_idx, Account, ListId, SessionUrl, IndustryId, CompanyEmail, Id, Salutation, FirstName, Title, Category,
    CategoryNumber, CompanyWebsite, Nationality, Mobile, Phone, CompanyFax, CompanyAddress, StaffId, NumEmployees, CompanyFacebook, CompanyInstagram,
    CompanyLinkedIn, CompanyYouTube, CompanyTwitter, Place, CountryCode, BrandName, FirstContactedDate, ListOwner, ListManager, CompanyOwner, CompanyDM,
    CompanyManagers, TemplateUrl, ParseStatus, ThreadId, ThreadStatus, ThreadMultiId, ThreadCampaignId, CampaignId, CampaignName, CampaignMedia,
    CampaignContacted, CampaignReplied, StatusA, StatusB, StatusC, StatusD, Reminders, Profession, SalesPotential, NextVisitStatus, NextVisit,
    NextVisitReminder, NextSampleStatus, NextSample, CreatedBy, CreatedTime, UpdatedBy, UpdatedTime, NextSampleReminder, Base64Id, Base64Url,
    StrValue1, StrValue2, StrValue3, StrValue4, StrValue5, Tool);
