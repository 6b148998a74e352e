/*
 * Declares the input fields an API request may carry, each checked by data-annotation attributes.
 * These attributes treat a null value as valid, and the regex and length rules also pass an empty
 * one, so each rule bites only on fields that hold text. A RegularExpression attribute must match
 * the whole value, not just part of it.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ResponseModel.APIModel
{
    public class ValidData
    {
        [MinLength(3, ErrorMessage = "NoticeNumber is too short")]
        [RegularExpression(@"^[a-zA-Z0-9/]*$|^[0-9/]*$", ErrorMessage = "NoticeNumber is not in the correct format")]
        public String NoticeNumber { get; set; }

        /// <summary>
        /// Requires 13 digits: two for the year, a month of 01–12, a day of 00–31, then one gender
        /// digit, three series digits, and one digit each for citizenship, uniform and control. A
        /// value whose third and fourth digits are 13 fails on the month.
        /// </summary>
        [RegularExpression(@"(?<Year>[0-9][0-9])(?<Month>([0][1-9])|([1][0-2]))(?<Day>([0-2][0-9])|([3][0-1]))(?<Gender>[0-9])(?<Series>[0-9]{3})(?<Citizenship>[0-9])(?<Uniform>[0-9])(?<Control>[0-9])", ErrorMessage = "Invalid RSA ID Format")]
        public String StrIdNumber { get; set; }

        [MaxLength(2, ErrorMessage = "Maximum IdType length is 2")]
        [RegularExpression(@"^[0-9]*$", ErrorMessage= "Type must be numeric")]
        public String StrIdType { get; set; }

        [MinLength(5, ErrorMessage = "CognitoUuid is too short")]
        public String StrCognitoUuid { get; set; }

        /// <summary>
        /// Lengths 4 and 5 fit "true" and "false", and any other four- or five-character text
        /// passes too.
        /// </summary>
        [MaxLength(5, ErrorMessage = "True or False expected")]
        [MinLength(4, ErrorMessage = "True or False expected")]
        public String IncludeImage { get; set; }

        [MinLength(8)]
        public String StrMobileNumber { get; set; }

        [MinLength(2, ErrorMessage = "evidenceToken is too short")]
        public String EvidenceToken { get; set; }

        [RegularExpression(@"^([0-9]*$)", ErrorMessage = "Id must be numeric")]
        public String UserId { get; set; }

        /// <summary>
        /// Accepts digits only, or GUEST in any letter case: "guest" passes, while "Guest1" fails.
        /// </summary>
        [RegularExpression(@"^([0-9]*$|(?i)(^GUEST$))", ErrorMessage = "Id must be numeric or Guest")]
        public String Id { get; set; }

        /// <summary>
        /// Any text without a digit passes, so "Anne-Marie" is accepted and "Ann3" is rejected.
        /// </summary>
        [RegularExpression(@"^([^0-9]*)$", ErrorMessage = "Name should only contain letters")]
        [MinLength(2, ErrorMessage = "Name can not be empty")]
        public String Name { get; set; }

        [RegularExpression(@"^([^0-9]*)$", ErrorMessage = "Surname should only contain letters")]
        [MinLength(2, ErrorMessage = "Surname can not be empty")]
        public String Surname { get; set; }
        public String StriVeriNumber { get; set; }
        public String StrStatus { get; set; }
        public String StrAmount { get; set; }

    }
}
