namespace ObvoRia.SiteSvc
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Web.Script.Serialization;

    /// <summary>
    /// The keys and values of a service's reply, in the order they came; a missing key reads as
    /// an empty string.
    /// </summary>
    internal class SimpleValueList : IDataPairList
    {
        private readonly List<KeyValuePair<string, string>> _items = new List<KeyValuePair<string, string>>();

        public void Add(string key, string value)
        {
            _items.Add(new KeyValuePair<string, string>(key, value));
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public string this[string key]
        {
            get
            {
                foreach (KeyValuePair<string, string> kvp in _items)
                {
                    if (kvp.Key == key) return kvp.Value;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// A reply of one "key{sep}value" per line; quote characters around keys and values are
        /// dropped, and a line without the separator is a key with an empty value.
        /// </summary>
        public static SimpleValueList GetList(StreamReader r, string separator, string quote)
        {
            SimpleValueList list = new SimpleValueList();
            char[] quotes = quote.ToCharArray();
            string line;
            while ((line = r.ReadLine()) != null)
            {
                if (line.Trim().Length == 0) continue;
                int ix = line.IndexOf(separator, StringComparison.Ordinal);
                string key = ix < 0 ? line : line.Substring(0, ix);
                string value = ix < 0 ? string.Empty : line.Substring(ix + separator.Length);
                list.Add(key.Trim().Trim(quotes), value.Trim().Trim(quotes));
            }
            return list;
        }

        /// <summary>
        /// A reply that is one JSON object; each member becomes a key, its value as text.
        /// </summary>
        public static SimpleValueList GetJSONList(StreamReader r)
        {
            SimpleValueList list = new SimpleValueList();
            Dictionary<string, object> members = new JavaScriptSerializer().DeserializeObject(r.ReadToEnd()) as Dictionary<string, object>;
            if (members != null)
            {
                foreach (KeyValuePair<string, object> kvp in members)
                {
                    list.Add(kvp.Key, kvp.Value is bool ? ((bool)kvp.Value ? "true" : "false") : Convert.ToString(kvp.Value, CultureInfo.InvariantCulture));
                }
            }
            return list;
        }

        /// <summary>
        /// The list as "key=value" pairs separated by '|'.
        /// </summary>
        public static string GetString(SimpleValueList list)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> kvp in list._items)
            {
                if (sb.Length > 0) sb.Append('|');
                sb.Append(kvp.Key).Append('=').Append(kvp.Value);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads back what GetString wrote.
        /// </summary>
        public static SimpleValueList FromString(string pairs)
        {
            SimpleValueList list = new SimpleValueList();
            if (string.IsNullOrEmpty(pairs)) return list;
            foreach (string pair in pairs.Split('|'))
            {
                int ix = pair.IndexOf('=');
                list.Add(ix < 0 ? pair : pair.Substring(0, ix), ix < 0 ? string.Empty : pair.Substring(ix + 1));
            }
            return list;
        }
    }
}
