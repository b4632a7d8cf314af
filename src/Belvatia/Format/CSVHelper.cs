using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Belvatia.Format {

    public class CSVHelper {

        public static CSV Parse(string content, bool hasHeader, char separator = ',', int upperRowCountForSafe = 10000) {
            // Stripping CR first lets CRLF files split into the same rows as LF files.
            string contentNoCR = content.Replace("\r", "");
            string[] lines = contentNoCR.Split('\n');
            var rows = new List<string>();

            // Concat newlines(\n) which are inside ""s in 1 string
            string insideRow = "";
            // A line is joined to the next while its running count of double quotes is odd, so a
            // quoted cell holding a newline stays one row. For example, 'a,"x' and 'y"' become
            // 'a,"x\ny"'.
            foreach (var line in lines) {
                insideRow += line;
                if(insideRow.Count(ch => ch == '"') % 2 == 0) {
                    rows.Add(insideRow);
                    insideRow = "";
                } else {
                    insideRow += "\n";
                }
            }

            // The first row is always split, but its cells are used only when hasHeader is true.
            string rowHeader = rows[0];
            var cells = rowHeader.Split(separator).Select(str => TrimEndDQuot(str)).ToList();

            var headerDict = new Dictionary<string, int>();

            if(hasHeader) {
                for (int i = 0; i < cells.Count; i++) {
                    // A repeated header name throws here, because Dictionary.Add rejects duplicate
                    // keys.
                    headerDict.Add(cells[i], i);
                }
            }

            var contents = new List<List<string>>();
            int indexRow = 0;
            indexRow = hasHeader ? 1 : 0;
            for (int indexLine = indexRow; indexLine < rows.Count; indexLine++) {
                var row = rows[indexLine];
                // Blank lines produce no row, so row indices in the result skip them.
                if (row == "") continue;
                var elements = new List<string>();
                string text = row;
                int whileCount = 0;
                while(text.Length > 0) {
                    // A quoted cell ends at the next lone double quote, and the quote plus one
                    // separator are skipped. For '"ab",c' the close is at 3, so the cell is "ab"
                    // and parsing resumes at 5 with "c". A doubled quote inside is one quote.
                    if(text.First() == '"') {
                        int indexCloseQuot = text.IndexOf('"', 1);
                        while (indexCloseQuot > 0 && indexCloseQuot + 1 < text.Length && text[indexCloseQuot + 1] == '"') indexCloseQuot = text.IndexOf('"', indexCloseQuot + 2);
                        string cell = text.Substring(1, indexCloseQuot - 1).Replace("\"\"", "\"");
                        elements.Add(cell);
                        int indexNext = indexCloseQuot + 2;
                        // When the quoted cell is the last one in the row, the next index passes
                        // the end.
                        if(text.Length < indexNext) break;
                        text = text.Substring(indexNext);
                    } else {
                        int indexOfComma = text.IndexOf(separator);
                        // A separator at the start means an empty cell.
                        if(indexOfComma == 0) {
                            elements.Add("");
                            text = text.Substring(1);
                        } else if(indexOfComma > 0) {
                            string cell = text.Substring(0, indexOfComma);
                            elements.Add(cell);
                            text = text.Substring(indexOfComma + 1);
                        } else {
                            elements.Add(text);
                            break;
                        }
                    }

                    // This counts cells in one row, not rows. It stops a single row after
                    // upperRowCountForSafe iterations.
                    whileCount++;
                    if (whileCount > upperRowCountForSafe) {
                        UnityEngine.Debug.LogError($"Infinite loop might have occured at SimpleCSV.{nameof(Parse)}()");
                        break;
                    }
                }
                // A separator at the end of the row leaves an empty last cell.
                if (row.Last() == separator) elements.Add("");
                contents.Add(elements);
            }

            return hasHeader ? new CSV(headerDict, contents) : new CSV(contents);
        }
        public static CSV ParseFile(string path, bool hasHeader, char separator = ',') {
            // The path is relative to a Resources folder, without an extension. A missing asset
            // gives null, which ParseTextAsset returns unchanged.
            var textAsset = Resources.Load(path, typeof(TextAsset)) as TextAsset;
            return ParseTextAsset(textAsset, hasHeader, separator);
         }

        public static CSV ParseTextAsset(TextAsset textAsset, bool hasHeader, char separator = ',') {
            if(textAsset == null) return null;
            return Parse(textAsset.text, hasHeader, separator);
        }

        /// <summary>
        /// Strips one enclosing pair of quotes. For '"id"' (length 4), the first cut gives 'id"'
        /// and Substring(0, 2) gives "id"; a quote on one end alone is stripped too.
        /// </summary>
        private static string TrimEndDQuot(string str) {
            string strRes = str;
            if (str == "") return strRes;
            if (str.First() == '"') strRes = strRes.Substring(1);
            if (strRes.EndsWith('"')) strRes = strRes.Substring(0, strRes.Length -1);
            return strRes;
        }
    }
}
