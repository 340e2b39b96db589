namespace Torritix.Services.SupportAssist.DomainModel
{
    using System.IO;
    using System.Xml.Serialization;

    /// <summary>
    /// XML (XmlSerializer) text form of an object, used for contacts, the DDV alert files and the
    /// key and notification definition resources.
    /// </summary>
    public static class SerializeDeserializeUtility<T>
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(T));

        public static string Serialize(T value)
        {
            using (StringWriter writer = new StringWriter())
            {
                Serializer.Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static T DeSerialize(string value)
        {
            using (StringReader reader = new StringReader(value))
            {
                return (T)Serializer.Deserialize(reader);
            }
        }
    }
}
