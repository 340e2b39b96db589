using System.Runtime.InteropServices;

namespace mshtml
{
    /// <summary>
    /// Local COM interop declaration of the base document interface; IHTMLDocument2 derives from it and
    /// declares the members used.
    /// </summary>
    [ComImport, Guid("626FC520-A41E-11CF-A731-00A0C9082637"), TypeIdentifier]
    public interface IHTMLDocument
    {
    }
}
