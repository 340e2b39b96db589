// Stand-in for WMI (System.Management): paths, scopes (namespaces of the repository file) and query holders.
using System;

namespace System.Management
{
    /// <summary>A WMI path: [\\server\]namespace[:Class[.Key=value,...|=@]] or a bare class name.</summary>
    public class ManagementPath
    {
        internal const string DefaultNamespace = @"root\cimv2";

        public ManagementPath() { }

        public ManagementPath(string path)
        {
            Path = path;
        }

        public string Server { get; set; } = string.Empty;
        public string NamespacePath { get; set; } = string.Empty;
        public string RelativePath { get; set; } = string.Empty;

        public string ClassName
        {
            get
            {
                int end = RelativePath.IndexOfAny(new[] { '.', '=' });
                return end < 0 ? RelativePath : RelativePath.Substring(0, end);
            }
        }

        public bool IsClass => RelativePath.Length > 0 && RelativePath == ClassName;

        public string Path
        {
            get
            {
                string text = NamespacePath;
                if (Server.Length > 0 && text.Length > 0)
                    text = @"\\" + Server + @"\" + text;
                if (RelativePath.Length == 0)
                    return text;
                return text.Length == 0 ? RelativePath : text + ":" + RelativePath;
            }
            set
            {
                string text = (value ?? string.Empty).Trim().Replace('/', '\\');
                Server = string.Empty;
                if (text.StartsWith(@"\\"))
                {
                    int end = text.IndexOf('\\', 2);
                    Server = end < 0 ? text.Substring(2) : text.Substring(2, end - 2);
                    text = end < 0 ? string.Empty : text.Substring(end + 1);
                }
                text = text.TrimStart('\\');
                int colon = text.IndexOf(':');
                if (colon >= 0)
                {
                    NamespacePath = text.Substring(0, colon);
                    RelativePath = text.Substring(colon + 1);
                }
                else if (text.IndexOf('\\') >= 0 || text.StartsWith("root", StringComparison.OrdinalIgnoreCase))
                {
                    NamespacePath = text;
                    RelativePath = string.Empty;
                }
                else
                {
                    NamespacePath = string.Empty;
                    RelativePath = text;
                }
            }
        }

        public override string ToString() => Path;
    }

    /// <summary>A namespace of the repository file; Connect fails when the file has no such namespace.</summary>
    public class ManagementScope
    {
        private ConnectionOptions options = new ConnectionOptions();

        public ManagementScope() : this(new ManagementPath(ManagementPath.DefaultNamespace)) { }

        public ManagementScope(string path) : this(new ManagementPath(path)) { }

        public ManagementScope(string path, ConnectionOptions options) : this(new ManagementPath(path), options) { }

        public ManagementScope(ManagementPath path) : this(path, null) { }

        public ManagementScope(ManagementPath path, ConnectionOptions options)
        {
            Path = path ?? new ManagementPath(ManagementPath.DefaultNamespace);
            Options = options;
        }

        public ManagementPath Path { get; set; }

        public ConnectionOptions Options
        {
            get => options;
            set => options = value ?? new ConnectionOptions();
        }

        public bool IsConnected { get; private set; }

        internal string NamespaceName =>
            string.IsNullOrEmpty(Path?.NamespacePath) ? ManagementPath.DefaultNamespace : Path.NamespacePath;

        /// <summary>
        /// Server and Options play no part here: every scope reads the local repository file,
        /// whereas System.Management connects to the named machine with the given credentials.
        /// </summary>
        public void Connect()
        {
            Repository.Load().Namespace(NamespaceName);
            IsConnected = true;
        }
    }

    public abstract class ManagementQuery
    {
        private string queryString = string.Empty;

        protected ManagementQuery() { }

        protected ManagementQuery(string query)
        {
            QueryString = query;
        }

        public virtual string QueryLanguage { get; set; } = "WQL";

        public virtual string QueryString
        {
            get => queryString;
            set => queryString = value ?? string.Empty;
        }

        public override string ToString() => QueryString;
    }

    public class ObjectQuery : ManagementQuery
    {
        public ObjectQuery() { }

        public ObjectQuery(string query) : base(query) { }
    }

    public class WqlObjectQuery : ObjectQuery
    {
        public WqlObjectQuery() { }

        public WqlObjectQuery(string query) : base(query) { }
    }

    /// <summary>Takes a whole SELECT statement or just a class name.</summary>
    public class SelectQuery : WqlObjectQuery
    {
        public SelectQuery() { }

        public SelectQuery(string queryOrClassName)
            : base(queryOrClassName != null && !queryOrClassName.TrimStart().StartsWith("select", StringComparison.OrdinalIgnoreCase)
                ? "SELECT * FROM " + queryOrClassName.Trim()
                : queryOrClassName) { }

        public SelectQuery(string className, string condition)
            : base("SELECT * FROM " + className + (string.IsNullOrEmpty(condition) ? string.Empty : " WHERE " + condition)) { }
    }

    public class EventQuery : ManagementQuery
    {
        public EventQuery() { }

        public EventQuery(string query) : base(query) { }
    }

    public class WqlEventQuery : EventQuery
    {
        public WqlEventQuery() { }

        public WqlEventQuery(string queryOrEventClassName)
            : base(queryOrEventClassName != null && !queryOrEventClassName.TrimStart().StartsWith("select", StringComparison.OrdinalIgnoreCase)
                ? "SELECT * FROM " + queryOrEventClassName.Trim()
                : queryOrEventClassName) { }

        public WqlEventQuery(string eventClassName, string condition)
            : base("SELECT * FROM " + eventClassName + (string.IsNullOrEmpty(condition) ? string.Empty : " WHERE " + condition)) { }
    }
}
