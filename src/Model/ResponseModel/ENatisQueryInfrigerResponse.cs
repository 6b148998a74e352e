/*
 * Mirrors a fine query reply as nested classes, with ENatisQueryInfrigerResponse as the root. The
 * root carries the notice and ID numbers, the date as a DateTime but the time as text, and a
 * Location that nests the issuing authority. It also holds the Vehicle, a list of Charges with
 * demerit points, a FeesList of Debts plus a convenience fee, and the Payment.
 */
using System;
using System.Collections.Generic;

namespace Model.ResponseModel
{
    public class IssAuthority
    {
        public string code { get; set; }
        public string description { get; set; }
    }

    public class Location
    {
        public string streetNameA { get; set; }
        public string suburb { get; set; }
        public string cityTown { get; set; }
        public IssAuthority issAuthority { get; set; }
    }

    public class Vehicle
    {
        public string licenseNumber { get; set; }
    }

    public class Charge
    {
        public string classification { get; set; }
        public string description { get; set; }
        public int demeritPoints { get; set; }
    }

    public class Debt
    {
        public string debtType { get; set; }
        public int debtAmt { get; set; }
    }

    /// <summary>
    /// Debt amounts, convFee and Payment.amount are all ints, unlike the double amounts used by the
    /// other fine models.
    /// </summary>
    public class FeesList
    {
        public List<Debt> debt { get; set; }
        public int convFee { get; set; }
    }

    public class Payment
    {
        public int amount { get; set; }
    }

    public class ENatisQueryInfrigerResponse
    {
        public string infringementNoticeNumber { get; set; }
        public string idNumber { get; set; }
        public DateTime date { get; set; }
        public string time { get; set; }
        public Location location { get; set; }
        public Vehicle vehicle { get; set; }
        public List<Charge> charge { get; set; }
        public FeesList feesList { get; set; }
        public Payment payment { get; set; }
    }
}
