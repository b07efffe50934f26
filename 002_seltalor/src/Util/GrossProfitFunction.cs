/*
 * Declares an empty class and an observable collection of IncomeExpenseClass rows.
 */
using seltalor.Util;
using System.Collections.ObjectModel;

namespace seltalor.Util
{
    class GrossProfitFunction
    {
    }

    public class IncomeCollection : ObservableCollection<IncomeExpenseClass> // implements INotifyPropertyChanged
    {
    }
}
