using System.Runtime.Serialization;

namespace PosHardwareServices
{
    /// <summary>
    /// Rapport objekt, med base64 som string.
    /// </summary>
    [DataContract]
    public class Report
    {
        /// <summary>
        /// Must hold base64 text; it is decoded before printing.
        /// </summary>
        [DataMember]
        public string Data { get; set; }
    }
}
