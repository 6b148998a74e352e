/*
 * Holds a payment transaction's fields alongside one infringement's details: identity number,
 * status, amount, receipt, the response text, and the infringement's date, number, authority,
 * vehicle, charge and demerit points. Every field but intDemeritPoints is a String, dates and
 * int-named fields included, so callers parse them.
 */
using System;

namespace Model
{
    public class IdTransactionRecord
	{
		public String TransactionId { get; set; }
		public String ClientId { get; set; }
		public String strIDNumber { get; set; }
		public String strIVeriNumber { get; set; }
		public String intPaid { get; set; }
		public String dtPaid { get; set; }
		public String dtPayment { get; set; }
		public String strStatus { get; set; }
		public String strAmount { get; set; }
		public String strReceiptNumber { get; set; }
		public String strVeriResponse { get; set; }
		public String dtInfringementDate { get; set; }
		public String strInfringementNumber { get; set; }
		public String strIssuingAuthority { get; set; }
		public String strVechicleRegistration { get; set; }
		public int intDemeritPoints {get; set; }
        public String strChargeDescription { get; set; }
        public String dtIVeriSettlement { get; set; }

    }
}
