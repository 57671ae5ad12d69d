/*
 * Default report data with fixed values and an empty module list, used by the SendStackTrace
 * overloads that build their own StackTraceLogging.
 */
using System.Collections.Generic;

namespace Logging
{
    public class StackTraceLoggingData : IStackTraceLoggingData
    {
        public StackTraceLoggingData() {}

        public string GetLicenseNumber() {
            return "NoCustomer";
        }

        public string GetCustomerName() {
            return "NoCustomer";
        }

        public string GetProductVersion() {
            return "unknown";
        }

        public string GetUser() {
            return "NoUser";
        }

        /// <summary>
        /// Returns a new list on each call, so changing it does not affect later reports.
        /// </summary>
        public List<string> GetModuleList() {
            return new List<string>();
        }
    }
}
