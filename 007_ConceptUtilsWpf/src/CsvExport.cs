using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Concept.Utils.Wpf
{
    /// <summary>
    /// Builds a comma-separated table row by row: AddRow starts a row, the indexer sets a cell by
    /// column name (a new name adds a column, in first-use order), and ExportToFile writes a header
    /// line and the rows. Numbers and dates are written in the invariant culture, so the comma
    /// stays the separator; null is an empty cell.
    /// </summary>
    public class CsvExport
    {
        private readonly List<string> _fields = new List<string>();
        private readonly List<Dictionary<string, object>> _rows = new List<Dictionary<string, object>>();

        /// <summary>Sets a cell of the current row; AddRow must have been called first.</summary>
        public object this[string field]
        {
            set
            {
                if (!_fields.Contains(field))
                {
                    _fields.Add(field);
                }
                _rows[_rows.Count - 1][field] = value;
            }
        }

        /// <summary>Starts a new row.</summary>
        public void AddRow()
        {
            _rows.Add(new Dictionary<string, object>());
        }

        /// <summary>The whole table as text, header line first.</summary>
        public string Export()
        {
            var builder = new StringBuilder();
            builder.AppendLine(string.Join(",", _fields.ConvertAll(MakeValueCsvFriendly)));
            foreach (var row in _rows)
            {
                var cells = new List<string>();
                foreach (var field in _fields)
                {
                    object value;
                    cells.Add(MakeValueCsvFriendly(row.TryGetValue(field, out value) ? value : null));
                }
                builder.AppendLine(string.Join(",", cells));
            }
            return builder.ToString();
        }

        /// <summary>Writes the table to the file (UTF-8), replacing it.</summary>
        public void ExportToFile(string path)
        {
            File.WriteAllText(path, Export(), Encoding.UTF8);
        }

        /// <summary>
        /// A cell holding a comma, a quote or a line break is quoted, with its quotes doubled.
        /// </summary>
        private static string MakeValueCsvFriendly(object value)
        {
            if (value == null)
            {
                return string.Empty;
            }
            string text;
            if (value is DateTime)
            {
                text = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            }
            else if (value is IFormattable)
            {
                text = ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            }
            else
            {
                text = value.ToString();
            }
            if (text.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0)
            {
                text = "\"" + text.Replace("\"", "\"\"") + "\"";
            }
            return text;
        }
    }
}
