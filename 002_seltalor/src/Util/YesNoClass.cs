/*
 * Builds a two-row option list with SN "0" and "1" and language-file texts, and stores it in the
 * WPF application resources under "YesNoSource" for bindings to use. LoadToAppResources reuses an
 * existing collection in place, or creates one if none is found. Errors are shown in a message
 * box, not thrown.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace seltalor.Util
{
    public class YesNoCollection : ObservableCollection<YesNoClass>
    {
    }

    public class YesNoClass
    {
        public string SN { get; set; }
        public string YesNoText { get; set; }
        public string IsFixRows { get; set; }
        public string IsInsertBlankRows { get; set; }
        public int IsAutoFitRowHeight { get; set; }
        /// <summary>
        /// WPF Binding Resource
        /// </summary>
        /// <param name="blnNeedReload"></param>
        public static void LoadToAppResources(bool blnNeedReload = true)
        {
            try
            {
                YesNoCollection objYesNo;
                objYesNo = Application.Current.Resources["YesNoSource"] as YesNoCollection;

                // With blnNeedReload false, rows are rebuilt only when the resource is missing,
                // not a YesNoCollection, or empty.
                if (blnNeedReload || objYesNo == null || objYesNo.Count == 0)
                {
                    if (objYesNo != null)
                    {
                        // Clearing keeps the same ObservableCollection instance, so controls
                        // already bound to it get change notifications.
                        objYesNo.Clear();
                    }
                    else
                    {
                        objYesNo = new YesNoCollection();
                    }

                    // Runs for i = 0 and 1; e.g. row 1 gets SN "1", IsFixRows "1",
                    // IsInsertBlankRows "1", IsAutoFitRowHeight 1.
                    for (int i = 0; i <= 1; i++)
                    {
                        YesNoClass ct = new YesNoClass();

                        ct.SN = i.ToString();
                        if (i == 0)
                        {
                            ct.YesNoText = gFun.ReadTextFromLanguage("30323");
                        }
                        else if (i == 1)
                        {
                            ct.YesNoText = gFun.ReadTextFromLanguage("30322");
                        }
                        ct.IsFixRows = i.ToString();
                        ct.IsAutoFitRowHeight = i;
                        ct.IsInsertBlankRows = i.ToString();
                        objYesNo.Add(ct);
                    }

                    // Needed to publish a newly created collection; an existing one is simply
                    // stored again.
                    Application.Current.Resources["YesNoSource"] = objYesNo;
                }
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
            }
        }

    }
}
