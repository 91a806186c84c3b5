/*
 * Reads a Perforce job specification into field definitions and allowed values, so callers can ask
 * which values the field with id 102 may take. LoadCurrent runs "jobspec -o" through the
 * connection and hands the parsed spec to the constructor, which fills both collections once.
 * StatusValues then finds the field by its id and looks up its name among the values.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using DalteNex.Util;

namespace DalteNex.VersionControl.Perforce
{
    internal class PerforceJobSpec
    {
        private class Field
        {
            public int Id;
            public string Name;
            public string DataType;
            public int Length;
            public string FieldType;
        }

        Hashtable _values = new Hashtable();
        ArrayList _fields = new ArrayList();

        public PerforceJobSpec(PerforceSpec spec)
        {
            // Lines of the Fields section that do not match the five-part pattern are skipped.
            foreach (string line in Parse.BreakIntoLines(spec.Data["Fields"]))
            {
                if (_fieldSpec.IsMatch(line))
                {
                    Field field = new Field();
                    // Captures are read in text order: id, name, then the third token as
                    // FieldType, the length, and the fifth token as DataType.
                    field.Id = Parse.UserInteger(_fieldSpec, line, 0);
                    field.Name = Parse.UserString(_fieldSpec, line, 1);
                    field.FieldType = Parse.UserString(_fieldSpec, line, 2);
                    field.Length = Parse.UserInteger(_fieldSpec, line, 3);
                    field.DataType = Parse.UserString(_fieldSpec, line, 4);
                    _fields.Add(field);
                }
            }

            foreach (string line in Parse.BreakIntoLines(spec.Data["Values"]))
            {
                // A line such as "Kind a/b/c" gives key "Kind" and values a, b and c; lines with
                // no space, or starting with one, are skipped.
                int offset = line.IndexOf(' ');
                if (offset > 0)
                {
                    string key = line.Substring(0, offset).Trim();
                    string[] values = line.Substring(offset + 1).Trim().Split('/');
                    // Hashtable.Add throws if the same key appears twice.
                    _values.Add(key, values);
                }
            }
        }

        public static PerforceJobSpec LoadCurrent(PerforceConnection conn)
        {
            return new PerforceJobSpec(
                PerforceSpec.FromCommandOutput(conn, new string[] { "jobspec", "-o" }));
        }

        public string[] StatusValues
        {
            get
            {
                Field statusField = GetFieldFromId(102);

                if (statusField != null)
                {
                    // Values are keyed by field name exactly as written in the spec, so the name
                    // must match in case.
                    string[] resultValues = (string[])_values[statusField.Name];
                    if (resultValues != null)
                        return resultValues;
                }

                // A missing field or missing values yield an empty array, never null.
                return new string[0];
            }
        }

        private Field GetFieldFromId(int id)
        {
            // Returns the first field with the id, or null if there is none.
            foreach (Field field in _fields)
            {
                if (field.Id == id)
                {
                    return field;
                }
            }

            return null;
        }

        private static Regex _fieldSpec = new Regex(
            @"^(\d{3})\s+(\w+)\s+(\w+)\s+(\d+)\s+(\w+)$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
    }
}
