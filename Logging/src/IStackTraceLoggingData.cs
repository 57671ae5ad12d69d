/*
 * Supplies the customer, version, user and module details put into each crash report.
 */
using System.Collections.Generic;

namespace Logging
{
    public interface IStackTraceLoggingData
    { 
        string GetLicenseNumber();
        string GetCustomerName();
        string GetProductVersion();
        string GetUser();
        List<string> GetModuleList();
    }
}
