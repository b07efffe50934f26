using System;
using System.Threading.Tasks;
using MySqlConnector;
using seltalor.Util;
using Xunit;

namespace seltalor.Tests
{
    /// <summary>
    /// Settings screens are WPF; these go through the WPF-free helpers their jobs rely on.
    /// </summary>
    public class SettingsTests
    {
        // Printer setup: the A4/POS paper choice of sales (10) and returns (11) is kept under its own key.
        [Fact]
        public void PrinterSetup_PaperChoiceKeyPerDocument()
        {
            Assert.Equal("sales", sysFun.GetPosIniFieldName(10));
            Assert.Equal("return", sysFun.GetPosIniFieldName(11));
        }
    }
}
