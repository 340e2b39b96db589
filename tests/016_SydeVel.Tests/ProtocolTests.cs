/*
 * Checks the envelope rules the service applies before any handler, each over its own PipeClient
 * connection. An unlicensed session gets 20009, then 20010 and a closed pipe. A sequence gap gives
 * 20010 and closes the pipe, a wrong source and target gives 20000, and an unknown message id
 * gives 20002.
 */
using FSharp.Data;
using Xunit;

/// <summary>The checks every message passes before its handler: licence, sequence, source and target, message id.</summary>
[Collection("service")]
public class ProtocolTests
{
    private readonly ServiceFixture service;
    public ProtocolTests(ServiceFixture service) { this.service = service; }

    [Fact]
    public void Without_a_licence_commands_are_refused_and_the_next_message_ends_the_session()
    {
        using (var client = new PipeClient(service, authenticated: false))
        {
            client.Send("HwDeviceList", "GetSysInfo");
            JsonValue refused = client.Read();
            Assert.Equal("HwDeviceList", PipeClient.Header(refused, "MessageID"));
            Assert.False(PipeClient.Status(refused));
            Assert.Equal(20009, PipeClient.ErrorNumber(refused));
            // The refusal echoes the client's current sequence number in MetaData.
            Assert.Equal(client.Sequence, refused.GetProperty("MetaData").GetProperty("SequenceNumber").AsInteger());

            client.Send("HwDiagList", "GetDiagsInfo");
            // A second message from the unlicensed client ends the session with 20010, and the
            // pipe then closes.
            Assert.Equal(20010, PipeClient.ErrorNumber(client.Read()));
            Assert.Null(client.Read());
        }
    }

    [Fact]
    public void A_skipped_sequence_number_ends_the_session()
    {
        using (var client = new PipeClient(service, authenticated: true))
        {
            // The message at sequence 5 passes the sequence check and fails only on its body with
            // 20001; sending 7 next skips 6.
            client.SendRaw(PipeClient.Envelope("JobStatus", "Get", "{\"JobID\":\"nope\"}", sequence: 5));
            Assert.Equal(20001, PipeClient.ErrorNumber(client.Read()));
            client.SendRaw(PipeClient.Envelope("JobStatus", "Get", "{\"JobID\":\"nope\"}", sequence: 7));
            JsonValue error = client.Read();
            Assert.Equal(20010, PipeClient.ErrorNumber(error));
            Assert.Contains("expected", error.GetProperty("MessageHeader").GetProperty("ErrorDetails").GetProperty("Description").AsString());
            Assert.Null(client.Read());
        }
    }

    [Fact]
    public void Wrong_source_or_target_and_unknown_ids_are_refused()
    {
        using (var client = new PipeClient(service, authenticated: true))
        {
            // Source PcDr with target Core is refused with 20000.
            client.SendRaw(PipeClient.Envelope("HwDiagList", "GetDiagsInfo", sequence: 1, source: "PcDr", target: "Core"));
            Assert.Equal(20000, PipeClient.ErrorNumber(client.Read()));
        }
        using (var client = new PipeClient(service, authenticated: true))
        {
            // Warranty is an unknown message id, refused with 20002 and echoed in the header.
            client.SendRaw(PipeClient.Envelope("Warranty", "GetWarranty", sequence: 1));
            JsonValue error = client.Read();
            Assert.Equal(20002, PipeClient.ErrorNumber(error));
            Assert.Equal("Warranty", PipeClient.Header(error, "MessageID"));
        }
    }
}
