/*
 * Holds tabular text as rows of string cells, optionally with a header map from column name to
 * index, and offers typed cell lookups. Each typed getter comes in two forms. The name form
 * resolves the index through FindDef and fails if the name is absent. The index form reads the
 * cell through GetString's bounds checks, then parses it. Every getter returns false on failure
 * and writes a fallback (empty string, zero or the caller's default) into its out parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Globalization;

namespace Belvatia.Format
{
    public class CSV
    {
        /// <summary>
        /// Set only by the constructors: true when a column map is supplied, false otherwise, in
        /// which case columnDef stays as its empty initial dictionary.
        /// </summary>
        private bool hasHeader = false;
        public Dictionary<string, int> columnDef = new();
        public List<List<string>> rows = new();
        /// <summary>
        /// Keeps the caller's dictionary and list by reference, so later edits made by the caller
        /// are seen here.
        /// </summary>
        public CSV(Dictionary<string, int> columnDef, List<List<string>> rows)
        {
            this.hasHeader = true;
            this.columnDef = columnDef;
            this.rows = rows;
        }
        public CSV(List<List<string>> rows)
        {
            this.hasHeader = false;
            this.rows = rows;
        }
        public bool HasHeader
        {
            get { return hasHeader; }
        }
        public int NumColumn
        {
            get { return columnDef.Count; }
        }
        public int NumRow
        {
            get { return rows.Count; }
        }
        public void Print()
        {
            if (hasHeader)
            {
                Debug.Log(string.Join(" ", columnDef.ToList().Select(kv => string.Format("{0}:{1}", kv.Key, kv.Value))));
            }
            rows.ForEach(row => { Debug.Log(string.Join(" ", row.Select(element => "[" + element + "]"))); });
        }
        /// <summary>
        /// Returns the column index mapped to the name, or -1 when the name is not in the map,
        /// which every name-based getter treats as failure.
        /// </summary>
        public int FindDef(string defName)
        {
            // Find def by name
            int column = -1;
            if (columnDef.TryGetValue(defName, out column))
            {
                return column;
            }
            return -1;
        }
        public bool GetString(int row, string def, out string value)
        {
            int column = FindDef(def);
            if (column < 0)
            {
                value = "";
                return false;
            }
            return GetString(row, column, out value);
        }
        /// <summary>
        /// Bounds are checked against the given row's own cell count, so rows may differ in length;
        /// e.g. column 3 of a row with three cells yields false and "".
        /// </summary>
        public bool GetString(int row, int column, out string value)
        {
            if (row < 0 || row >= rows.Count)
            {
                value = "";
                return false;
            }
            if (column < 0 || column >= rows[row].Count)
            {
                value = "";
                return false;
            }
            value = rows[row][column];
            return true;
        }
        public bool GetFloat(int row, string def, out float value)
        {
            // Find
            int column = FindDef(def);
            if (column < 0)
            {
                value = 0f;
                return false;
            }
            return GetFloat(row, column, out value);
        }
        public bool GetFloat(int row, int column, out float value)
        {
            // Get string
            string valueStr;
            // Parsing uses NumberStyles.Any with the invariant culture, so "." is always the
            // decimal point and group separators are allowed: "1,234.5" gives 1234.5.
            if (GetString(row, column, out valueStr) && float.TryParse(valueStr, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
            {
                return true;
            }
            value = 0f;
            return false;
        }
        public bool GetInt(int row, string def, out int value)
        {
            // Find 
            int column = FindDef(def);
            if (column < 0)
            {
                value = 0;
                return false;
            }
            return GetInt(row, column, out value);
        }
        public bool GetInt(int row, int column, out int value)
        {
            // Get string
            string valueStr;
            // Unlike GetFloat, this uses the default integer style and the current culture, so
            // text such as "3.0" or "1,000" fails and yields 0.
            if (GetString(row, column, out valueStr) && int.TryParse(valueStr, out value))
            {
                return true;
            }
            value = 0;
            return false;
        }
        /// <summary>
        /// defaultValue is written both for a missing column and for unrecognized text, and is true
        /// unless the caller passes otherwise.
        /// </summary>
        public bool GetBool(int row, string def, out bool value, bool defaultValue = true)
        {
            // Find 
            int column = FindDef(def);
            if (column < 0)
            {
                value = defaultValue;
                return false;
            }
            return GetBool(row, column, out value, defaultValue);
        }
        public bool GetBool(int row, int column, out bool value, bool defaultValue = true)
        {
            // Get string
            string valueStr;
            if (GetString(row, column, out valueStr))
            {
                // false
                string valueStrLower = valueStr.ToLower();
                if (valueStrLower == "0" || valueStrLower == "false" || valueStrLower == "f")
                {
                    value = false;
                    return true;
                }
                // true
                if (valueStrLower == "1" || valueStrLower == "true" || valueStrLower == "t")
                {
                    value = true;
                    return true;
                }
            }
            // Not found
            value = defaultValue;
            return false;
        }
        public bool GetEnum<TEnum>(int row, string def, out TEnum value, TEnum defaultValue) where TEnum : struct
        {
            // Find 
            int column = FindDef(def);
            if (column < 0)
            {
                value = defaultValue;
                return false;
            }
            return GetEnum<TEnum>(row, column, out value, defaultValue);
        }
        public bool GetEnum<TEnum>(int row, int column, out TEnum value, TEnum defaultValue) where TEnum : struct
        {
            // Get string
            string valueStr;
            if (GetString(row, column, out valueStr))
            {
                // Parse
                TEnum result;
                // With ignoreCase true, member names match in any case, and Enum.TryParse also
                // accepts numeric strings, so "2" parses even when no member has that value.
                if (Enum.TryParse(valueStr, true, out result))
                {
                    value = result;
                    return true;
                }
            }
            // Not found
            value = defaultValue;
            return false;
        }
    }
}
