/*
 * Pairs an infringement notice number with the amount paid against it.
 */
using System;

namespace Model
{
    public class PayEnatisInfringement
    {
        public string infringementNoticeNumber { get; set; }
        public Double amount { get; set; }
    }
}
