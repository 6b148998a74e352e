namespace classes
{
    /// <summary>
    /// Database credentials, as stored in the database secret.
    /// </summary>
    public class DbUser
    {
        public string username { get; set; }
        public string password { get; set; }
        public string host { get; set; }
        public int port { get; set; }
        public string dbname { get; set; }
    }
}
