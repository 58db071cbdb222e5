/*
 * Wraps a string-to-string dictionary so that reading a missing name gives an empty string instead
 * of throwing, and values can only be added, never replaced.
 */
using System.Collections.Generic;

namespace ObvoRia {
    internal class NameValueList {
        private Dictionary<string, string> _innerDic;

        public NameValueList() {
            _innerDic = new Dictionary<string, string>();
        }
        /// <summary>
        /// x only sets the starting capacity, and the list still grows past it.
        /// </summary>
        public NameValueList(int x) {
            _innerDic = new Dictionary<string, string>(x);
        }
        public void Add(string name, string value) {
            _innerDic.Add(name, value);
        }
        public int Count {
            get { return _innerDic.Count; }
        }
        public Dictionary<string, string>.Enumerator GetEnumerator() {
            return _innerDic.GetEnumerator();
        }
        // indexer allows direct access to inner dictionary
        public string this[string index] {
            get {
                if (_innerDic.ContainsKey(index)) {
                    return _innerDic[index];
                } else {
                    return string.Empty;
                }
            }
            set {
                // This uses Add rather than assignment, so setting a name that is already present
                // throws ArgumentException instead of overwriting it.
                _innerDic.Add(index, value);
            }
        }
    }
}
