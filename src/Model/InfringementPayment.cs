/*
 * Holds one infringement's payment with its transaction link, notice, status, amount, date string,
 * provider and authority, a settlement-try counter and the receipt number.
 */
using System;

namespace Model
{
    public class InfringementPayment
    {
        public int InfringementID { get; set; }
        public int TransactionId { get; set; }
        public String NoticeNumber { get; set; }
        public String strStatus { get; set; }
        public Double PaymentAmount { get; set; }
        public String PaymentDate { get; set; }
        public int PaymentProvider { get; set; }
        public String IssuingAuthority { get; set; }
        public int IntSettlementTries { get; set; }
        public String ReceiptNumber { get; set; }
    }
}
