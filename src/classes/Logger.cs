/*
 * Adds one row to the log table for each call, on a connection the caller opens and keeps, since
 * Logger never opens or closes it.
 */
using MySql.Data.MySqlClient;

namespace classes
{
    /// <summary>
    /// Writes one row per step into the log table.
    /// </summary>
    public class Logger
    {
        private MySqlConnection con;

        public Logger(MySqlConnection con)
        {
            this.con = con;
        }

        /// <summary>
        /// Values are bound as parameters, so text with quotes is stored as given.
        /// </summary>
        public void WriteLog(string action, string message, string reference, string user)
        {
            using var cmd = new MySqlCommand("INSERT INTO log (strAction, strMessage, strReference, strUser) VALUES (@action, @message, @reference, @user)", con);
            cmd.Parameters.AddWithValue("@action", action);
            cmd.Parameters.AddWithValue("@message", message);
            cmd.Parameters.AddWithValue("@reference", reference);
            cmd.Parameters.AddWithValue("@user", user);
            cmd.ExecuteNonQuery();
        }
    }
}
