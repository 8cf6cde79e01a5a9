namespace Zalrador.Core.Data.Providers
{
    /// <summary>
    /// The SMTP server and sender that the lead e-mails to the dealers go through.
    /// </summary>
    public class EmailOptions
    {
        public string smtp { get; set; }
        public int port { get; set; }
        public bool ssl { get; set; }
        public bool autentication { get; set; }
        public string user { get; set; }
        public string password { get; set; }
        public string nameFrom { get; set; }
        public string mailFrom { get; set; }
        public bool TestEmail { get; set; }
        public string EmailForTest { get; set; }
    }
}
