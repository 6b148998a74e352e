/*
 * Carries one fine payment: authority code, notice, amount, date string, terminal and provider
 * numbers, a fresh-fine flag and the receipt number.
 */
namespace Model
{
    public class PayIForceInfringement
    {
        public string issuingAuthorityCode { get; set; }
        public string noticeNumber { get; set; }
        public double paymentAmount { get; set; }
        public string paymentDate { get; set; }
        public int terminalId { get; set; }
        public int paymentProvider { get; set; }
        public bool freshFine { get; set; }
        public string receiptNumber { get; set; }
    }
}
