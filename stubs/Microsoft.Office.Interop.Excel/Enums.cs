// Stand-in for the Excel object model's enumerations: only the members the program uses, with Excel's values.
namespace Microsoft.Office.Interop.Excel
{
    public enum XlSearchDirection { xlNext = 1, xlPrevious = 2 }

    public enum XlInsertShiftDirection { xlShiftToRight = -4161, xlShiftDown = -4121 }

    public enum XlDeleteShiftDirection { xlShiftToLeft = -4159, xlShiftUp = -4162 }

    public enum XlWindowState { xlMaximized = -4137, xlMinimized = -4140, xlNormal = -4143 }

    public enum XlPasteType { xlPasteAll = -4104 }

    public enum XlPasteSpecialOperation { xlPasteSpecialOperationNone = -4142 }

    public enum XlHAlign { xlHAlignCenter = -4108, xlHAlignLeft = -4131, xlHAlignRight = -4152 }

    public enum XlDVType { xlValidateList = 3 }

    public enum XlDVAlertStyle { xlValidAlertStop = 1 }

    public enum XlFormatConditionOperator { xlNotBetween = 2 }

    public enum XlBuiltInDialog { xlDialogPrintPreview = 222 }

    public enum XlCalculation { xlCalculationAutomatic = -4105, xlCalculationManual = -4135 }
}
