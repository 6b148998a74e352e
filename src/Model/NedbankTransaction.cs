/*
 * Row shape that GetNedBankTable fills from the transaction table, one object per transaction with
 * its infringement count.
 */
using System;

namespace Model
{
    public class NedbankTransaction
	{
		public int TransactionID { get; set; }
		public string iVeri_TX_ID { get; set; }
		public Double Amount { get; set; }
		public int Number_of_Infringements { get; set; }
		public string Receipt_Number { get; set; }
		public string Status { get; set; }
		public string Date_Received { get; set; }
		public string Date_Response { get; set; }
	}
}
