/*
 * Notifying row model for per-document print settings, meant for data binding. Setting IsFixRows,
 * IsInsertBlankRows, IsAutoFitRowHeight or NumberOfRows raises PropertyChanged with that
 * property's name, so bound controls refresh. All other properties are plain auto-properties that
 * raise nothing, so a change made after binding is not shown until the row is rebound.
 */
using System.ComponentModel;

namespace seltalor.Util
{
class PrintParaClass : INotifyPropertyChanged
{
    #region Declarations                        
    /// <summary>
    /// Backing fields for the four notifying properties; writing them directly skips the change
    /// event.
    /// </summary>
    private int mintIsAutoFitRowHeight;
    private int mintIsFixRows;
    private int mintIsInsertBlankRows;
    private string mstrNumberOfRows;
    #endregion
    #region Implements INotifyPropertyChanged
    /// <summary>
    /// Event when value changed
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;
    #endregion
    #region Public Properties
    public int SN { get; set; }
    //RowID
    public int RowID { get; set; }
    public int MsgID { get; set; }
    //DocTypeName
    public string DocTypeName { get; set; }
    //FixRowsDefaultValue
    public int AllowFixRows { get; set; }
    public int NumberOfRowsOrginal { get; set; }
    //FixRows
    public int IsFixRows
    {
        get { return mintIsFixRows; }
        // The event is raised on every set, even when the new value equals the old one.
        set
        {
            mintIsFixRows = value;
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("IsFixRows"));
            }
        }
    }
    //InsertBlankRows
    public int IsInsertBlankRows
    {
        get { return mintIsInsertBlankRows; }
        set
        {
            mintIsInsertBlankRows = value;
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("IsInsertBlankRows"));
            }
        }
    }
    //AutofitRowHeight
    public int IsAutoFitRowHeight
    {
        get { return mintIsAutoFitRowHeight; }
        set
        {
            mintIsAutoFitRowHeight = value;
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("IsAutoFitRowHeight"));
            }
        }
    }
    //NumberOfRows
    public string NumberOfRows
    {
        // NumberOfRows is kept as a string, so any numeric check or conversion happens where it is
        // read.
        get { return mstrNumberOfRows; }
        set
        {
            mstrNumberOfRows = value;
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("NumberOfRows"));
            }
        }
    }
    #endregion
}
}
