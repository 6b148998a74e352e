/*
 * Pairs an identity number with its type, both held as strings.
 */
using System;

namespace Model
{
    public class Id
    {
        public String IdNumber { get; set; }
        public String IdType { get; set; }
    }
}
