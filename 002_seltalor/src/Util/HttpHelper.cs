/*
 * Talks to a licence server through plain HTTP form posts with WebClient, each public call naming
 * one action under the server's base address. Every call goes through Post, which turns any reply
 * or failure into an integer code and an optional message; callers then decide whether to show
 * that message. The machine code sent with verify and register calls comes from the first hard
 * drive that reports a serial number.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace seltalor.Util
{
    /// <summary>
    /// Client of the licence server. Each call posts form fields to http://&lt;server&gt;/&lt;action&gt; and gets back
    /// "code" or "code;message". The server is config.ini [licence] server (host:port).
    /// Codes: 1 verified, -1 close, -2/-4 licensed login, 402 grace period over; anything else is a refusal.
    /// </summary>
    class HttpHelper
    {
        /// <summary>
        /// Code given for a failed request or a reply whose first part is not an integer; no caller
        /// treats it as success.
        /// </summary>
        public const int RESULT_REFUSED = 0;

        private static string GetServerUrl()
        {
            return "http://" + gVar.giniConfig.ReadString("licence", "server", "127.0.0.1:8765") + "/";
        }

        /// <summary>
        /// Posts the fields as a form and splits the UTF-8 reply at its first ";" only, so a
        /// message may contain semicolons: "402;a;b" gives 402 and "a;b", while "1" gives 1 with a
        /// null message.
        /// </summary>
        private static int Post(string strAction, NameValueCollection fields, out string strMsg, string strServerUrl = null)
        {
            strMsg = null;
            try
            {
                using (WebClient client = new WebClient())
                {
                    string strReply = Encoding.UTF8.GetString(client.UploadValues((strServerUrl ?? GetServerUrl()) + strAction, fields));
                    string[] arrReply = strReply.Split(new char[] { ';' }, 2);
                    strMsg = arrReply.Length > 1 ? arrReply[1] : null;
                    int intCode;
                    return int.TryParse(arrReply[0].Trim(), out intCode) ? intCode : RESULT_REFUSED;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("HttpHelper." + strAction, ex);
                strMsg = ex.Message;
            }
            return RESULT_REFUSED;
        }

        private static string GetMachineCode()
        {
            try
            {
                // The first drive with a non-empty serial decides the code; when none has one, or
                // listing fails, an empty string is sent as the mc field.
                foreach (HardDriveClass hd in MacClass.GetHardDriveInfo())
                {
                    if (!string.IsNullOrEmpty(hd.PhysicalSN))
                    {
                        return EncryptClass.GetMC(hd.PhysicalSN, hd.Model);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("HttpHelper.GetMachineCode", ex);
            }
            return "";
        }

        private static void ShowMsg(string strMsg)
        {
            // A reply with a bare code has no message, so nothing is shown.
            if (!string.IsNullOrEmpty(strMsg))
            {
                System.Windows.MessageBox.Show(strMsg);
            }
        }

        /// <summary>
        /// Verifies this PC. A missing gVar.gLicense is set to this machine's licence, not activated: the reply carries
        /// no licence data this client reads, so nothing here activates one.
        /// </summary>
        public static int VerifyPCNew(ref bool blnIsExpired, bool blnShowMsg)
        {
            // The licence goes through a local and is written back, so a licence created in
            // VerifyPC is stored in gVar.gLicense.
            LicenseClass license = gVar.gLicense;
            int intCode = VerifyPC(null, ref license, ref blnIsExpired);
            gVar.gLicense = license;
            return intCode;
        }

        /// <summary>VerifyPCNew's work on the given licence; strServerUrl null is the config.ini server.</summary>
        public static int VerifyPC(string strServerUrl, ref LicenseClass license, ref bool blnIsExpired)
        {
            string strMsg;
            string strMachineCode = GetMachineCode();
            // The machine code is read once and used both for the request and for a new licence,
            // so the two always agree.
            int intCode = Post("verify", new NameValueCollection { { "mc", strMachineCode } }, out strMsg, strServerUrl);
            // A new licence is made whatever code the server returns; an existing licence is left
            // unchanged.
            if (license == null)
            {
                license = new LicenseClass();
                license.MachineCode = strMachineCode;
                license.IsActived = 0;
                license.OfflineAuth = 0;
            }
            // blnIsExpired is reset to false on every call.
            blnIsExpired = false;
            return intCode;
        }

        public static int RegPC(string strSerial, string strCompanyName, bool blnShowMsg)
        {
            string strMsg;
            int intCode = Post("register", new NameValueCollection { { "mc", GetMachineCode() }, { "sn", strSerial }, { "company", strCompanyName } }, out strMsg);
            // Only failure messages are shown, and only when blnShowMsg is set.
            if (intCode != 1 && blnShowMsg)
            {
                ShowMsg(strMsg);
            }
            return intCode;
        }

        public static bool CanAddCompany(string strLicenceCode, bool blnShowMsg)
        {
            string strMsg;
            // Only a reply of exactly 1 allows adding; a refusal code, a non-numeric reply or a
            // network failure all give false.
            bool blnCan = Post("can_add_company", new NameValueCollection { { "sn", strLicenceCode } }, out strMsg) == 1;
            if (!blnCan && blnShowMsg)
            {
                ShowMsg(strMsg);
            }
            return blnCan;
        }

        public static int DisableAddCompany(string strLicenceCode, bool blnShowMsg)
        {
            string strMsg;
            int intCode = Post("disable_add_company", new NameValueCollection { { "sn", strLicenceCode } }, out strMsg);
            if (intCode != 1 && blnShowMsg)
            {
                ShowMsg(strMsg);
            }
            return intCode;
        }

        public static bool IsConnectedInternet(bool blnShowMsg)
        {
            // Checks the server's base address with an argument of 1 and blocks the calling thread
            // until the check completes.
            return NetworkChecker.TryReachUrlWithRetriesAsync(GetServerUrl(), 1).GetAwaiter().GetResult();
        }
    }
}
