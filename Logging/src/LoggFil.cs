/*
 * Represents one day's log file in a Logg folder under the current working directory. The file is
 * named from a four-digit year, a two-digit month and a two-digit day joined by underscores, with
 * a .txt extension. Each message is appended as one line and flushed to disk.
 */
using System;
using System.Text;
using System.IO;
using Microsoft.Win32;

namespace Logging
{
    public class LoggFil
    {
        FileStream fileStream;

        public DateTime dato { get; private set; }

        public LoggFil()
        {
            string directory = String.Format(@"{0}\Logg", Directory.GetCurrentDirectory());
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            dato = DateTime.Today;
            string filnavn = String.Format(@"{0}\{1:0000}_{2:00}_{3:00}.txt", directory, dato.Year, dato.Month, dato.Day);

            // OpenOrCreate followed by a seek to the end appends to a file already written earlier
            // the same day instead of overwriting it.
            fileStream = new FileStream(filnavn, FileMode.OpenOrCreate, FileAccess.ReadWrite);
            fileStream.Seek(0, SeekOrigin.End);
        }

        public void Close()
        {
            fileStream.Dispose();
            fileStream = null;
        }

        public void Write(LogMessage msg)
        {
            string stringMessage = msg.ToString() + "\r\n";
            // On .NET Framework, Encoding.Default is the system's ANSI code page, so the file's
            // encoding depends on the machine.
            byte[] buffer = Encoding.Default.GetBytes(stringMessage);
            fileStream.Write(buffer, 0, buffer.Length);
            // Flush(true) pushes the bytes to disk, so written lines survive a crash, at the cost
            // of one disk write per message.
            fileStream.Flush(true);
        }

        public bool IsTooOld()
        {
            // Compares against the date captured in the constructor, so this becomes true from
            // midnight onwards.
            if (dato < DateTime.Today)
                return true;
            else
                return false;
        }
    }
}
