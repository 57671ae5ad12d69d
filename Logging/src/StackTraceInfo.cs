/*
 * Crash report that StackTraceSendLog serialises to JSON; the property names become the JSON keys.
 */
using System;
using System.Collections.Generic;

namespace Logging
{
    public class StackTraceInfo
    {
        public ProductBuild ProductBuild { get; set; }
        public Customer Customer { get; set; }
        /// <summary>
        /// Resolves to Logging.Type, which holds the exception type name, not System.Type.
        /// </summary>
        public Type Type { get; set; }
        public IDictionary<string, string> CustomProperties { get; set; }
        public string Stacktrace { get; set; }
        public string ErrorMessage { get; set; }
        public IList<string> Modules { get; set; }
        public string User { get; set; } //Hvem er logget inn dersom applikasjonen krasjer
    }
}
