/*
 * Carries one log entry as a plain set of public read-write properties with no logic, validation
 * or defaults beyond the language's: strings start as null, doubles as zero.
 */
using System;

namespace SolvoVio
{

    public class LogMessage 
    {
        public String ApplicationName { get; set; }
        public String SubscriptionId { get; set; }
        public String CustomerId { get; set; }
        public String ComputerName { get; set; }
        public String WindowsOSVersion { get; set; }
        /// <summary>
        /// Held as a string, so any text is accepted for the 64-bit flag.
        /// </summary>
        public String WindowsOS64Bit { get; set; }
        public String UserName { get; set; }
        public String Email { get; set; }
        public String IPnr { get; set; }
        public String LocalComputerTime { get; set; }
        public String MessageType { get; set; }
        public String Message { get; set; }
        public String ErrorMessage { get; set; }
        public String Status { get; set; }
        public Double NoOfUnits { get; set; }
        public String UnitDefinition { get; set; }
        public String MessageDateTime { get; set; }
        public String Code1Str { get; set; }
        public String Code2Str { get; set; }
        public String Code3Str { get; set; }
        /// <summary>
        /// Unset numeric codes read as 0, indistinguishable from an explicit zero.
        /// </summary>
        public Double Code1Num { get; set; }
        public Double Code2Num { get; set; }
        public Double Code3Num { get; set; }
    }
}
