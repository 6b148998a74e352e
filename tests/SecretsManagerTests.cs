/*
 * Reads both secrets through SecretsManager from the local secrets store and checks every field,
 * including the port as a number.
 */
using Xunit;

/// <summary>The secrets that stubs/start.sh stores in moto.</summary>
public class SecretsManagerTests
{
    [Fact]
    public void GetDBSecretReturnsTheStoredDatabaseUser()
    {
        var db = SecretsManager.GetDBSecret();

        Assert.Equal(("fines", "fines-local", "127.0.0.1", 3306, "fines"), (db.username, db.password, db.host, db.port, db.dbname));
    }

    [Fact]
    public void GetSesUserReturnsTheStoredSmtpUser()
    {
        var ses = SecretsManager.GetSesUser();

        Assert.Equal(("smtp-user", "smtp-password"), (ses.username, ses.password));
    }
}
