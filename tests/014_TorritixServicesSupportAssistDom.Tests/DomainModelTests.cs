/*
 * Checks domain model behaviour at the serialisation boundary. Messages must survive a JSON round
 * trip, and the acknowledgement flag is read leniently. Contacts round-trip through
 * CustomerContactUtility with their country codes normalised. The remaining tests cover static
 * response event notification, enum name parsing that prefers exact case, and error text
 * formatting.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Torritix.Services.SupportAssist.DomainModel;
using Torritix.Services.SupportAssist.DomainModel.ErrorCode;
using Torritix.Services.SupportAssist.UtilityFiles;
using Xunit;

public class DomainModelTests
{
    [Fact]
    public void BaseModel_RoundTripsThroughJson()
    {
        var request = new BaseModel
        {
            MetaData = new MetaData { SequenceNumber = 7, Source = ClientSource.UI, Target = ClientSource.PCDR, Version = "1.0", SessionSignature = "sig", AckRequired = true },
            MessageHeader = new MessageHeader { MessageID = "42", Command = "RunDiags", Status = true, Message = new Dictionary<string, object> { { "JobID", "J1" } } },
            MessageDetails = new List<MessageDetails> { new MessageDetails { LineNo = "1", LogEntry = "started" } }
        };

        // ToString yields JSON here, since the next line reads it straight back with Json.NET. The
        // round trip covers enums, numbers, a bool, an object dictionary and a list.
        string json = request.ToString();
        BaseModel back = JsonConvert.DeserializeObject<BaseModel>(json);

        Assert.Equal(ClientSource.PCDR, back.MetaData.Target);
        Assert.Equal(7, back.MetaData.SequenceNumber);
        Assert.True(back.MetaData.AckRequired);
        Assert.Equal("RunDiags", back.MessageHeader.Command);
        // The dictionary is typed as object, so Json.NET reads the JSON string value back as a
        // string and it compares equal to "J1".
        Assert.Equal("J1", back.MessageHeader.Message["JobID"]);
        Assert.Equal("started", back.MessageDetails[0].LogEntry);
    }

    /// <summary>
    /// Only a JSON null, the literal false and the string "FALSE" give false. Anything else gives
    /// true, including the string "no" and the number 0.
    /// </summary>
    [Theory]
    [InlineData("null", false)]
    [InlineData("\"FALSE\"", false)]
    [InlineData("false", false)]
    [InlineData("\"no\"", true)]
    [InlineData("0", true)]
    [InlineData("true", true)]
    public void MetaData_AckRequired_IsReadLeniently(string token, bool expected)
    {
        var metaData = JsonConvert.DeserializeObject<MetaData>("{\"AckRequired\":" + token + "}");
        Assert.Equal(expected, metaData.AckRequired);
    }

    [Fact]
    public void ResponseEventHandler_RaisesOnDiagResponseWithTheNewResponse()
    {
        var response = new BaseModel { MessageHeader = new MessageHeader { Command = "DiagResult" } };
        BaseModel seen = null;
        // The handler stores e.Message so the test can check that the event carries the very
        // instance that was assigned.
        System.EventHandler<MessageEventArguments> handler = (sender, e) => seen = e.Message;
        ResponseEventHandler.OnDiagResponse += handler;
        // The event is static, so the finally block removes the handler even if the assignment
        // throws. Otherwise a leftover subscriber would keep receiving later responses.
        try
        {
            ResponseEventHandler.Response = response;
        }
        finally
        {
            ResponseEventHandler.OnDiagResponse -= handler;
        }

        Assert.Same(response, seen);
        // Response still holds the assigned instance after the event has fired.
        Assert.Same(response, ResponseEventHandler.Response);
    }

    [Fact]
    public void CustomerContact_SerialisesAndComparesByContent()
    {
        var contact = new CustomerContact(new Address { City = "Austin", Country = "US:en" }) { FirstName = "Ann", Email = "ann@example.com" };
        string text = CustomerContactUtility.Serialize(contact);

        CustomerContact back = CustomerContactUtility.DeSerialize(text);
        Assert.Equal("US:en", back.ShippingAddress.Country);
        Assert.Equal("Austin", back.ShippingAddress.City);

        // Equals compares by content. Changing only Email after the round trip makes the two
        // contacts unequal, and comparing with null returns false rather than throwing.
        Assert.True(back.Equals(contact));
        back.Email = "other@example.com";
        Assert.False(back.Equals(contact));
        Assert.False(contact.Equals(null));
    }

    [Fact]
    public void CustomerContact_KeepsHyphensInTheCountryAndReadsTheOldDashForm()
    {
        // A coded country keeps the hyphen inside the name through serialisation, and the
        // constructor leaves the country unchanged.
        var coded = new CustomerContact(new Address { Country = "245:Guinea-Bissau" });
        Assert.Equal("245:Guinea-Bissau", CustomerContactUtility.DeSerialize(CustomerContactUtility.Serialize(coded)).ShippingAddress.Country);
        Assert.Equal("245:Guinea-Bissau", coded.ShippingAddress.Country);
        var plain = new CustomerContact(new Address { Country = "Timor-Leste" });
        Assert.Equal("Timor-Leste", CustomerContactUtility.DeSerialize(CustomerContactUtility.Serialize(plain)).ShippingAddress.Country);

        // Stored before: the ':' after the code was written as '-'.
        string old = SerializeDeserializeUtility<CustomerContact>.Serialize(new CustomerContact(new Address { Country = "67-India" }));
        // In the old stored form, a dash separated the code from the name. Reading it turns only
        // that dash into a colon, so "67-India" becomes "67:India".
        Assert.Equal("67:India", CustomerContactUtility.DeSerialize(old).ShippingAddress.Country);
        // A null contact serialises to an empty string.
        Assert.Equal(string.Empty, CustomerContactUtility.Serialize((CustomerContact)null));
    }

    [Fact]
    public void CustomerContact_CollectionRoundTripsAndBadTextGivesNull()
    {
        var list = new List<CustomerContact> { new CustomerContact { FirstName = "A" }, new CustomerContact { FirstName = "B" } };
        List<CustomerContact> back = CustomerContactUtility.DeSerializeCollection(CustomerContactUtility.Serialize(list));
        Assert.Equal(new[] { "A", "B" }, back.ConvertAll(c => c.FirstName));
        // Text that does not deserialise gives null instead of an exception.
        Assert.Null(CustomerContactUtility.DeSerialize("not xml"));
    }

    [Fact]
    public void EnumUtility_ParsesClientApiNamesExactThenAnyCaseElseDefault()
    {
        // Parse tries an exact-case match first, then any case. ClientApiKeys has both WSPort and
        // WsPort, so the exact match must win. A null or unknown name gives the enum's default.
        Assert.Equal(ClientApi.LaunchToolKit, EnumUtility<ClientApi>.Parse("LaunchToolKit"));
        Assert.Equal(ClientApi.LaunchToolKit, EnumUtility<ClientApi>.Parse("launchtoolkit"));
        Assert.Equal(ClientApiKeys.WSPort, EnumUtility<ClientApiKeys>.Parse("WSPort"));
        Assert.Equal(ClientApiKeys.WsPort, EnumUtility<ClientApiKeys>.Parse("WsPort"));
        Assert.Equal(default(ClientApi), EnumUtility<ClientApi>.Parse(null));
        Assert.Equal(default(ClientApi), EnumUtility<ClientApi>.Parse("NoSuchApi"));
    }

    [Fact]
    public void ErrorInfo_Details_GivesCodeAndDescription()
    {
        Assert.Equal("E100 : Disk failure", new ErrorInfo { Code = "E100", Description = "Disk failure" }.Details());
        // Without a description, the result ends at the colon with no trailing space.
        Assert.Equal("E1 :", new ErrorInfo { Code = "E1" }.Details());
    }
}
