// Stand-in for Excel's _Application/Application, Workbooks, Window and Dialogs: an Excel session that only keeps
// the workbooks opened in it and the settings written to it; nothing is shown and nothing is printed.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Excel
{
    public class _Application
    {
        internal _Application()
        {
            Workbooks = new Workbooks((Application)this);
            ActiveWindow = new Window();
            Dialogs = new Dialogs();
        }

        public Workbooks Workbooks { get; }
        public Application Application => (Application)this;
        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; } = true;
        public bool ScreenUpdating { get; set; } = true;
        public bool EnableEvents { get; set; } = true;
        public XlCalculation Calculation { get; set; } = XlCalculation.xlCalculationAutomatic;
        public XlWindowState WindowState { get; set; } = XlWindowState.xlNormal;
        // No window exists, so there is no window handle.
        public int Hwnd => 0;
        public Window ActiveWindow { get; }
        public Dialogs Dialogs { get; }

        public void Quit()
        {
            Workbooks.mList.Clear();
        }
    }

    public class Application : _Application
    {
    }

    public class Workbooks : IEnumerable
    {
        internal readonly List<Workbook> mList = new List<Workbook>();
        private readonly Application mApp;

        internal Workbooks(Application app)
        {
            mApp = app;
        }

        public int Count => mList.Count;

        // The file itself is not read: the workbook starts empty and keeps what is written to it.
        public Workbook Open(string Filename, object UpdateLinks = null, object ReadOnly = null, object Format = null,
            object Password = null, object WriteResPassword = null, object IgnoreReadOnlyRecommended = null,
            object Origin = null, object Delimiter = null, object Editable = null, object Notify = null,
            object Converter = null, object AddToMru = null, object Local = null, object CorruptLoad = null)
        {
            Workbook wb = new Workbook(mApp, Filename);
            mList.Add(wb);
            return wb;
        }

        public IEnumerator GetEnumerator()
        {
            return mList.GetEnumerator();
        }
    }

    public class Window
    {
        public bool Activate()
        {
            return true;
        }
    }

    public class Dialogs
    {
        public Dialog this[XlBuiltInDialog Index] => new Dialog();
    }

    public class Dialog
    {
        // Nothing is shown; the answer is "cancelled".
        public bool Show(params object[] Args)
        {
            return false;
        }
    }
}
