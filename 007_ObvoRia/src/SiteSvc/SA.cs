/*
 * Reads string settings by key from one of three sources (the application configuration, a
 * resource manager or an application settings object) and builds service request addresses, query
 * strings and HMAC signature strings from them. SA keeps the current source in its shared static
 * SAS state, and its generic reads, ReplaceValue and ReadDictionary, go through the ReadKey
 * delegate stored there. SettingsAccess gives one caller its own source: for each call it swaps
 * its state into SA.SAS and then puts the old state back. LoadSettings parses a config file by
 * hand when the configuration system returns no app settings. URIBuilder reads its keys and
 * address choices through SA, then joins server, base, version, path and id segments plus the
 * current query parameters into addresses.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Web;
using System.Collections.Specialized;
using System.IO;
using System.Resources;
using System.Xml;
using System.Reflection;
namespace ObvoRia.SiteSvc
{
    /// <summary>
    /// Parses the appSettings section of an XML config file into a NameValueCollection with a
    /// forward-only XmlTextReader; SA uses it when the configuration system supplies nothing.
    /// </summary>
    class LoadSettings
    {
        /// <summary>
        /// Element and attribute names matched during parsing; the matches are case-sensitive
        /// because they use ==.
        /// </summary>
        private static String ASElem = "appSettings";
        private static String ADElem = "add";
        private static String KeyAttr = "key";
        private static String ValAttr = "value";
        /// <summary>
        /// Filled once by the constructor, so later changes to the file are not seen.
        /// </summary>
        public NameValueCollection AppSettings;
        public LoadSettings(String file)
        {
            AppSettings = ReadSettings(file);
        }
        /// <summary>
        /// Returns an empty collection when the file is missing or has no appSettings element. Each
        /// add element inside the section contributes its key attribute's value and its value
        /// attribute's value, with "" for a missing value; an add without a key contributes
        /// nothing. Add appends, so a repeated key keeps both values, and the collection's indexer
        /// returns them joined by commas.
        /// </summary>
        public static NameValueCollection ReadSettings(String file)
        {
            NameValueCollection AppSettings = new NameValueCollection();
            if (!File.Exists(file))
            {
                return AppSettings;
            }
            using XmlTextReader reader = new XmlTextReader(file);
            // A DOCTYPE is skipped instead of being processed.
            reader.DtdProcessing = DtdProcessing.Ignore;
            String sKey, sValue;
            // skip_attribute tells the attribute loop whether to advance before testing; it is
            // true whenever a new add element starts, so the first pass moves onto the first
            // attribute.
            bool skip_read = false, skip_attribute = true;
            // Advances past everything up to and including the opening appSettings element, so add
            // elements before it are never read; if there is no such element the reader reaches
            // the end and the loop below does not run.
            for (bool endApp = false; !endApp && reader.Read(); endApp = (reader.NodeType == XmlNodeType.Element && reader.Name == ASElem)) ;
            bool exit = false;
            //NodeType == Attribute     Value == <value>
            //NodeType == Element       Name == <name>
            //NodeType == EndElement    Name == <name>
            //NodeType == Text          Value == <value>
            while (reader.Read()&& !exit)
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element: // The node is an element.
                        if( reader.Name == ADElem )
                        {
                            // When skip_attribute is false the loop stays on the attribute it was
                            // left on, so an attribute found right after key that is not value is
                            // tested on the next pass instead of being skipped.
                            while( skip_attribute ? reader.MoveToNextAttribute() : true)
                            {
                                if (reader.Name == KeyAttr)
                                {
                                    sKey = reader.Value;
                                    // Peeking at the next attribute decides whether the following
                                    // pass must move past a value attribute that sits right after
                                    // key. For key="a" value="1": moved is true and the name is
                                    // value, so skip_attribute becomes true, ("a","1") is added,
                                    // and the next MoveToNextAttribute returns false, which ends
                                    // the loop.
                                    bool moved = reader.MoveToNextAttribute();
                                    skip_attribute = moved && reader.Name == ValAttr;
                                    // GetAttribute finds the value by name on the element, so
                                    // order does not matter. For value="1" key="a", the first pass
                                    // passes over value, and the second reads key and adds
                                    // ("a","1").
                                    sValue = reader.GetAttribute(ValAttr) ?? "";
                                    AppSettings.Add(sKey, sValue);
                                    // Key was the last attribute, so the flag is reset and the
                                    // next add element starts by moving to its first attribute.
                                    if (!moved)
                                    {
                                        skip_attribute = true;
                                        break;
                                    }
                                }
                                else
                                {
                                    // Any other attribute is passed over by the move in the next
                                    // loop test.
                                    skip_attribute = true;
                                }
                            }
                        }
                        break;
                    case XmlNodeType.EndElement: // The node is the end of an element.
                        // Only the appSettings end tag ends the scan; end tags of add or other
                        // nested elements are ignored.
                        exit = (reader.Name == ASElem);
                        break;
                }
            }
            return AppSettings;
        }
    }
    /// <summary>
    /// Gives one caller a private settings source. Each public read installs this instance's SAS
    /// into SA.SAS, runs the static SA method and puts the saved state back, all under one lock
    /// shared by every instance.
    /// </summary>
    public class SettingsAccess
    {
        // One lock for every instance, since each swaps the one shared SA.SAS.
        private static readonly object SwapLock = new object();
        /// <summary>
        /// Holds what SA.SAS was when the current call started, so Restore can put it back; it only
        /// has meaning inside a locked call.
        /// </summary>
        public SAState SSAS;
        private void Save()
        {
            SSAS = SA.SAS;
        }
        private void Set()
        {
            Save();
            SA.SAS = SAS;
        }
        private void Restore()
        {
            SA.SAS = SSAS;
        }
        public SAState SAS = new SAState() { ReadKey = SA.ReadConfigurationKey };
        public SettingsAccess()
        {
            // Reads from the application configuration, the same source SA starts with.
            SAS = new SAState() { ReadKey = SA.ReadConfigurationKey };
        }
        public SettingsAccess( ResourceManager rm)
        {
            // Reads through ReadResourcesKey, with rm stored as SMan in this instance's state.
            SAS = new SAState() { ReadKey = SA.ReadResourcesKey, SMan = rm };
        }
        public SettingsAccess(System.Configuration.ApplicationSettingsBase sm)
        {
            SAS = new SAState() { ReadKey = SA.ReadSettingsKey, SMan = sm };
        }
        /// <summary>
        /// Builds a ResourceManager from ResourceID and type with SA.CreateResMan; with neither
        /// given, that manager is null. A call with no arguments binds to the parameterless
        /// constructor instead, because C# prefers the overload that needs no default values.
        /// </summary>
        public SettingsAccess(string ResourceID = "", System.Type type = null)
            :this(SA.CreateResMan(ResourceID, type))
        {
            
        }
        public String ReadKey(String Key)
        {
            String sRes = "";
            lock (SwapLock)
            {
                Set();
                // The delegate called here is this instance's reader, because Set has just
                // installed its state; Restore follows before the lock is released.
                sRes = SA.ReadKey(Key);
                Restore();
            }
            return sRes;
        }
        public String ReplaceValue(String Key, String DefValue)
        {
            String sRes = "";
            lock (SwapLock)
            {
                Set();
                // Same bracket as ReadKey; returns DefValue when this instance's source gives an
                // empty value.
                sRes= SA.ReplaceValue(Key, DefValue);
                Restore();
            }
            return sRes;
        }
        public Dictionary<string, string> ReadDictionary(String KeyKeys, String KeyValues, string DefValue = "", char DefSep = ',')
        {
            Dictionary<string, string> Dict = null;
            lock (SwapLock)
            {
                Set();
                try
                {
                    Dict = SA.ReadDictionary(KeyKeys, KeyValues, DefValue, DefSep);
                }
                finally
                {
                    // Restore runs in finally here, so SA.SAS is put back even when
                    // SA.ReadDictionary throws, as it does on duplicate keys.
                    Restore();
                }
            }
            return Dict;
        }
    }
    /// <summary>
    /// Static settings reader. SAS holds the current source and its reader delegate, and the
    /// properties below read and write straight through to it, so replacing SAS switches all of
    /// them at once.
    /// </summary>
    public class SA // Settings Access
    {
        /// <summary>
        /// The delegate that ReplaceValue and ReadDictionary use; SelResources and SelSettings
        /// change it.
        /// </summary>
        public static ReadKeyDelegate ReadKey
        {
            get {return SAS.ReadKey;}
            set { SAS.ReadKey = value; }
        }
        /// <summary>
        /// Set by the readers when a lookup throws, and the read then returns ""; a later
        /// successful read does not clear it, so it keeps the last failure.
        /// </summary>
        public static Exception ReadException
        {
            get { return SAS.ReadException; }
            set { SAS.ReadException = value; }
        }
        public static ResourceManager ResMan {
            get { return SAS.ResMan; }
            set { SAS.ResMan = value; }
        }
        public static System.Configuration.ApplicationSettingsBase SetMan
        {
            get { return SAS.SetMan; }
            set { SAS.SetMan = value; }
        }
        /// <summary>
        /// Filled once by the static constructor and shared by all reads from the configuration
        /// source.
        /// </summary>
        private static NameValueCollection _AppSettings = null;
        public static NameValueCollection AppSettings { get { return _AppSettings; } }
        public static SAState SAS;
        /// <summary>
        /// Every process starts out reading from the application configuration. When the
        /// configuration system has no app settings, this parses the config file next to the
        /// executing assembly instead; for an assembly at Lib.dll that file is Lib.dll.config.
        /// </summary>
        static SA()
        {
            SAS = new SAState() { ReadKey = ReadConfigurationKey };
            _AppSettings = System.Configuration.ConfigurationManager.AppSettings;
            if (_AppSettings.Count == 0)
            {
                String Config = Assembly.GetExecutingAssembly().Location + ".config";
                _AppSettings = LoadSettings.ReadSettings(Config);        
            }
        }
        /// <summary>
        /// Returns null when ResourceID is null or empty and type is null. With only type, the
        /// manager is built from that type. With an ID, the ID names resources in type's assembly,
        /// or in the executing assembly when type is null.
        /// </summary>
        public static ResourceManager CreateResMan(string ResourceID = "", System.Type type = null)
        {
            ResourceManager resMan = null;
            bool haveID = ResourceID != null && ResourceID.Length > 0;
            if (haveID || type != null)
            {
                if (!haveID)
                {
                    resMan = new ResourceManager(type);
                }
                else
                {
                    Assembly assembly = (type == null) ? Assembly.GetExecutingAssembly() : type.Assembly;
                    resMan = new ResourceManager(ResourceID, assembly);
                }
            }
            return resMan;
        }
        public static bool SelResources(string ResourceID = "", System.Type type = null)
        {
            // ResMan is replaced even when the new manager is null, but ReadKey switches to
            // resource reads only when it is not null; the return value says which happened.
            ResMan = CreateResMan(ResourceID, type);
            if (ResMan != null)
            {
                ReadKey = ReadResourcesKey;
            }
            return ( ResMan != null );
        }
        public static bool SelSettings( System.Configuration.ApplicationSettingsBase sm)
        {
            // As in SelResources, SetMan is always replaced, and ReadKey changes only for a
            // non-null sm.
            SetMan = sm;
            if (SetMan != null)
            {
                ReadKey = ReadSettingsKey;
            }
            return (SetMan != null);
        }
        /// <summary>
        /// A missing key gives "" rather than null, so callers can test Length without a null
        /// check; a thrown exception is kept in ReadException and also gives "".
        /// </summary>
        public static String ReadConfigurationKey(String Key)
        {
            String sRes = "";
            try
            {
                sRes = AppSettings[Key];
                if (sRes == null)
                {
                    sRes = "";
                }
            }
            catch (Exception e)
            {
                ReadException = e;
            }
            return sRes;
        }
        /// <summary>
        /// Reads from sm for this one call and then puts the previous SetMan back; a null sm reads
        /// from the current SetMan.
        /// </summary>
        public static String ReadSettingsKey(String Key, System.Configuration.ApplicationSettingsBase sm)
        {
            System.Configuration.ApplicationSettingsBase sman = SetMan;
            if (sm != null)
            {
                SetMan = sm;
            }
            String sRes = ReadSettingsKey(Key);
            SetMan = sman;
            return sRes;
        }
        /// <summary>
        /// Gives "" when no settings object is set, when the value is not a string (the as cast
        /// yields null), or when the lookup throws; the exception is recorded in ReadException.
        /// </summary>
        public static String ReadSettingsKey(String Key)
        {
            String sRes = "";
            if (SetMan != null)
            {
                try
                {
                    sRes = SetMan[Key] as String;
                    if (sRes == null)
                    {
                        sRes = "";
                    }
                }
                catch (Exception e)
                {
                    ReadException = e;
                }
            }
            return sRes;
        }
        /// <summary>
        /// Same temporary swap as the settings overload, applied to ResMan instead.
        /// </summary>
        public static String ReadResourcesKey(String Key, ResourceManager rm)
        {
            ResourceManager rman = ResMan;
            if (rm != null)
            {
                ResMan = rm;
            }
            String sRes = ReadResourcesKey(Key);
            ResMan = rman;
            return sRes;
        }
        /// <summary>
        /// GetString returns null for an unknown key, which becomes ""; exceptions such as a
        /// missing resource set are recorded in ReadException and also give "".
        /// </summary>
        public static String ReadResourcesKey(String Key)
        {
            String sRes = "";
            if (ResMan != null)
            {
                try
                {
                    sRes = ResMan.GetString(Key);
                    if (sRes == null)
                    {
                        sRes = "";
                    }
                }
                catch (Exception e)
                {
                    ReadException = e;
                }
            }
            return sRes;
        }
        public static String ReplaceValue(String Key, String DefValue)
        {
            // An empty value counts as missing, so a key set to "" in the source also yields
            // DefValue.
            String val = ReadKey(Key);
            if (val.Length == 0)
            {
                val = DefValue;
            }
            return val;
        }
        /// <summary>
        /// Reads a key list and a value list from two settings, splits each on DefSep, and pairs
        /// them by position with the keys lowercased. Returns null when both are empty. With ',',
        /// keys "a,b,Default,c" and values "1,2,9" give a=1, b=2, default=9 and c=9: c has no value
        /// of its own, so it takes the value paired with Default.
        /// </summary>
        public static Dictionary<string, string> ReadDictionary(String KeyKeys, String KeyValues, string DefValue = "", char DefSep = ',')
        {
            String keys = ReadKey(KeyKeys);
            String values = ReadKey(KeyValues);
            if (keys.Length == 0 && values.Length == 0)
            {
                return null;
            }
            Dictionary<string, string> Dict = new Dictionary<string, string>();
            char[] Separators = { DefSep };
            // Split keeps empty entries, so "a,,b" gives three keys, one of them "".
            String[] Keys = (keys.Length > 0) ? keys.Split(Separators) : null;
            String[] Values = (values.Length > 0) ? values.Split(Separators) : null;
            if (Keys == null)
            {
                // When only values are given, the keys become the positions "1", "2" and so on, so
                // values "x,y" give 1=x and 2=y.
                Keys = DefaultArray(Values.Length, "1", true);
            }
            if (Values == null)
            {
                // When only keys are given, every key maps to DefValue.
                Values = DefaultArray(Keys.Length, DefValue, false);
            }
            // A key equal to "DEFAULT" in any case supplies the value for keys that have none of
            // their own; DefValue is used only when no such key has a value.
            DefValue = DetDefValue(Keys, Values, DefValue);
            for (int i = 0; i < Keys.Length; i++)
            {
                String val = (i >= Values.Length) ? DefValue : Values[i];
                // Keys that are equal after lowercasing make Add throw ArgumentException; values
                // beyond the last key are dropped.
                Dict.Add(Keys[i].ToLower(), val);
            }
            return Dict;
        }
        /// <summary>
        /// With Count false, every entry is DefVal. With Count true, entries count up from DefVal
        /// read as an integer, or from 1 when it is not an integer: Dim 3 with "5" gives
        /// "5","6","7".
        /// </summary>
        public static String[] DefaultArray(int Dim, String DefVal = "", bool Count = false)
        {
            String[] Arr = new string[Dim];
            int Base;
            if (!int.TryParse(DefVal, out Base) )
            {
                Base = 1;
            }
            for (int i = 0; i < Dim; i++)
            {
                Arr[i] = (Count) ? (Base + i).ToString() : DefVal;
            }
            return Arr;
        }
        /// <summary>
        /// Returns the value paired with a key that matches DefKey ignoring case. When several keys
        /// match, the last one that has a value wins; when none does, DefValue is returned.
        /// </summary>
        public static String DetDefValue(String[] Keys, String[] Values, String DefValue, string DefKey = "DEFAULT")
        {
            String Val = DefValue;
            for (int i = 0; i < Keys.Length; i++ )
            {
                if (Keys[i].ToUpper() == DefKey.ToUpper() && i < Values.Length)
                {
                    Val = Values[i];
                }
            }
            return Val;
        }
    }
    /// <summary>
    /// Builds request addresses. Most Y and Z members join scheme, server prefix, base host,
    /// version and path segments; the rest concatenate a base with a path. Uri properties add the
    /// current QueryParameters as a query string, Address properties return the address without it,
    /// and Resource properties return only the version and path part. The Parameters methods reset
    /// and refill QueryParameters, so they must be called before the matching Uri property is read.
    /// </summary>
    public class URIBuilder
    {
        /// <summary>
        /// Leaves every field at its initializer and QueryParameters null, so no query string is
        /// added until ResetQueryParameters or a Parameters method runs.
        /// </summary>
        internal URIBuilder()
        {
        }
        internal URIBuilder(string ServiceUri)
        {
            // null selects Defbase and "" selects Defsvr as the base. Server and version are
            // cleared, so Y addresses from this instance have no server prefix and no version
            // segment, and QueryParameters stays null.
            URIBase = (ServiceUri == null) ? Defbase : ((ServiceUri.Length == 0) ? Defsvr : ServiceUri); 
            URIServer = "";
            URIVersion = "";
        }
        internal URIBuilder(string ServerUri, string ServiceUri)
            : this(ServerUri, ServiceUri,  Defver)
        {
        }
        internal URIBuilder(string ServerUri, string ServiceUri, string VersionUri)
        {
            // The API key and access key come from the YSI_API_KEY and YSI_ACCESS_KEY settings,
            // and keep their initializer values when those settings are empty; empty or null
            // arguments fall back to YSISERVER, YSIBASE and Defver.
            _ysi_api_key = SA.ReplaceValue(YSIAPIK, _ysi_api_key);
            _ysi_access_key = SA.ReplaceValue(YSIACCK, _ysi_access_key);
            URIServer = (ServerUri == null || ServerUri.Length == 0) ? YSISERVER : ServerUri;
            URIBase = (ServiceUri == null || ServiceUri.Length == 0) ? YSIBASE : ServiceUri;
            URIVersion = (VersionUri == null || VersionUri.Length == 0) ? Defver : VersionUri;
            ResetQueryParameters();
        }
        public bool ValidQueryParameters
        {
            // A collection with no entries counts as invalid, so no "?" is emitted for it.
            get { return (QueryParameters != null && QueryParameters.Count > 0); }
        }
      	public NameValueCollection QueryParameters { get; set; }
        public string QuerySep
        {
            get
            {
                return (ValidQueryParameters ? "?" : "");
            }
        }
       	public string QueryString 
        { 
            get 
            {
                // ToString on the collection from HttpUtility.ParseQueryString yields URL-encoded
                // name=value pairs joined by &.
                return (ValidQueryParameters ? QueryParameters.ToString() : "");
            }
        }
        /// <summary>
        /// Used by YSISignature: the access key is the HMAC key, and the API key appears in the
        /// returned string.
        /// </summary>
        private string _ysi_api_key = "YOUR_YSI_API_KEY";
        private string _ysi_access_key = "YOUR_YSI_ACCESS_KEY";
        /// <summary>
        /// Read at construction, after the static constructor has replaced YSISERVER with the
        /// selected server prefix.
        /// </summary>
        private string _uriServer = YSISERVER;
        public string URIServer { get { return _uriServer; } set { _uriServer = value; } }
        private string _uriService = Defbase;
        public string URIBase { get { return _uriService; } set { _uriService = value; } }
        private string _uriAddress;
        /// <summary>
        /// The last address any assemble call built, including the Address and Resource properties;
        /// building another address overwrites it.
        /// </summary>
        public string URIAddress { get { return _uriAddress; } }
        private string _uriVersion = Defver;
        public string URIVersion { get { return _uriVersion; } set { _uriVersion = value; } }
        private int _apiVersion = Defaver;
        public int APIVersion { get { return _apiVersion; } set { _apiVersion = value; } }
        /// <summary>
        /// These join URIBase and the path directly, with no version and no separator, so URIBase
        /// needs a trailing "/"; the current query string is then added.
        /// </summary>
        public Uri UploadUri { get { return assembleUri(UploadPath); } }
        public Uri TempSaltUri { get { return assembleUri(TempSPath); } }
        public Uri PermSaltUri { get { return assembleUri(PermSPath); } }
        public Uri InitUploadUri { get { return assembleUri(UploadPath); } }
        public Uri ProfileUri { get { return assembleUri(ProfilePath); } }
        public Uri LoginUri { get { return assembleUri(LoginPath); } }
        public Uri SignatureUri { get { return assembleUri(SigPath); } }
        /// <summary>
        /// Uses Defbase rather than URIBase. With APIVersion above 0 it appends ".cgi?api_version="
        /// and the number, giving status.cgi?api_version=1 by default.
        /// </summary>
        public Uri StatusUri { get { return assembleUri(Defbase, StatusPath, APIVersion); } }//1.0 /status.cgi  Sig not nec.
        public Uri LoginYUri { get { return assembleUri(true, LogRPath); } }//Send-Auth GET       2.0             (Guest)
        public Uri GuestLoginYUri { get { return assembleUri(true, LogGPath); } }//Send-Auth GET     2.0 /auth/guest (Guest)
        public Uri PrepareSendYUri { get { return assembleUri(true, YSIItem("send")); } }//Send-Auth POST  2.0
        public Uri CommitSendYUri(string id)
        {
            return assembleUri(true, YSIItem("commit"), id);
        }//Send-Auth POST   2.0 /item/commit/{id} (Guest Errors: 90012-19,21-27)
        public Uri UploadStatusYUri { get { return assembleUri(true, YSIItem("status")); } }//Send-Auth  GET  2.0
        public Uri DownloadFileYUri(string[] ids)
        {
            // Each non-empty id becomes its own path segment after file/download, and the address
            // uses http.
            return assembleUri(false, DownloadFileAPI, ids);
        }//Basic-Auth GET           2.0 /file/download/{id}[/{id}] (Errors: 90002-06)
        public Uri DownloadFileYUri(string url)
        {
            // Takes a full address built elsewhere and only adds the current query string.
            return completeUri(url);
        }//Basic-Auth GET           2.0 /file/download/{id}[/{id}] (Errors: 90002-06)
        public Uri ItemsYUri { get { return assembleUri(true, YSIItem("list")); } }//Send-Auth  GET
        public Uri ItemCountYUri { get { return assembleUri(true, YSIItem("count")); } }//Send-Auth GET
        public Uri ItemInfoYUri(string id)
        {
            return assembleUri(true, ItemSegment, id);
        }//Send-Auth  GET
        public Uri ItemExpYUri(string id)
        {
            return assembleUri(true, YSIItem("expiration"), id);
        }//Send-Auth  PUT
        public Uri UserYUri { get { return assembleUri(true, UserProfileAPI); } }//Send-Auth POST  2.0 /user
        /// <summary>
        /// The scheme follows the UseHTTPS setting, which the static constructor reads once.
        /// </summary>
        public Uri LoginZUri { get { return assembleUri(_USEHTTPS, LogZPath); } }
        public Uri CheckInZUri { get { return assembleUri(_USEHTTPS, CHKZPath); } }
        /// <summary>
        /// Address forms of the Uri properties above: the same strings, without the query string.
        /// </summary>
        public string UploadAddress { get { return assembleAddress(URIBase, UploadPath, 0); } }
        public string TempSaltAddress { get { return assembleAddress(URIBase, TempSPath, 0); } }
        public string PermSaltAddress { get { return assembleAddress(URIBase, PermSPath, 0); } }
        public string InitUploadAddress { get { return assembleAddress(URIBase, UploadPath, 0); } }
        public string ProfileAddress { get { return assembleAddress(URIBase, ProfilePath, 0); } }
        public string LoginAddress { get { return assembleAddress(URIBase, LoginPath, 0); } }
        public string SignatureAddress { get { return assembleAddress(URIBase, SigPath, 0); } }
        public string StatusAddress { get { return assembleAddress(Defbase, StatusPath, APIVersion); } }
        public string LoginYAddress { get { return assembleAddress(true, URIServer, URIBase, URIVersion, LogRPath); } }
        public string GuestLoginYAddress { get { return assembleAddress(true, URIServer, URIBase, URIVersion, LogGPath); } }
        public string PrepareSendYAddress { get { return assembleAddress(true, URIServer, URIBase, URIVersion, YSIItem("send")); } }
        public string CommitSendYAddress(string id) { return assembleAddress(true, URIServer, URIBase, URIVersion, YSIItem("commit"), new string[] { id }); }
        public string UploadStatusYAddress { get { return assembleAddress(true, URIServer, URIBase, URIVersion, YSIItem("status")); } }
        public string DownloadFileYAddress(string[] ids) { return assembleAddress(false, URIServer, URIBase, URIVersion, DownloadFileAPI, ids); }
        public string ItemsYAddress { get { return assembleAddress(true, URIServer, URIBase, URIVersion, YSIItem("list")); } }
        public string ItemCountYAddress { get { return assembleAddress(true, URIServer, URIBase, URIVersion, YSIItem("count")); } }
        public string ItemInfoYAddress(string id) { return assembleAddress(true, URIServer, URIBase, URIVersion, ItemSegment, new string[] { id }); }
        public string ItemExpYAddress(string id) { return assembleAddress(true, URIServer, URIBase, URIVersion, YSIItem("expiration"), new string[] { id }); }
        public string UserYAddress { get { return assembleAddress(true, URIServer, URIBase, URIVersion, UserProfileAPI); } }
        public string LoginZAddress { get { return assembleAddress(_USEHTTPS, "", URIBase, "", LogZPath); } }
        public string CheckInZAddress { get { return assembleAddress(false, "", URIBase, "", CHKZPath); } }

        public void ResetQueryParameters()
        {
            // ParseQueryString on an empty string gives an empty collection whose ToString encodes
            // its entries, which a plain NameValueCollection would not do.
            QueryParameters = HttpUtility.ParseQueryString(String.Empty);
        }
        public void LoginYParameters(string email, string pass, string sdate, bool guest)
        {
            // Resetting first drops any parameters left from an earlier request. For a guest, pass
            // is sent as fullname instead of password, and an empty pass adds neither.
            ResetQueryParameters();
            QueryParameters["email"] = email;
            if (pass != null && pass.Length > 0)
            {
                QueryParameters[guest ? "fullname" : "password"] = pass;
            }
            QueryParameters["date"] = sdate;
        }
        public void UploadStatusYParameters(string uploadURL, string sdate)
        {
            ResetQueryParameters();
            QueryParameters["uploadURL"] = uploadURL;
            QueryParameters["date"] = sdate;
        }
        public void DownloadFileYParameters(string pass, string sdate)
        {
            ResetQueryParameters();
            // The password is added only when one is given; date is always set.
            if (pass != null && pass.Length > 0)
            {
                QueryParameters["password"] = pass;
            }
            QueryParameters["date"] = sdate;
        }
        public void ItemInfoYParameters(string sdate)
        {
            ResetQueryParameters();
            QueryParameters["date"] = sdate;
        }
        public void ItemsYParameters(ObvoRia.Comm.YSI.ItemsParams ip, string sdate)
        {
            // A null ip leaves QueryParameters as it was.
            if ( ip != null )
            {
                ItemsYParameters(ip.ItemType, ip.Filter, ip.IncludeFileInfo, ip.IncludeTracking, ip.Page, ip.PageLength, sdate);
            }
        }
        public void ItemsYParameters(ObvoRia.Comm.YSI.ItemType item_type, ObvoRia.Comm.YSI.ItemFilter item_filter,
                                     ObvoRia.Comm.YSI.OptionBool file_info, ObvoRia.Comm.YSI.OptionBool tracking,
                                     int page, int page_length, string sdate)
        {
            // Enum names are sent lowercased. Each Null option is omitted, as is a page or
            // page_length of 0 or less; type and date are always sent.
            ResetQueryParameters();
            QueryParameters["type"] = item_type.ToString().ToLower();
            if (item_filter != ObvoRia.Comm.YSI.ItemFilter.Null)
            {
                QueryParameters["filter"] = item_filter.ToString().ToLower();
            }
            if (file_info != ObvoRia.Comm.YSI.OptionBool.Null)
            {
                QueryParameters["includeFileInfo"] = file_info.ToString().ToLower();
            }
            if (tracking != ObvoRia.Comm.YSI.OptionBool.Null)
            {
                QueryParameters["includeTracking"] = tracking.ToString().ToLower();
            }
            if (page > 0)
            {
                QueryParameters["page"] = page.ToString();
            }
            if (page_length > 0)
            {
                QueryParameters["pageLength"] = page_length.ToString();
            }
            QueryParameters["date"] = sdate;
        }
        public void ItemCountYParameters(ObvoRia.Comm.YSI.ItemType item_type, ObvoRia.Comm.YSI.ItemFilter item_filter, string sdate)
        {
            // Passing Null options and zero paging leaves only type, an optional filter and date.
            ItemsYParameters(item_type, item_filter,ObvoRia.Comm.YSI.OptionBool.Null, ObvoRia.Comm.YSI.OptionBool.Null, 0, 0, sdate);
        }
        public void UserYParameters(string email, string sdate)
        {
            ResetQueryParameters();
            QueryParameters["email"] = email;
            QueryParameters["date"] = sdate;
        }
        public void LoginZParameters(string provider, string email, string pass, string ver = "1.0")
        {
            // Sets exactly four parameters; client_api defaults to "1.0".
            ResetQueryParameters();
            QueryParameters["provider"] = provider;
            QueryParameters["addr"] = email;
            QueryParameters["pass"] = pass;
            QueryParameters["client_api"] = ver;
        }
        public void CheckinZParameters(string ver = "1.0")
        {
            ResetQueryParameters();
            QueryParameters["client_api"] = ver;
        }
        /// <summary>
        /// With a null base, assembleAddress returns only /version/path, plus any id segments, with
        /// no scheme or host.
        /// </summary>
        public string LoginYResource { get { return assembleAddress(true, null, null, URIVersion, LogRPath); } }
        public string GuestLoginYResource { get { return assembleAddress(true, null, null, URIVersion, LogGPath); } }
        public string PrepareSendYResource { get { return assembleAddress(true, null, null, URIVersion, YSIItem("send")); } }
        public string CommitSendYResource(string id) { return assembleAddress(true, null, null, URIVersion, YSIItem("commit"), new string[] { id }); }
        public string UploadStatusYResource { get { return assembleAddress(true, null, null, URIVersion, YSIItem("status")); } }
        public string DownloadFileYResource(string[] ids) { return assembleAddress(false, null, null, URIVersion, DownloadFileAPI, ids); }
        public string ItemsYResource { get { return assembleAddress(true, null, null, URIVersion, YSIItem("list")); } }
        public string ItemCountYResource { get { return assembleAddress(true, null, null, URIVersion, YSIItem("count")); } }
        public string ItemInfoYResource(string id) { return assembleAddress(true, null, null, URIVersion, ItemSegment, new string[] { id }); }
        public string ItemExpYResource(string id) { return assembleAddress(true, null, null, URIVersion, YSIItem("expiration"), new string[] { id }); }
        public string UserYResource { get { return assembleAddress(true, null, null, URIVersion, UserProfileAPI); } }
        public string YSISignature(string Method, string CMD5, string CType, string CDate, string AToken, string Res)
        {
            // Joins the six parts with "\n" in the order given. The UTF-8 bytes are signed with
            // HMAC-SHA1, keyed by the UTF-8 access key, and the result is "YSI ", the API key, ":"
            // and the Base64 signature.
            String SignIn = Method + "\n" + CMD5 + "\n" + CType + "\n" + CDate + "\n" + AToken + "\n" + Res;
            String b64 = Convert.ToBase64String(new HMACSHA1(Encoding.UTF8.GetBytes(_ysi_access_key)).ComputeHash(Encoding.UTF8.GetBytes(SignIn)));
            return "YSI " + _ysi_api_key + ":" + b64;
        }
        /// <summary>
        /// The overloads below only fill in defaults (URIBase, URIServer, URIVersion, version 0) on
        /// the way to assembleAddress and completeUri.
        /// </summary>
        private Uri assembleUri(string name)
        {
            return assembleUri(URIBase, name, 0);
        }
        private Uri assembleUri(string name, int ver)
        {
            return assembleUri(URIBase, name, ver);
        }
        private Uri assembleUri(String _base, String name, int ver)
        {
            return completeUri(assembleAddress(_base, name, ver));
        }
        private Uri assembleUri(bool sec, String name)
        {
            return assembleUri(sec, name, (String[])null);
        }
        private Uri assembleUri(bool sec, String name, String _param)
        {
            return assembleUri(sec, name, new String[] { _param });
        }
        private Uri assembleUri(bool sec, String name, String[] _params)
        {
            return assembleUri(sec, URIServer, URIBase, URIVersion, name, _params);
        }
        private Uri assembleUri(bool sec, String pref, String name, String[] _params)
        {
            return assembleUri(sec, pref, URIBase, URIVersion, name, _params);
        }
        private Uri assembleUri(bool sec, String pref, String _base, String name, String[] _params)
        {
            return assembleUri(sec, pref, _base, URIVersion, name, _params);
        }
        private Uri assembleUri(bool sec, String pref, String _base, String ver, String name, String[] _params)
        {
            return completeUri(assembleAddress(sec, pref, _base, ver, name, _params));
        }
        private Uri completeUri(String addr)
        {
            return completeUri(addr, QueryString);
        }
        private Uri completeUri(String addr, String queryparams)
        {
            // Adds "?" and the query only when there is a query to add.
            return new Uri(addr + (queryparams.Length > 0 ? QuerySep + queryparams : ""));
        }
        private string assembleAddress(String _base, String name, int ver)
        {
            // Plain concatenation with no separators: base "h/" and name "upload" give "h/upload",
            // and a positive ver adds ".cgi?api_version=" and the number.
            _uriAddress = "" + _base + name + ((ver > 0) ? ".cgi?api_version=" + ver.ToString() : "");
            return _uriAddress;
        }
        private string assembleAddress(bool sec, String pref, String _base, String ver, String name)
        {
            _uriAddress = "/" + ((ver.Length > 0) ? ver + "/": "") + name;
            if (_base != null && _base.Length > 0)
            {
                _uriAddress = ((sec) ? "https:" : "http:") + "//" + ((pref != null && pref.Length > 0) ? pref + "." : "")
                                             + _base + _uriAddress;
            }
            return _uriAddress;
        }
        private string assembleAddress(bool sec, String pref, String _base, String ver, String name, String[] _params)
        {
            return assembleAddress(sec, pref, _base, ver, name) + AddParams(_params);
        }
        private string AddParams(String[] _params)
        {
            // For ids "a", "" and "b" this returns "/a/b"; a null array gives "".
            StringBuilder sb = new StringBuilder("");
            if (_params != null)
            {
                foreach (String param in _params)
                {
                    if (param != null && param.Length > 0)
                    {
                        sb.Append("/" + param);
                    }
                }
            }
            return sb.ToString();
        }

        private static String YSIAPIK = "YSI_API_KEY";
        private static String YSIACCK = "YSI_ACCESS_KEY";
        
        /// <summary>
        /// The static constructor replaces this with the server prefix picked from the YSIAddress
        /// setting.
        /// </summary>
        public static String YSISERVER = "";
        
        public static String YSIBASE = "yousendit.com";

        /// <summary>
        /// Joins "item" and the name, for example "item/send".
        /// </summary>
        private static String YSIItem(String name)
        {
            return "" + ItemSegment + "/" + name;
        }

        private static String ItemSegment = "item";
        private static String ResSegment = "file";
        private static String Defsvr = "http://courier.example/courier/";
        private static String Defbase = "http://courier.example/";
        private static String Defver = "v2";
        private static String UploadPath = "upload";
        private static String TempSPath = "salt";
        private static String PermSPath = "psalt";
        private static String UserProfileAPI = "user";
        private static String ProfilePath = "profile";
        private static String DownloadFileAPI = ResSegment +"/download";
        private static String StatusPath = "status";
        private static String LoginPath = "login";
        private static String LogGPath = "auth/guest";
        private static String LogRPath = "auth";
        private static String SigPath = "signature";
        private static String LogZPath = "login.cgi";
        /// <summary>
        /// Derived from LogZPath, which is already set because static initializers run in textual
        /// order; the result is "checkin.cgi".
        /// </summary>
        private static String CHKZPath = LogZPath.Replace("login","checkin");

        private const int Defaver = 1;
        private const String YSIADDR = "YSIAddress";
        private const String YSISTST = "test";
        private const String YSISDEV = "dev";
        private const String YSISDEF = YSISDEV;

        /// <summary>
        /// The id that GetProvider returns for an unknown provider name.
        /// </summary>
        private const int DefProvider = 2;

        private const string USEHTTPS = "UseHTTPS";
        private const string DEFHTTPS = "true";
        /// <summary>
        /// Set from the UseHTTPS setting in the static constructor.
        /// </summary>
        private static bool _USEHTTPS = true;
        private static Dictionary<int, string> Providers { get; set; }
        /// <summary>
        /// Runs on first use of URIBuilder and reads settings through whatever reader SA holds at
        /// that moment. A UseHTTPS value that is not a bool falls back to true. YSISERVER becomes
        /// "test-api" when YSIAddress is "test", and "developer-api" otherwise.
        /// </summary>
        static URIBuilder()
        {
            Providers = new Dictionary<int, string>();
            Providers.Add(1, "QuavoTor");
            Providers.Add(2, "YSI");
            String sUSEHTTPS = SA.ReplaceValue(USEHTTPS, DEFHTTPS);
            if( !bool.TryParse(sUSEHTTPS, out _USEHTTPS) )
            {
                bool.TryParse(DEFHTTPS, out _USEHTTPS);
            }
            YSISERVER = SelectYSIAddress(YSIAddress == YSISTST);
        }
        public static String YSIAddress
        {
            get
            {
                // The setting is lowercased, so the match ignores case; anything other than dev or
                // test, including an empty setting, gives dev.
                String Add = SA.ReplaceValue(YSIADDR, YSISDEF).ToLower();
                if( Add == YSISDEV || Add == YSISTST )
                {
                    return Add;
                }
                return YSISDEF;
            }
        }
        public static String SelectYSIAddress(bool test)
        {
            if (!test)
            {
                return "developer-api";
            }
            else
            {
                return YSISTST + "-api"; 
            }
        }
        public static String GetProvider(int id)
        {
            // An unknown id gives "".
            if (!Providers.ContainsKey(id))
            {
                return "";
            }
            return Providers[id];
        }
        /// <summary>
        /// Returns the id registered under a name that matches exactly, case-sensitively, or def
        /// for a null, empty or unknown name.
        /// </summary>
        public static int GetProvider(String provider, int def = DefProvider )
        {
            int id = def;
            if (provider != null && provider.Length > 0 && Providers.ContainsValue(provider))
            {
                foreach (KeyValuePair<int, string> kvp in Providers)
                {
                    if (kvp.Value == provider)
                    {
                        id = kvp.Key;
                        break;
                    }
                }
            }
            return id;
        }
        public static String CourierDefAddress(String url)
        {
            // A null or empty url gives Defsvr; any other url is returned unchanged.
            return (url != null && url.Length > 0) ? url : Defsvr;
        }
        /// <summary>
        /// Splits url at its first dot into a server prefix, left in url, and a base host, which is
        /// returned: svc.site.org sets url to svc and returns site.org. When the part after the dot
        /// is under 4 characters, as with site.org, the whole url becomes the base and url becomes
        /// YSISERVER. A url without a dot is left as it is and YSIBASE is returned; a null or empty
        /// url is set to YSISERVER.
        /// </summary>
        public static String YSIDefAddress(ref String url)
        {
            String URIBase = YSIBASE;
            if (url == null || url.Length == 0)
            {
                url = YSISERVER;
            }
            else
            {
                int ix = url.IndexOf(".");
                if (ix > -1)
                {
                    String s1 = url.Substring(0, ix);
                    URIBase = url.Substring(ix + 1);
                    if (URIBase.Length < 4)
                    {
                        URIBase = url;
                        url = YSISERVER;
                    }
                    else
                    {
                        url = s1;
                    }
                }
            }
            return URIBase;
        }
        /// <summary>
        /// Replaces only the last occurrence of TAddr: "a/b/a" with TAddr "a" and RAddr "c" gives
        /// "a/b/c". A null argument, or no match, returns FAddr unchanged.
        /// </summary>
        public static String ReplaceAddress(String FAddr, String TAddr, String RAddr)
        {
            String newVal = FAddr;
            if (FAddr == null || TAddr == null || RAddr == null)
            {
                return newVal;
            }
            int ix = FAddr.LastIndexOf(TAddr);
            if( ix > -1 )
            {
                newVal = FAddr.Substring(0, ix) + RAddr + FAddr.Substring(ix + TAddr.Length);
            }
            return newVal;
        }
        public static String SubAddress(String FAddr, String term = "", String start = "://")
        {
            String newVal = FAddr;
            //default remove leading protocol (https:// or http://)
            if (FAddr == null || FAddr.Length == 0)
            {
                return newVal;
            }
            int ix = FAddr.IndexOf(start);
            if (ix > -1)
            {
                ix = ix + start.Length;
                int iy = ((term == null || term.Length == 0) 
                            ? FAddr.Length - ix : FAddr.LastIndexOf(term) + term.Length - ix);
                newVal = FAddr.Substring(ix, iy);
            }
            return newVal;
        }
    }
}
