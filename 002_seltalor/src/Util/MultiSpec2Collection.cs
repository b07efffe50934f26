/*
 * Observable list of MultiSpecClass items that adds nothing to the base collection.
 */
using System.Collections.ObjectModel;

namespace seltalor.Util
{
    public class MultiSpec2Collection : ObservableCollection<MultiSpecClass>
    {
    }
}
