/*
 * Holds one infringement's payment line: notice, source, authority, and payment and closing dates
 * as strings; fine, fee and total as doubles; and the receipt and transaction references.
 */
using System;

namespace Model
{
    public class InfridgmentRow
	{
		public string Infringement_Number { get; set; }
		public string Source { get; set; }
		public string Issuing_Authourity { get; set; }
		public string PaymentDate { get; set; }
		public string FinalizedDate { get; set; }
		public string Date_Closed_At_Source { get; set; }
		public Double Fine_Amount { get; set; }
		public Double Convenience_Fee { get; set; }
		public Double Total_Amount { get; set; }
		public String Receipt_Number { get; set; }
		public String iVeryTxID { get; set; }
		public String iVeriStatus { get; set; }
	}
}
