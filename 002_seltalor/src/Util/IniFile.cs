/*
 * Reads and writes the INI file at one path by loading all its lines again on every call, with no
 * cache, so a change made elsewhere is seen on the next read. Lookups go through FindSection and
 * FindKey, which return line indexes; ReadString cuts the value out of the found line, and
 * WriteString replaces that line, inserts into the section or appends a new section before writing
 * all lines back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AnimatedWindow.Utils
{
    /// <summary>
    /// Plain INI file reader/writer ([section] and key=value lines). Section and key names are
    /// matched without regard to case; a missing file, section or key gives the default. Writing
    /// keeps every other line of the file as it is and creates the file when it is missing.
    /// </summary>
    public class IniFile
    {
        private string mstrPath;

        public IniFile(string strPath)
        {
            mstrPath = strPath;
        }

        public string ReadString(string strSection, string strKey, string strDefault)
        {
            List<string> lstLines = ReadLines();
            int intIndex = FindKey(lstLines, strSection, strKey);
            if (intIndex < 0)
            {
                return strDefault;
            }

            string strLine = lstLines[intIndex];
            // The value is everything after the first "=", trimmed, with one pair of surrounding
            // double quotes removed: name = "a=b" reads as a=b.
            string strValue = strLine.Substring(strLine.IndexOf('=') + 1).Trim();
            if (strValue.Length >= 2 && strValue.StartsWith("\"") && strValue.EndsWith("\""))
            {
                strValue = strValue.Substring(1, strValue.Length - 2);
            }
            return strValue;
        }

        public int ReadInt(string strSection, string strKey, int intDefault)
        {
            int intValue;
            // A missing key reads as an empty string, which fails to parse, so missing and
            // non-numeric values both give intDefault.
            if (int.TryParse(ReadString(strSection, strKey, ""), out intValue))
            {
                return intValue;
            }
            return intDefault;
        }

        public void WriteString(string strSection, string strKey, string strValue)
        {
            List<string> lstLines = ReadLines();
            // The key and value are written bare, without quotes; a replaced line loses its old
            // spacing.
            string strNewLine = strKey + "=" + strValue;
            int intIndex = FindKey(lstLines, strSection, strKey);
            if (intIndex >= 0)
            {
                lstLines[intIndex] = strNewLine;
            }
            else
            {
                int intSectionIndex = FindSection(lstLines, strSection);
                if (intSectionIndex < 0)
                {
                    // A missing section is added at the end of the file together with the key.
                    lstLines.Add("[" + strSection + "]");
                    lstLines.Add(strNewLine);
                }
                else
                {
                    // The new key goes after the section's last non-blank line.
                    int intInsertAt = intSectionIndex + 1;
                    // Example: lines "[a]", "x=1", "", "[b]" and key y in section a: the loop
                    // stops at "[b]", the last non-blank line is "x=1", so y goes at index 2,
                    // before the blank line.
                    for (int i = intSectionIndex + 1; i < lstLines.Count && !IsSectionLine(lstLines[i]); i++)
                    {
                        if (lstLines[i].Trim().Length > 0)
                        {
                            intInsertAt = i + 1;
                        }
                    }
                    lstLines.Insert(intInsertAt, strNewLine);
                }
            }
            // The whole file is rewritten as UTF-8 without a byte order mark.
            File.WriteAllLines(mstrPath, lstLines, new UTF8Encoding(false));
        }

        public void WriteInt(string strSection, string strKey, int intValue)
        {
            WriteString(strSection, strKey, intValue.ToString());
        }

        private List<string> ReadLines()
        {
            // A missing file reads as no lines, so every lookup gives its default and a write
            // creates the file.
            if (!File.Exists(mstrPath))
            {
                return new List<string>();
            }
            return new List<string>(File.ReadAllLines(mstrPath, Encoding.UTF8));
        }

        private static bool IsSectionLine(string strLine)
        {
            string strTrimmed = strLine.Trim();
            return strTrimmed.StartsWith("[") && strTrimmed.EndsWith("]");
        }

        private static int FindSection(List<string> lstLines, string strSection)
        {
            for (int i = 0; i < lstLines.Count; i++)
            {
                // The first section with a matching name wins; a later section of the same name is
                // never read or written.
                if (IsSectionLine(lstLines[i]) &&
                    string.Equals(lstLines[i].Trim().Trim('[', ']').Trim(), strSection, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        private static int FindKey(List<string> lstLines, string strSection, string strKey)
        {
            int intSectionIndex = FindSection(lstLines, strSection);
            if (intSectionIndex < 0)
            {
                return -1;
            }

            for (int i = intSectionIndex + 1; i < lstLines.Count && !IsSectionLine(lstLines[i]); i++)
            {
                string strLine = lstLines[i].TrimStart();
                int intEqual = strLine.IndexOf('=');
                // Lines starting with ";" or "#" are comments, and lines with no "=" or an empty
                // key are skipped; the search ends at the next section line.
                if (strLine.StartsWith(";") || strLine.StartsWith("#") || intEqual <= 0)
                {
                    continue;
                }
                if (string.Equals(strLine.Substring(0, intEqual).Trim(), strKey, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
