using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ixlevik.PelleNor.GUI
{
    /// <summary>
    /// Writes rows of comma-separated values to a new file. A value that holds a comma, a quote or a
    /// line break is quoted, its quotes doubled. Each row reaches the file when it is written.
    /// </summary>
    public class CsvFileWriter : StreamWriter
    {
        public CsvFileWriter(string fileName)
            : base(fileName)
        {
            AutoFlush = true;
        }

        public void WriteRow(List<string> row)
        {
            StringBuilder line = new StringBuilder();
            for (int i = 0; i < row.Count; i++)
            {
                if (i > 0)
                {
                    line.Append(',');
                }
                string value = row[i] ?? string.Empty;
                if (value.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) >= 0)
                {
                    value = "\"" + value.Replace("\"", "\"\"") + "\"";
                }
                line.Append(value);
            }
            WriteLine(line.ToString());
        }
    }
}
