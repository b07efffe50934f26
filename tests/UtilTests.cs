using seltalor.Util;
using Xunit;

namespace seltalor.Tests
{
    /// <summary>
    /// WPF-free shared helpers: the DES text kept for passwords in the INI files and the amount in
    /// words printed on documents.
    /// </summary>
    public class UtilTests
    {
        [Fact]
        public void DesPassword_RoundTripsAndIsTakenAsEncryptedOnNextLoad()
        {
            string strPSW = "a";
            // MySqlUtil.LoadMySqlIniConfig keeps a PSW of up to 10 characters as plain text and
            // rewrites it encrypted; a longer one is decrypted.
            string strEncrypted = EncryptClass.DESEncrypt(strPSW, "KEY_HERE", "IV__HERE");

            Assert.True(strEncrypted.Length > 10);
            Assert.Equal(strPSW, EncryptClass.DESDecrypt(strEncrypted, "KEY_HERE", "IV__HERE"));
        }

        [Fact]
        public void Md5Flag_ChangesWithTheDocumentData()
        {
            Assert.Equal(32, EncryptClass.GetMd5("doc|1|2", 32).Length);
            Assert.Equal(EncryptClass.GetMd5("doc|1|2", 32), EncryptClass.GetMd5("doc|1|2"));
            Assert.NotEqual(EncryptClass.GetMd5("doc|1|2", 32), EncryptClass.GetMd5("doc|1|3", 32));
        }

        // Return numbers: the serial is read back from the end of the highest voucher number, with
        // its zeros, after the date digits that a number without a separator carries.
        [Theory]
        [InlineData("SR-0100", 0, 100)]
        [InlineData("250010", 2, 10)]
        public void VoucherSerial_ReadFromTheRight(string strVoucherNo, int intDateDigits, int intExpected)
        {
            Assert.Equal(intExpected, sysFun.ExtractNumberFromRight(strVoucherNo, intDateDigits));
        }

        [Theory]
        [InlineData(1002000.45, "ONE MILLION TWO THOUSAND AND CENTS FORTY FIVE ONLY")]
        public void AmountInWords_English(double dblAmount, string strExpected)
        {
            Assert.Equal(strExpected, NumberToWords.ConvertToEnglishWords((decimal)dblAmount));
        }

        [Theory]
        [InlineData(100000005, 0, "壹亿零伍元整")]
        [InlineData(10.07, 0, "壹拾元零柒分")]
        [InlineData(12345.67, 14, "壹萬貳仟參佰肆拾伍元陸角柒分")]
        public void AmountInWords_Chinese(double dblAmount, int intLanguageID, string strExpected)
        {
            Assert.Equal(strExpected, NumberToWords.ConvertToChineseWords((decimal)dblAmount, intLanguageID));
        }
    }
}
