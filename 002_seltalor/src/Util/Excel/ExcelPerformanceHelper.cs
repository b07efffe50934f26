/*
 * Switches an Excel interop Application into a faster mode for bulk work and back again.
 * BeginFastMode saves ScreenUpdating, DisplayAlerts and EnableEvents in an ExcelState snapshot,
 * then turns all three off; EndFastMode writes that snapshot back. A caller has to keep the
 * returned state and pass it to EndFastMode with the same Application; otherwise Excel stays with
 * screen updating, alerts and events switched off. COM failures in either method are swallowed, so
 * neither one throws.
 */
using Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;

namespace seltalor.Util.ExcelPerf
{
    /// <summary>
    /// Excel 性能优化助手类（仅处理 Excel 运行状态）
    /// </summary>
    public class ExcelPerformanceHelper
    {
        /// <summary>
        /// 开启快速运行模式（关闭影响性能的 UI / 事件）
        /// </summary>
        public static ExcelState BeginFastMode(Application oExcel)
        {
            // A null Application yields a null state, which EndFastMode treats as nothing to
            // restore.
            if (oExcel == null)
                return null;

            ExcelState state = new ExcelState();

            // If a read fails, the fields not yet read keep their default of false; if a write
            // fails, the flags already switched off stay off.
            try
            {
                // 记录原始状态
                state.ScreenUpdating = oExcel.ScreenUpdating;
                state.DisplayAlerts = oExcel.DisplayAlerts;
                state.EnableEvents = oExcel.EnableEvents;

                // 关闭影响性能的特性
                oExcel.ScreenUpdating = false;
                oExcel.DisplayAlerts = false;
                oExcel.EnableEvents = false;
            }
            catch
            {
            }

            return state;
        }

        /// <summary>
        /// 恢复 Excel 原始运行模式
        /// </summary>
        public static void EndFastMode(Application oExcel, ExcelState state)
        {
            // Restores exactly the three saved flags, in the same order they were switched off.
            if (oExcel == null || state == null)
                return;

            try
            {
                #region 恢复原始状态

                oExcel.ScreenUpdating = state.ScreenUpdating;
                oExcel.DisplayAlerts = state.DisplayAlerts;
                oExcel.EnableEvents = state.EnableEvents;

                #endregion
            }
            catch
            {
            }
        }

        /// <summary>
        /// 安全读取 Excel.Calculation，避免 COM 异常
        /// </summary>
        private static XlCalculation SafeGetCalculation(Application oExcel)
        {
            // Any COMException while reading falls back to automatic calculation instead of
            // propagating.
            try
            {
                return oExcel.Calculation;
            }
            catch (COMException)
            {
                return XlCalculation.xlCalculationAutomatic;
            }
        }
    }

    /// <summary>
    /// Excel 运行状态快照
    /// </summary>
    public class ExcelState
    {
        public bool ScreenUpdating { get; set; }
        public bool DisplayAlerts { get; set; }
        public bool EnableEvents { get; set; }
        public XlCalculation Calculation { get; set; }
    }
}
