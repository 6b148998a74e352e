/*
 * Runs PaymentService's load and settlement against the test database and the payment API named by
 * IFORCE_ENATIS_API_BASE_URL, then reads the rows back. Load gives LoadInfringements a query for
 * chosen infringement ids and gets the iForce list first and the eNaTIS list second. Each test
 * passes one list to the matching Process method. The API accepts some TEST/ notices and refuses
 * TEST/UNKNOWN with a 404. Two tests use WithApi to point the address at a local listener, to
 * check a dropped connection and a refusal without a JSON body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Model;
using MySql.Data.MySqlClient;
using Xunit;

/// <summary>
/// Settlement against fines_test and the payment API stand-in; the TEST/ fines in
/// stubs/fines.json are the tests' own.
/// </summary>
public class PaymentServiceTests : IDisposable
{
    private readonly MySqlConnection con = TestDb.Open();
    /// <summary>
    /// The service is built in the constructor because a field initializer cannot use con.
    /// </summary>
    private readonly PaymentService service;

    public PaymentServiceTests() { service = new PaymentService(con); }

    public void Dispose() => con.Dispose();

    private List<InfringementPayment>[] Load(params int[] infringementIds)
    {
        // The iForce rows go into lists[0] and the eNaTIS rows into lists[1], and the assertions
        // rely on this.
        var lists = new[] { new List<InfringementPayment>(), new List<InfringementPayment>() };
        // Appending 0 keeps the IN list from being empty, which would be invalid SQL. No
        // infringement has id 0, as the last check of the first test shows.
        service.LoadInfringements("SELECT i.InfringementID, t.TransactionID, i.strInfringementNumber, i.strInfringementSource, i.strStatus, i.strAmount, t.dtPaid, i.strIssuingAuthority, t.strRecieptNumber, i.intSettlementTries " +
            $"FROM infringement i JOIN transaction t ON t.TransactionID = i.refTrasactionID WHERE i.InfringementID IN ({string.Join(",", infringementIds.Append(0))})", lists[0], lists[1]);
        return lists;
    }

    private object Transaction(int id, string column) => TestDb.Run(con, $"SELECT {column} FROM transaction WHERE TransactionID = @p0", id);
    private object Infringement(int id, string column) => TestDb.Run(con, $"SELECT {column} FROM infringement WHERE InfringementID = @p0", id);
    /// <summary>
    /// Counts the log rows PaymentService wrote for a transaction, matched by its reference text
    /// and the user LORVAFEN.
    /// </summary>
    private long Logs(int transaction) => (long)TestDb.Run(con, "SELECT COUNT(*) FROM log WHERE strReference = @p0 AND strUser = 'LORVAFEN'", $"Transaction: {transaction}");

    [Fact]
    public void LoadInfringementsSplitsBySourceAndReadsEveryField()
    {
        var (iForceTx, iForceId) = TestDb.AddPayment(con, "iForce", "LOAD/1", "AUTH", "120.75", 2);
        var (eNatisTx, eNatisId) = TestDb.AddPayment(con, "eNaTIS", "LOAD/2", "JMPD", "80");

        var lists = Load(iForceId, eNatisId);

        var iForce = Assert.Single(lists[0]);
        // The amount text 120.75 is read as a number and the tries come from the row.
        // ReceiptNumber is the R-1 that AddPayment stores on the transaction.
        Assert.Equal((iForceId, iForceTx, "LOAD/1", "Paid", 120.75, "AUTH", "R-1", 2, 1),
            (iForce.InfringementID, iForce.TransactionId, iForce.NoticeNumber, iForce.strStatus, iForce.PaymentAmount, iForce.IssuingAuthority, iForce.ReceiptNumber, iForce.IntSettlementTries, iForce.PaymentProvider));
        Assert.Equal(new DateTime(2026, 3, 4, 10, 30, 0), DateTime.Parse(iForce.PaymentDate));
        var eNatis = Assert.Single(lists[1]);
        Assert.Equal((eNatisId, eNatisTx, "LOAD/2", 80.0), (eNatis.InfringementID, eNatis.TransactionId, eNatis.NoticeNumber, eNatis.PaymentAmount));
        // When no row matches, LoadInfringements returns false, and Program uses this to skip
        // sending.
        Assert.False(service.LoadInfringements("SELECT * FROM infringement WHERE InfringementID = 0", new(), new()));
    }

    [Theory]
    [InlineData("eNaTIS", "TEST/ENATIS/1", "250.00", "PayResult: PAID. InvoiceNumber: INV")]
    [InlineData("iForce", "TEST/IFORCE/1", "400.50", "TransactionID: IF")]
    public async Task FirstAttemptSettlesAcceptedAndMarksRefused(string source, string notice, string amount, string answer)
    {
        var (paidTx, paidId) = TestDb.AddPayment(con, source, notice, "TEST", amount);
        var (refusedTx, refusedId) = TestDb.AddPayment(con, source, "TEST/UNKNOWN", "TEST", amount);
        var lists = Load(paidId, refusedId);

        if (source == "iForce") await service.ProcessIForcePayments(lists[0]);
        else await service.ProcessENatisPayments(lists[1]);

        // An accepted payment moves intPaid from PAID to SETTLED and both statuses to Source
        // Approved Payment. The stored response starts with the source's own reference.
        Assert.Equal("SETTLED", Transaction(paidTx, "intPaid"));
        Assert.Equal("Source Approved Payment", Transaction(paidTx, "strStatus"));
        Assert.Equal("Source Approved Payment", Infringement(paidId, "strStatus"));
        Assert.StartsWith(answer, (string)Infringement(paidId, "strSourceResponse"));
        // A refusal leaves intPaid as PAID, sets Source Failed Payment, counts one try and stores
        // the status code and description.
        Assert.Equal("PAID", Transaction(refusedTx, "intPaid"));
        Assert.Equal("Source Failed Payment", Transaction(refusedTx, "strStatus"));
        Assert.Equal("Source Failed Payment", Infringement(refusedId, "strStatus"));
        Assert.Equal(1, Infringement(refusedId, "intSettlementTries"));
        Assert.Equal("StatusCode: 404. Description: Infringement TEST/UNKNOWN not found", Infringement(refusedId, "strSourceResponse"));
        Assert.True(Logs(refusedTx) > 0);
        // Only the iForce path is expected to log the accepted payment as well.
        if (source == "iForce") Assert.True(Logs(paidTx) > 0);
    }

    [Theory]
    [InlineData("eNaTIS")]
    [InlineData("iForce")]
    public async Task RetryRefusalCountsTriesAndReportsPastThree(string source)
    {
        // Stored tries of 1 and 3 stand for earlier attempts, and each refusal adds one.
        var (_, secondId) = TestDb.AddPayment(con, source, "TEST/UNKNOWN", "TEST", "10", 1);
        var (lastTx, lastId) = TestDb.AddPayment(con, source, "TEST/UNKNOWN", "TEST", "10", 3);
        var lists = Load(secondId, lastId);
        var problems = new List<InfringementPayment>();

        if (source == "iForce") await service.ProcessIForcePayments(lists[0], problems);
        else await service.ProcessENatisPayments(lists[1], problems);

        Assert.Equal(2, Infringement(secondId, "intSettlementTries"));
        Assert.Equal(4, Infringement(lastId, "intSettlementTries"));
        Assert.StartsWith("StatusCode: 404.", (string)Infringement(lastId, "strSourceResponse"));
        // Only the row that goes past three, 3 + 1 = 4, is reported as a problem. The row at 2 is
        // not.
        Assert.Equal(lastId, Assert.Single(problems).InfringementID);
        Assert.True(Logs(lastTx) > 0);
    }

    [Fact]
    public async Task UnreachableApiSkipsTheRowAndSettlesTheNext()
    {
        var (lostTx, lostId) = TestDb.AddPayment(con, "eNaTIS", "TEST/LOST", "TEST", "100.00");
        var (paidTx, paidId) = TestDb.AddPayment(con, "eNaTIS", "TEST/ENATIS/2", "TEST", "100.00");
        var lists = Load(lostId, paidId);
        // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // The proxy drops the first connection and forwards the second to the real API. So the
        // second payment is expected to go out on a new connection.
        var forwarding = DropFirstThenForward(listener, new Uri(classes.Constants.IFORCE_ENATIS_API_BASE_URL));
        await WithApi($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/", () => service.ProcessENatisPayments(lists[1]));

        // A failed send is logged once and changes nothing else. The transaction stays PAID and
        // the infringement stays Paid, so the row is not counted as a refusal and loads again as a
        // new payment.
        Assert.Equal(1L, Logs(lostTx));
        Assert.Equal("PAID", Transaction(lostTx, "intPaid"));
        Assert.Equal("Paid", Infringement(lostId, "strStatus"));
        Assert.Equal("SETTLED", Transaction(paidTx, "intPaid"));
        // Awaiting the proxy at the end waits for the forwarded exchange to close and raises any
        // error it hit.
        await forwarding;
    }

    [Fact]
    public async Task RefusalWithoutJsonBodyIsStillCounted()
    {
        var (_, firstId) = TestDb.AddPayment(con, "iForce", "TEST/GATEWAY/1", "TEST", "10");
        var (_, secondId) = TestDb.AddPayment(con, "eNaTIS", "TEST/GATEWAY/2", "TEST", "10");
        var lists = Load(firstId, secondId);
        // This listener only finds a free port, and it is stopped so that HttpListener can bind
        // that port.
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        using var gateway = new HttpListener();
        gateway.Prefixes.Add($"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/");
        port.Stop();
        gateway.Start();
        // A background loop answers every request with 502 and an empty body.
        _ = Task.Run(async () => { while (true) { var call = await gateway.GetContextAsync(); call.Response.StatusCode = 502; call.Response.Close(); } });
        await WithApi(gateway.Prefixes.Single(), async () =>
        {
            await service.ProcessIForcePayments(lists[0]);
            await service.ProcessENatisPayments(lists[1]);
            // The retry pass reuses the lists loaded before the first pass, and the test expects
            // the stored count to still end at 1.
            await service.ProcessIForcePayments(lists[0], new());
            await service.ProcessENatisPayments(lists[1], new());
        });

        foreach (int id in new[] { firstId, secondId })
        {
            Assert.Equal(1, Infringement(id, "intSettlementTries"));
            // The description is empty because the reply has no body, yet the refusal is still
            // stored.
            Assert.Equal("StatusCode: 502. Description: ", Infringement(id, "strSourceResponse"));
        }
    }

    /// <summary>Runs the payments with the API setting pointed at the URL, then puts it back.</summary>
    private static async Task WithApi(string url, Func<Task> run)
    {
        // Constants reads the variable on each access, so changing it redirects the calls made
        // during run.
        string api = classes.Constants.IFORCE_ENATIS_API_BASE_URL;
        Environment.SetEnvironmentVariable("IFORCE_ENATIS_API_BASE_URL", url);
        try
        {
            await run();
        }
        finally
        {
            // Restoring it in finally keeps a failing run from leaving later tests on the local
            // address. Tests run one at a time, so no other test sees the change.
            Environment.SetEnvironmentVariable("IFORCE_ENATIS_API_BASE_URL", api);
        }
    }

    /// <summary>Closes the first connection unanswered, then passes the second through to the API.</summary>
    private static async Task DropFirstThenForward(TcpListener listener, Uri api)
    {
        // Linger on with a zero timeout makes the close reset the connection, so the client sees a
        // broken connection rather than an empty reply.
        using (var dropped = await listener.AcceptTcpClientAsync())
            dropped.Client.LingerState = new LingerOption(true, 0);
        using var client = await listener.AcceptTcpClientAsync();
        using var server = new TcpClient();
        await server.ConnectAsync(api.Host, api.Port);
        // Requests flow to the API in the background. The awaited copy ends when the API closes
        // its side.
        _ = client.GetStream().CopyToAsync(server.GetStream());
        await server.GetStream().CopyToAsync(client.GetStream());
    }
}
