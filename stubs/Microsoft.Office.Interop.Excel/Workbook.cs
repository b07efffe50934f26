// Stand-in for Excel's _Workbook/Workbook and Sheets: a workbook that holds its worksheets in memory.
// The file named at Open is neither read nor written; any sheet asked for by number or name exists.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Microsoft.Office.Interop.Excel
{
    public class _Workbook
    {
        internal _Workbook(Application app, string fullName)
        {
            Application = app;
            FullName = fullName;
            Sheets = new Sheets(this);
        }

        public Application Application { get; }
        public string FullName { get; }
        public Sheets Sheets { get; }
        public Sheets Worksheets => Sheets;
        public bool Saved { get; set; }

        public void Save()
        {
            Saved = true;
        }

        public void Close(object SaveChanges = null, object Filename = null, object RouteWorkbook = null)
        {
            Application.Workbooks.mList.Remove((Workbook)this);
        }

        // Nothing is printed.
        public void PrintOut(object From = null, object To = null, object Copies = null, object Preview = null,
            object ActivePrinter = null, object PrintToFile = null, object Collate = null, object PrToFileName = null,
            object IgnorePrintAreas = null)
        {
        }

        public void Activate()
        {
        }
    }

    public class Workbook : _Workbook
    {
        internal Workbook(Application app, string fullName) : base(app, fullName)
        {
        }
    }

    public class Sheets : IEnumerable
    {
        private readonly List<Worksheet> mList = new List<Worksheet>();
        private readonly Workbook mWorkbook;

        internal Sheets(_Workbook workbook)
        {
            mWorkbook = (Workbook)workbook;
            Item = new IndexedProperty<dynamic>((index, unused) => get_Item(index));
        }

        public int Count => mList.Count == 0 ? 1 : mList.Count;

        // A number is the 1-based position, a string the sheet name.
        public dynamic get_Item(object Index)
        {
            if (Index is string name)
            {
                Worksheet found = mList.Find(s => s.Name == name);
                if (found == null)
                {
                    found = new Worksheet(mWorkbook, name);
                    mList.Add(found);
                }
                return found;
            }
            int n = Convert.ToInt32(Index);
            while (mList.Count < n)
            {
                mList.Add(new Worksheet(mWorkbook, "Sheet" + (mList.Count + 1)));
            }
            return mList[n - 1];
        }

        [IndexerName("_Default")]
        public dynamic this[object Index] => get_Item(Index);

        public IndexedProperty<dynamic> Item { get; }

        public IEnumerator GetEnumerator()
        {
            get_Item(1);
            return mList.GetEnumerator();
        }
    }

    /// <summary>An indexed property of the object model (such as Sheets.Item[] or Worksheet.Range[]).</summary>
    public class IndexedProperty<T>
    {
        private readonly Func<object, object, T> mGet;

        internal IndexedProperty(Func<object, object, T> get)
        {
            mGet = get;
        }

        public T this[object Index] => mGet(Index, null);

        public T this[object Index1, object Index2] => mGet(Index1, Index2);
    }
}
