/*
 * Mirrors the JSON replies of a fine system as nested classes. IForceQueryFinesResponse carries a
 * transaction ID, a numeric result code and its description, plus a list of Fine records. Each
 * Fine holds notice, offence, court and warrant details and a list of Evidence tokens.
 * IForcePaymentResponse reports the same result fields with the fine and contempt amounts paid.
 */
using System;
using System.Collections.Generic;

namespace Model.ResponseModel
{
    /// <summary>
    /// Pairs a charge code with its description, the speed and the zone.
    /// </summary>
    public class IForceCharge
    {
        public int chargeCode { get; set; }
        public string Description { get; set; }
        public int speed { get; set; }
        public string zone { get; set; }
    }

    public class IForcePaymentResponse
    {
        public string transactionId { get; set; }
        public int resultCode { get; set; }
        public string resultDescription { get; set; }
        public double amountPaid { get; set; }
        public double contemptAmountPaid { get; set; }
    }

    public class Evidence
    {
        public string evidenceToken { get; set; }
        public int evidenceTypeCode { get; set; }
    }

    /// <summary>
    /// Money fields are double. dueDate and courtDate are nullable, so a fine without those dates
    /// keeps null rather than DateTime.MinValue.
    /// </summary>
    public class Fine
    {
        public string issuingAuthorityCode { get; set; }
        public string districtName { get; set; }
        public string noticeNumber { get; set; }
        public DateTime offenceDate { get; set; }
        public string location { get; set; }
        public string idNumber { get; set; }
        public string vehicleRegistrationNumber { get; set; }
        public int phase { get; set; }
        public bool paymentAllowed { get; set; }
        public int paymentNotAllowedCode { get; set; }
        public DateTime? dueDate { get; set; }
        public double totalAmountDue { get; set; }
        public double contemptOfCourtAmount { get; set; }
        public string summonsNumber { get; set; }
        public string caseNumber { get; set; }
        public int courtCode { get; set; }
        public string courtName { get; set; }
        public DateTime? courtDate { get; set; }
        public string warrantOfArrestNumber { get; set; }
        public bool warrantOfArrestPending { get; set; }
        public List<Evidence> evidence { get; set; }
    }

    public class IForceQueryFinesResponse
    {
        public string transactionId { get; set; }
        public int resultCode { get; set; }
        public string resultDescription { get; set; }
        public List<Fine> fines { get; set; }
    }
}
