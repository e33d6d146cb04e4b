using System;
using System.IO;
using System.Windows.Forms;

namespace XIN
{
    /// <summary>
    /// The program's trace: each line goes to LogTextBox when one is set, and to the file Filename
    /// when LogEnabled is true. A new log file starts with HTMLHeader.
    /// </summary>
    public class Log
    {
        public static TextBox LogTextBox = null;
        public static bool LogEnabled = false;
        public static string Filename = null;
        public static string HTMLHeader = "<html><body><pre>";

        private static StreamWriter logStream = null;
        private static string logStreamFilename = null;

        public static void Output(string pvText)
        {
            Write(pvText);
        }

        public static void OutputError(string pvText)
        {
            Write("ERROR: " + pvText);
        }

        public static void OutputWarning(string pvText)
        {
            Write("WARNING: " + pvText);
        }

        /// <summary>
        /// Closes the log file; the next line written opens it again for appending.
        /// </summary>
        public static void CloseStream()
        {
            if (logStream != null)
            {
                logStream.Close();
                logStream = null;
            }
        }

        private static void Write(string pvText)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + pvText;
            if (LogTextBox != null)
            {
                LogTextBox.AppendText(line + Environment.NewLine);
            }
            if (LogEnabled && !string.IsNullOrEmpty(Filename))
            {
                if (logStream != null && logStreamFilename != Filename)
                {
                    CloseStream();
                }
                if (logStream == null)
                {
                    bool newFile = !File.Exists(Filename);
                    logStream = new StreamWriter(Filename, true);
                    logStreamFilename = Filename;
                    if (newFile)
                    {
                        logStream.WriteLine(HTMLHeader);
                    }
                }
                logStream.WriteLine(line);
                logStream.Flush();
            }
        }
    }
}
