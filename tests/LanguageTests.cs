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
    }
}
