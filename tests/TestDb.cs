using System.Collections.Generic;
using classes;
using MySql.Data.MySqlClient;
using Xunit;

// The database tests share one database and the payment tests one setting: run them in turn.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The tests' own database, fines_test (see stubs/start.sh), reached with the credentials that
/// SecretsManager returns, as the program reaches its own.
/// </summary>
public static class TestDb
{
    public static MySqlConnection Open()
    {
        DbUser db = SecretsManager.GetDBSecret();
        var con = new MySqlConnection($"Server={db.host};Port={db.port};Database={db.dbname}_test;Uid={db.username};Pwd={db.password}");
        con.Open();
        return con;
    }

    /// <summary>Runs the statement with @p0, @p1, ... bound to the values; returns the first column of the first row.</summary>
    public static object Run(MySqlConnection con, string sql, params object[] values)
    {
        using var cmd = new MySqlCommand(sql, con);
        for (int i = 0; i < values.Length; i++)
            cmd.Parameters.AddWithValue($"@p{i}", values[i]);
        return cmd.ExecuteScalar();
    }

    /// <summary>Inserts a paid transaction with one infringement; returns (TransactionID, InfringementID).</summary>
    public static (int, int) AddPayment(MySqlConnection con, string source, string notice, string authority, string amount, int tries = 0)
    {
        int transaction = System.Convert.ToInt32(Run(con, "INSERT INTO transaction (refPaymentProviderID, strAmount, strRecieptNumber, strStatus, intPaid, dtPaid) VALUES ('IVERI-1', @p0, 'R-1', 'Paid', 'PAID', '2026-03-04 10:30:00'); SELECT LAST_INSERT_ID()", amount));
        int infringement = System.Convert.ToInt32(Run(con, "INSERT INTO infringement (refTrasactionID, strInfringementNumber, strInfringementSource, strIssuingAuthority, strAmount, strStatus, intSettlementTries) VALUES (@p0, @p1, @p2, @p3, @p4, 'Paid', @p5); SELECT LAST_INSERT_ID()", transaction, notice, source, authority, amount, tries));
        return (transaction, infringement);
    }
}
