using System;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using seltalor.Util;
using Xunit;

namespace seltalor.Tests
{
    // Reads Resources/Lang/<id>.txt from the test output folder (LoadLanguage is the WPF-free part of LanguageChange).
    public class LanguageTests
    {
        [Fact]
        public void ReadTextFromLanguage_GivesTextOfLoadedLanguage()
        {
            gFun.LoadLanguage(0);
            Assert.Equal("确认", gFun.ReadTextFromLanguage("30021"));

            gFun.LoadLanguage(2);
            Assert.Equal("Confirm", gFun.ReadTextFromLanguage("30021"));
        }

        [Fact]
        public void ReadTextFromLanguage_LanguageWithoutFileFallsBackToEnglish()
        {
            gFun.LoadLanguage(9);
            Assert.Equal("Confirm", gFun.ReadTextFromLanguage("30021"));
            // a key with no text in any file gives the key itself, never null
            Assert.Equal("TBA", gFun.ReadTextFromLanguage("TBA"));
        }

        // Printing copies a shipped custom template into the local folder and puts its captions into the current language.
        [Fact]
        public void TranslateCustomTempalte_CaptionsInCurrentLanguageFieldCodesKept()
        {
            string strFile = Path.Combine(Path.GetTempPath(), "invoice_" + Guid.NewGuid().ToString("N") + ".xlsx");
            File.Copy(DatabaseTests.RepoFile("002_seltalor/Resources/Template/CustomTemplate/invoice.xlsx"), strFile);
            try
            {
                gFun.LoadLanguage(0);
                ExcelTranslateClass.TranslateCustomTempalte(MsgId.CashSale, strFile);
                using (FileStream fs = File.OpenRead(strFile))
                {
                    ISheet sheet = new XSSFWorkbook(fs).GetSheetAt(0);
                    Assert.Equal("销售发票", sheet.GetRow(4).GetCell(0).StringCellValue);
                    Assert.Equal("单号", sheet.GetRow(5).GetCell(0).StringCellValue);
                    Assert.Equal("[voucher_no]", sheet.GetRow(5).GetCell(1).StringCellValue);
                }
            }
            finally
            {
                File.Delete(strFile);
                gFun.LoadLanguage(2);
            }
        }
    }
}
