/*
 * Checks the charts that GraphService runs from stored SQL in the graph table, using the test
 * database. Each test inserts its own chart rows. Their SQL reads only transactions tagged with a
 * marker in refPaymentProviderID, so rows from other tests do not change the sums. The stored SQL
 * holds {startDate} and {endDate}, and the expected numbers hold only if the service fills these
 * in with the dates it is given. The tests also fix the error each method gives for bad dates, and
 * the empty result for an unknown chart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Model;
using MySql.Data.MySqlClient;
using Services;
using Xunit;

/// <summary>
/// Charts over fines_test: each test stores its own charts and marks its transactions with the
/// chart's title.
/// </summary>
public class GraphServiceTests : IDisposable
{
    /// <summary>
    /// To has no time, so BETWEEN compares against midnight, and a payment on the next day falls
    /// outside the range.
    /// </summary>
    private const string From = "2026-02-01", To = "2026-03-01";
    /// <summary>
    /// xUnit builds one instance per test, so each test opens its own connection and Dispose closes
    /// it.
    /// </summary>
    private readonly MySqlConnection con = TestDb.Open();

    public void Dispose() => con.Dispose();

    /// <summary>
    /// The x and y columns are fixed to label and total, the aliases that the stored queries in
    /// these tests use.
    /// </summary>
    private void AddGraph(string type, string title, string query, int active = 1) =>
        TestDb.Run(con, "INSERT INTO graph (strGraphType, strGraphTitle, strGraphData, blnActive, strGraphDescription, strXColumn, strYColumn) VALUES (@p0, @p1, @p2, @p3, 'test chart', 'label', 'total')", type, title, query, active);

    /// <summary>Three transactions between From and To, one after.</summary>
    private void AddTransactions(string marker)
    {
        // Within the range are two Paid rows, worth 100.50 and 50, and one Failed row worth 20.
        // The Paid row of 999 comes after To and must not be counted.
        foreach (var (status, amount, paid) in new[] { ("Paid", "100.50", "2026-02-01 10:00"), ("Paid", "50", "2026-02-10"), ("Failed", "20", "2026-02-15"), ("Paid", "999", "2026-03-02") })
            TestDb.Run(con, "INSERT INTO transaction (refPaymentProviderID, strAmount, strStatus, dtPaid) VALUES (@p0, @p1, @p2, @p3)", marker, amount, status, paid);
    }

    /// <summary>
    /// The doubled braces emit literal {startDate} and {endDate} for the service to replace. The
    /// group argument adds a GROUP BY or ORDER BY tail.
    /// </summary>
    private static string Marked(string marker, string select, string group = "") =>
        $"SELECT {select} FROM transaction WHERE refPaymentProviderID = '{marker}' AND dtPaid BETWEEN '{{startDate}}' AND '{{endDate}}' {group}";

    [Fact]
    public void LoadGraphSettingsReturnsOnlyActiveCharts()
    {
        AddGraph("bar", "Active chart", "SELECT 1");
        AddGraph("bar", "Inactive chart", "SELECT 1", 0);

        var graphs = GraphService.LoadGraphSettings(con);

        // The predicate skips any other charts already stored, but it fails if this title is
        // missing or appears twice.
        var active = Assert.Single(graphs, g => g.GraphTitle == "Active chart");
        Assert.Equal(("bar", "SELECT 1", "label", "total"), (active.GraphType, active.GraphQuery, active.GraphX, active.GraphY));
        Assert.DoesNotContain(graphs, g => g.GraphTitle == "Inactive chart");
    }

    [Theory]
    [InlineData("pie")]
    [InlineData("table")]
    [InlineData("bar")]
    public void ChartRunsItsStoredQueryForTheDates(string type)
    {
        string title = $"Amount by status {type}";
        // The title is also the marker, so the three chart types, each with its own title, never
        // read each other's transactions.
        AddGraph(type, title, Marked(title, "strStatus AS label, SUM(strAmount) AS total", "GROUP BY strStatus ORDER BY strStatus"));
        AddTransactions(title);

        object rows = type switch
        {
            "pie" => GraphService.GetPieChart(con, title, From, To),
            "table" => GraphService.GetTable(con, title, From, To),
            _ => GraphService.BarGraphFamily(con, new Graph { GraphTitle = title }, From, To)
        };

        // The sums per status are Failed 20 and Paid 100.50 + 50 = 150.5, with the 999 row left
        // out. All three methods are expected to return a list of row dictionaries keyed by alias.
        Assert.Equal(new[] { "Failed=20", "Paid=150.5" },
            ((List<object>)rows).Cast<IDictionary<string, object>>().Select(r => $"{r["label"]}={r["total"]}"));
    }

    [Fact]
    public void TotalCounterGivesTheCountOrTheCountPerLabel()
    {
        AddGraph("counter", "Payments", Marked("Payments", "COUNT(*)"));
        // Both counters use the marker Payments, so they read the same three rows in range.
        AddGraph("counter", "Payments by status", Marked("Payments", "COUNT(*), strStatus", "GROUP BY strStatus"));
        AddTransactions("Payments");

        Assert.Equal(3, GraphService.TotalCounter(con, "Payments", From, To));
        // A single column gives the count itself. A second column makes TotalCounter return a map
        // from that column to the count as text, here Paid 2 and Failed 1.
        Assert.Equal(new Dictionary<string, string> { ["Paid"] = "2", ["Failed"] = "1" }, GraphService.TotalCounter(con, "Payments by status", From, To));
    }

    [Fact]
    public void InvalidDatesAreRefused()
    {
        AddGraph("pie", "Dated chart", "SELECT 1 AS one");

        // Bad dates are refused in different ways. GetPieChart throws InvalidDataException,
        // BarGraphFamily and TotalCounter throw a plain Exception with another message, and
        // GetTable returns no rows.
        Assert.Equal("Invalid Dates supplied", Assert.Throws<InvalidDataException>(() => GraphService.GetPieChart(con, "Dated chart", "2026-13-45", To)).Message);
        Assert.Equal("Invalid dates entered", Assert.Throws<Exception>(() => GraphService.BarGraphFamily(con, new Graph { GraphTitle = "Dated chart" }, From, "someday")).Message);
        Assert.Equal("Invalid dates entered", Assert.Throws<Exception>(() => GraphService.TotalCounter(con, "Dated chart", "never", To)).Message);
        Assert.Empty(GraphService.GetTable(con, "Dated chart", From, "someday"));
    }

    [Fact]
    public void UnknownChartOrMissingDatesGiveNoRows()
    {
        // An unknown title gives empty rows or a zero count, not an error. The last two calls
        // leave out the dates, which these methods allow.
        Assert.Empty(GraphService.GetPieChart(con, "No such chart", From, To));
        Assert.Empty(GraphService.GetTable(con, "No such chart", From, To));
        Assert.Empty((List<object>)GraphService.BarGraphFamily(con, new Graph { GraphTitle = "No such chart" }, From, To));
        Assert.Equal(0, GraphService.TotalCounter(con, "No such chart", From, To));
        Assert.Empty(GraphService.GetPieChart(con, "No such chart"));
        Assert.Equal(0, GraphService.TotalCounter(con, "No such chart"));
    }

    [Fact]
    public void NedBankTableListsTransactionsWithTheirInfringementCount()
    {
        // AddPayment stores one infringement, and this insert adds a second, so
        // Number_of_Infringements must show 2.
        var (transaction, _) = TestDb.AddPayment(con, "eNaTIS", "BANK/1", "JMPD", "150.50");
        TestDb.Run(con, "INSERT INTO infringement (refTrasactionID, strInfringementNumber, strInfringementSource, strAmount) VALUES (@p0, 'BANK/2', 'eNaTIS', '0')", transaction);

        var row = Assert.Single(GraphService.GetNedBankTable(con), t => t.TransactionID == transaction);

        // The amount text 150.50 comes back as the number 150.5. The provider and receipt values
        // are the ones AddPayment writes.
        Assert.Equal((150.5, 2, "IVERI-1", "R-1", "Paid"), (row.Amount, row.Number_of_Infringements, row.iVeri_TX_ID, row.Receipt_Number, row.Status));
        // The date is compared after parsing, so the check does not depend on the text format
        // returned.
        Assert.Equal(new DateTime(2026, 3, 4, 10, 30, 0), DateTime.Parse(row.Date_Received));
    }
}
