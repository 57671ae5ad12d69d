/*
 * Stand-in for DevExpress.XtraReports (a commercial report renderer and printing library), not the
 * real library, with only the members PrintService calls. It renders nothing: Print() stores the
 * loaded document byte for byte as a new file in a folder named for the printer under the working
 * folder.
 */
using System;
using System.IO;

namespace DevExpress.XtraReports.UI
{
    public class XtraReport
    {
        public PrintingSystem PrintingSystem { get; } = new PrintingSystem();
    }

    public class PrintingSystem
    {
        internal byte[] Document { get; private set; }
        public bool ShowPrintStatusDialog { get; set; }
        public bool ShowMarginsWarning { get; set; }

        public void LoadDocument(Stream stream)
        {
            MemoryStream document = new MemoryStream();
            stream.CopyTo(document);
            Document = document.ToArray();
        }
    }

    public class PrinterSettings
    {
        public string PrinterName { get; set; }
    }

    public class ReportPrintTool : IDisposable
    {
        private readonly XtraReport m_Report;

        public ReportPrintTool(XtraReport report)
        {
            m_Report = report;
        }

        public PrinterSettings PrinterSettings { get; } = new PrinterSettings();
        public PrintingSystem PrintingSystem { get { return m_Report.PrintingSystem; } }

        public void Print()
        {
            DirectoryInfo folder = Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), PrinterSettings.PrinterName));
            File.WriteAllBytes(Path.Combine(folder.FullName, Guid.NewGuid() + ".prnx"), PrintingSystem.Document);
        }

        public void Dispose() { }
    }
}
