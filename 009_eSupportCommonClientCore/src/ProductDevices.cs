/*
 * Holds three XML documents, for product, devices and drivers, as public fields.
 */
using System.Xml;
namespace eSupport.Common.Client.Core
{
  public class ProductDevices
  {
    public XmlDocument ProductXML;
    public XmlDocument DevicesXML;
    public XmlDocument DriversXML;
  }
}
