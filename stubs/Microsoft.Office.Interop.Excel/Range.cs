// Stand-in for Excel's Range, Font and Validation: a box of cells on a sheet (or its rows or columns)
// that reads and writes the values kept by the sheet and hides rows/columns. Formatting, validation,
// copy/insert/delete and search are only accepted: they change nothing and find nothing.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.Excel
{
    public class Range
    {
        internal enum Kind { Cells, Rows, Columns }

        internal readonly _Worksheet mSheet;
        internal readonly int mRow1, mCol1, mRow2, mCol2;
        private readonly Kind mKind;

        internal Range(_Worksheet sheet, int row1, int col1, int row2, int col2, Kind kind)
        {
            mSheet = sheet;
            mRow1 = row1;
            mCol1 = col1;
            mRow2 = row2;
            mCol2 = col2;
            mKind = kind;
        }

        internal static bool IsMissing(object o)
        {
            return o == null || o is Missing;
        }

        // "A1", "$A$1", "A1:C5", "B:D", "5:10", or a Range.
        internal static Range Resolve(_Worksheet sheet, object cell)
        {
            if (cell is Range r)
            {
                return r;
            }
            string[] parts = cell.ToString().Replace("$", "").Split(':');
            ParseRef(parts[0], out int row1, out int col1, out bool noRow1, out bool noCol1);
            ParseRef(parts[parts.Length - 1], out int row2, out int col2, out bool noRow2, out bool noCol2);
            if (noRow1 || noRow2)
            {
                row1 = 1;
                row2 = _Worksheet.MaxRow;
            }
            if (noCol1 || noCol2)
            {
                col1 = 1;
                col2 = _Worksheet.MaxCol;
            }
            return new Range(sheet, Math.Min(row1, row2), Math.Min(col1, col2), Math.Max(row1, row2), Math.Max(col1, col2), Kind.Cells);
        }

        private static void ParseRef(string s, out int row, out int col, out bool noRow, out bool noCol)
        {
            s = s.Trim().ToUpperInvariant();
            int i = 0;
            col = 0;
            while (i < s.Length && char.IsLetter(s[i]))
            {
                col = col * 26 + (s[i] - 'A' + 1);
                i++;
            }
            noCol = i == 0;
            noRow = i == s.Length;
            row = noRow ? 0 : int.Parse(s.Substring(i));
        }

        private static int ToCol(object col)
        {
            if (col is string s && s.Length > 0 && char.IsLetter(s[0]))
            {
                ParseRef(s, out int row, out int n, out bool noRow, out bool noCol);
                return n;
            }
            return Convert.ToInt32(col);
        }

        private int RowCount => mRow2 - mRow1 + 1;
        private int ColCount => mCol2 - mCol1 + 1;

        public Application Application => mSheet.Application;
        public Worksheet Worksheet => (Worksheet)mSheet;
        public int Row => mRow1;
        public int Column => mCol1;

        public int Count
        {
            get
            {
                switch (mKind)
                {
                    case Kind.Rows:
                        return RowCount;
                    case Kind.Columns:
                        return ColCount;
                    default:
                        return (int)Math.Min((long)RowCount * ColCount, int.MaxValue);
                }
            }
        }

        public Range Cells => new Range(mSheet, mRow1, mCol1, mRow2, mCol2, Kind.Cells);
        public Range Rows => new Range(mSheet, mRow1, mCol1, mRow2, mCol2, Kind.Rows);
        public Range Columns => new Range(mSheet, mRow1, mCol1, mRow2, mCol2, Kind.Columns);
        public Range EntireRow => new Range(mSheet, mRow1, 1, mRow2, _Worksheet.MaxCol, Kind.Rows);
        public Range EntireColumn => new Range(mSheet, 1, mCol1, _Worksheet.MaxRow, mCol2, Kind.Columns);

        /// <summary>
        /// Rows[n] / Rows["5:10"], Columns[n] / Columns["B:D"], Cells[row, col] (col may be a letter),
        /// each counted from the top-left cell of this range; Cells[n] is the n-th cell.
        /// </summary>
        [IndexerName("_Default")]
        public dynamic this[object RowIndex, object ColumnIndex]
        {
            get { return Item(RowIndex, ColumnIndex); }
            set { Item(RowIndex, ColumnIndex).Value2 = value; }
        }

        [IndexerName("_Default")]
        public dynamic this[object RowIndex]
        {
            get { return Item(RowIndex, null); }
            set { Item(RowIndex, null).Value2 = value; }
        }

        private Range Item(object rowIndex, object colIndex)
        {
            if (IsMissing(colIndex) && mKind != Kind.Cells)
            {
                if (rowIndex is string s)
                {
                    Range r = Resolve(mSheet, s);
                    return mKind == Kind.Rows
                        ? new Range(mSheet, r.mRow1, mCol1, r.mRow2, mCol2, Kind.Rows)
                        : new Range(mSheet, mRow1, r.mCol1, mRow2, r.mCol2, Kind.Columns);
                }
                int n = Convert.ToInt32(rowIndex);
                return mKind == Kind.Rows
                    ? new Range(mSheet, mRow1 + n - 1, mCol1, mRow1 + n - 1, mCol2, Kind.Rows)
                    : new Range(mSheet, mRow1, mCol1 + n - 1, mRow2, mCol1 + n - 1, Kind.Columns);
            }
            int row, col;
            if (IsMissing(colIndex))
            {
                int n = Convert.ToInt32(rowIndex) - 1;
                row = mRow1 + n / ColCount;
                col = mCol1 + n % ColCount;
            }
            else
            {
                row = mRow1 + Convert.ToInt32(rowIndex) - 1;
                col = mCol1 + ToCol(colIndex) - 1;
            }
            return new Range(mSheet, row, col, row, col, Kind.Cells);
        }

        /// <summary>One cell: its value. Several cells: a 1-based [rows, columns] array of their values.</summary>
        public dynamic Value2
        {
            get
            {
                if (mRow1 == mRow2 && mCol1 == mCol2)
                {
                    mSheet.mValues.TryGetValue(_Worksheet.Key(mRow1, mCol1), out object v);
                    return v;
                }
                object[,] arr = (object[,])Array.CreateInstance(typeof(object), new[] { RowCount, ColCount }, new[] { 1, 1 });
                for (int r = 1; r <= RowCount; r++)
                {
                    for (int c = 1; c <= ColCount; c++)
                    {
                        mSheet.mValues.TryGetValue(_Worksheet.Key(mRow1 + r - 1, mCol1 + c - 1), out object v);
                        arr[r, c] = v;
                    }
                }
                return arr;
            }
            set
            {
                object v = value;
                if (v is Array arr && arr.Rank == 2)
                {
                    int rows = Math.Min(RowCount, arr.GetLength(0));
                    int cols = Math.Min(ColCount, arr.GetLength(1));
                    for (int r = 0; r < rows; r++)
                    {
                        for (int c = 0; c < cols; c++)
                        {
                            SetCell(mRow1 + r, mCol1 + c, arr.GetValue(arr.GetLowerBound(0) + r, arr.GetLowerBound(1) + c));
                        }
                    }
                    return;
                }
                if (v == null)
                {
                    foreach (long key in new System.Collections.Generic.List<long>(mSheet.mValues.Keys))
                    {
                        int row = (int)(key / (_Worksheet.MaxCol + 1));
                        int col = (int)(key % (_Worksheet.MaxCol + 1));
                        if (row >= mRow1 && row <= mRow2 && col >= mCol1 && col <= mCol2)
                        {
                            mSheet.mValues.Remove(key);
                        }
                    }
                    return;
                }
                for (int r = mRow1; r <= mRow2; r++)
                {
                    for (int c = mCol1; c <= mCol2; c++)
                    {
                        SetCell(r, c, v);
                    }
                }
            }
        }

        private void SetCell(int row, int col, object v)
        {
            if (v == null)
            {
                mSheet.mValues.Remove(_Worksheet.Key(row, col));
            }
            else
            {
                mSheet.mValues[_Worksheet.Key(row, col)] = v;
            }
        }

        public dynamic Value
        {
            get { return Value2; }
            set { Value2 = value; }
        }

        // Excel answers to "value" too, because late-bound calls to it ignore case.
        public dynamic value
        {
            get { return Value2; }
            set { Value2 = value; }
        }

        public dynamic get_Value(object RangeValueDataType = null)
        {
            return Value2;
        }

        /// <summary>Whole columns: the columns are hidden; otherwise the rows.</summary>
        public dynamic Hidden
        {
            get
            {
                bool byCol = mRow1 == 1 && mRow2 == _Worksheet.MaxRow;
                for (int i = byCol ? mCol1 : mRow1; i <= (byCol ? mCol2 : mRow2); i++)
                {
                    if (!(byCol ? mSheet.mHiddenCols : mSheet.mHiddenRows).Contains(i))
                    {
                        return false;
                    }
                }
                return true;
            }
            set
            {
                bool byCol = mRow1 == 1 && mRow2 == _Worksheet.MaxRow;
                for (int i = byCol ? mCol1 : mRow1; i <= (byCol ? mCol2 : mRow2); i++)
                {
                    if (Convert.ToBoolean((object)value))
                    {
                        (byCol ? mSheet.mHiddenCols : mSheet.mHiddenRows).Add(i);
                    }
                    else
                    {
                        (byCol ? mSheet.mHiddenCols : mSheet.mHiddenRows).Remove(i);
                    }
                }
            }
        }

        public dynamic MergeCells { get; set; } = false;
        public dynamic HorizontalAlignment { get; set; }
        public dynamic RowHeight { get; set; } = 15.0;
        public Font Font { get; } = new Font();
        public Validation Validation { get; } = new Validation();

        // Sizes and positions in points, by Excel's default row height and column width.
        public dynamic Width => ColCount * 48.0;
        public dynamic Height => RowCount * 15.0;
        public dynamic Left => (mCol1 - 1) * 48.0;
        public dynamic Top => (mRow1 - 1) * 15.0;

        public Range Find(object What, object After = null, object LookIn = null, object LookAt = null, object SearchOrder = null,
            XlSearchDirection SearchDirection = XlSearchDirection.xlNext, object MatchCase = null, object MatchByte = null, object SearchFormat = null)
        {
            return null;
        }

        public Range FindNext(object After = null)
        {
            return null;
        }

        public dynamic Insert(object Shift = null, object CopyOrigin = null)
        {
            return true;
        }

        public dynamic Delete(object Shift = null)
        {
            return true;
        }

        public dynamic Copy(object Destination = null)
        {
            return true;
        }

        public dynamic PasteSpecial(XlPasteType Paste = XlPasteType.xlPasteAll, XlPasteSpecialOperation Operation = XlPasteSpecialOperation.xlPasteSpecialOperationNone,
            object SkipBlanks = null, object Transpose = null)
        {
            return true;
        }

        public dynamic AutoFit()
        {
            return true;
        }

        public dynamic Select()
        {
            return true;
        }
    }

    public class Font
    {
        public dynamic Bold { get; set; } = false;
    }

    public class Validation
    {
        public void Add(XlDVType Type, object AlertStyle = null, object Operator = null, object Formula1 = null, object Formula2 = null)
        {
        }

        public void Delete()
        {
        }

        public bool IgnoreBlank { get; set; }
        public bool InCellDropdown { get; set; }
    }
}
