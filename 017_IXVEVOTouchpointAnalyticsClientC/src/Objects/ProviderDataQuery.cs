using System;
using System.Management;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// A WQL query a provider reads row by row: MoveNext, then Read* of the current row's
    /// properties. The query runs at the first MoveNext, in root\cimv2 unless a namespace is given.
    /// </summary>
    public class ProviderDataQuery
    {
        private readonly ManagementObjectSearcher _searcher;
        private ManagementObjectCollection.ManagementObjectEnumerator _rows;

        public ProviderDataQuery(string query) : this(query, "root\\cimv2")
        {
        }

        public ProviderDataQuery(string query, string nameSpace)
        {
            _searcher = new ManagementObjectSearcher(nameSpace, query);
        }

        private ManagementBaseObject Current =>
            _rows?.Current ?? throw new InvalidOperationException("MoveNext has not returned a row.");

        public bool MoveNext()
        {
            if (_rows == null)
            {
                _rows = _searcher.Get().GetEnumerator();
            }
            return _rows.MoveNext();
        }

        /// <summary>
        /// The property as text, null when it has no value. An unknown property throws.
        /// </summary>
        public string ReadString(string property) => Current[property]?.ToString();

        /// <summary>
        /// The property as an int (0 when it has no value); throws when it is not a number in range.
        /// </summary>
        public int ReadInt(string property) => Convert.ToInt32(Current[property], System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Calls a method of the current row; out arguments are written back into args.
        /// </summary>
        public object InvokeMethod(string methodName, object[] args) => ((ManagementObject)Current).InvokeMethod(methodName, args);
    }
}
