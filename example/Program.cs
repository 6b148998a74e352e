// Does the Lambda functions' part: reads the database secret, runs every active chart for the two
// dates and the bank table, then settles new payments and retries at their sources.
// Each result is printed as the body of the API Gateway response that a Lambda function returns.
// Usage: dotnet run --project example -- START_DATE END_DATE
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using classes;
using Model;
using MySql.Data.MySqlClient;
using Services;

public static class Program
{
    /// <summary>
    /// The column order here is the one LoadInfringements reads, and the tests load with the same
    /// list. The status is appended by the caller as a quoted literal, so this text must end with
    /// the equals sign.
    /// </summary>
    private const string Payments = "SELECT i.InfringementID, t.TransactionID, i.strInfringementNumber, i.strInfringementSource, i.strStatus, i.strAmount, t.dtPaid, i.strIssuingAuthority, t.strRecieptNumber, i.intSettlementTries FROM infringement i JOIN transaction t ON t.TransactionID = i.refTrasactionID WHERE i.strStatus = ";

    /// <summary>
    /// Wrapping the result as a 200 response prints the same JSON, with result true and the
    /// payload, that the Lambda's caller receives.
    /// </summary>
    private static void Print(string name, object result) => Console.WriteLine($"{name}: {HttpService.CreateResponse(200, result).Body}");

    public static async Task<int> Main(string[] args)
    {
        try
        {
            DbUser db = SecretsManager.GetDBSecret();
            // One connection is used for the charts, the bank table and both payment passes.
            using var con = new MySqlConnection($"Server={db.host};Port={db.port};Database={db.dbname};Uid={db.username};Pwd={db.password}");
            con.Open();

            // Only active charts come back, so a chart is switched off in the graph table rather
            // than here.
            foreach (Graph graph in GraphService.LoadGraphSettings(con))
            {
                // The dates are read only in the arms that use them, so a missing argument throws
                // only once a known chart type is reached. An unknown type prints a null payload.
                object result = graph.GraphType switch
                {
                    "pie" => GraphService.GetPieChart(con, graph.GraphTitle, args[0], args[1]),
                    "table" => GraphService.GetTable(con, graph.GraphTitle, args[0], args[1]),
                    "bar" => GraphService.BarGraphFamily(con, graph, args[0], args[1]),
                    "counter" => GraphService.TotalCounter(con, graph.GraphTitle, args[0], args[1]),
                    _ => null
                };
                Print(graph.GraphTitle, result);
            }
            Print("Bank transactions", GraphService.GetNedBankTable(con));

            var service = new PaymentService(con);
            var iForce = new List<InfringementPayment>();
            var eNatis = new List<InfringementPayment>();
            // False means no rows, and then neither list is sent.
            if (service.LoadInfringements(Payments + "'Paid'", iForce, eNatis))
            {
                // The first pass gets no problem list, because only retries report rows that keep
                // failing.
                await service.ProcessIForcePayments(iForce);
                await service.ProcessENatisPayments(eNatis);
            }
            Print("New payments sent", new { iForce, eNatis });

            // The lists are emptied so that the retry load does not also hold the payments already
            // sent.
            iForce.Clear();
            eNatis.Clear();
            // The retry calls fill these lists with rows that have failed more than three times.
            var problems = new { iForce = new List<InfringementPayment>(), eNatis = new List<InfringementPayment>() };
            if (service.LoadInfringements(Payments + "'Source Failed Payment'", iForce, eNatis))
            {
                await service.ProcessIForcePayments(iForce, problems.iForce);
                await service.ProcessENatisPayments(eNatis, problems.eNatis);
            }
            Print("Retries sent", new { iForce, eNatis });
            Print("Problems", problems);
            // The bank table is printed again so the statuses changed by settlement can be
            // compared with the first print.
            Print("Bank transactions", GraphService.GetNedBankTable(con));
            return 0;
        }
        catch (Exception e)
        {
            // The body is the exception message, and the exit code 1 marks the failure.
            Console.WriteLine(HttpService.CreateResponse(500, exception: e).Body);
            return 1;
        }
    }
}
