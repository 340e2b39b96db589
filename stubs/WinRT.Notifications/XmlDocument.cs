// Stand-in for the Windows Runtime Windows.Data.Xml.Dom.XmlDocument (the toast content), over System.Xml.
namespace Windows.Data.Xml.Dom
{
    public sealed class XmlDocument
    {
        private readonly System.Xml.XmlDocument _document = new System.Xml.XmlDocument();

        /// <summary>Parses the markup; malformed markup throws, as the Windows parser does.</summary>
        public void LoadXml(string xml)
        {
            _document.LoadXml(xml);
        }

        public string GetXml()
        {
            return _document.OuterXml;
        }
    }
}
