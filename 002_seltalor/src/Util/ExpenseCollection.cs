/*
 * Observable list of IncomeExpenseClass rows that reports added and removed items to bound views.
 */
using System.Collections.ObjectModel;

namespace seltalor.Util
{
    public class ExpenseCollection : ObservableCollection<IncomeExpenseClass>
    {

    }
}
