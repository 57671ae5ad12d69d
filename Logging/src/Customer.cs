/*
 * Customer name and licence number part of a crash report, serialised with StackTraceInfo.
 */
namespace Logging
{
    public class Customer
    {
        public string Name { get; set; }
        public string LicenseNumber { get; set; }
    }
}
