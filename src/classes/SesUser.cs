namespace classes
{
    /// <summary>
    /// SMTP credentials, as stored in the SMTP secret.
    /// </summary>
    public class SesUser
    {
        public string username { get; set; }
        public string password { get; set; }
    }
}
