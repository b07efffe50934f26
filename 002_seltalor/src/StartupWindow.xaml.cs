/*
 * Startup window that runs the launch sequence and then hands control to the login or trial
 * registration window. The constructor prepares the data and local folders, refreshes the bundled
 * updater, works out whether this is the international build, loads the INI settings and picks the
 * UI language. It may also start an update check. It then tries OfflineAuth against the encrypted
 * files under the Auth folder, and falls back to OnlineAuth when that fails. A successful online
 * check rewrites those files through GenerateOfflineAuthFile, so the next launch can pass offline.
 * Every step reports its own exceptions in a message box, so one failing step does not stop the
 * later ones.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using seltalor.Util;
using seltalor.Util.Update;

namespace seltalor
{
    public partial class StartupWindow : Window
    {
        public StartupWindow()
        {
            try
            {
                // InitVar must run before CheckIfInternationalVersion, because it sets
                // gVar.gblnIsFromMSStore, which that check reads.
                this.InitializeComponent();
                this.InitVar();

                sysFun.CreateProramDataDir();

                this.EnsureLocalFolder();
                this.EnsureUpdater();
                // CheckIfInternationalVersion must run before SetLanugage, which branches on the
                // flag it sets.
                this.CheckIfInternationalVersion();
                sysFun.InitINIFile();
                this.SetLanugage();

                // The update check runs only when online upgrades are allowed and the INI
                // auto-check value is exactly 1; the false argument is passed through to
                // UpdateService.
                if (sysFun.AllowOnlineGrade())
                {
                    if (sysFun.GetAutoCheckNewVersionFromINI() == 1)
                    {
                        Util.Update.UpdateService.CheckUpdate(gVar.gintCurLanguageID, false);
                    }
                }
                // OfflineAuth returns false on any missing file, mismatch or exception. In that
                // case the network path decides what happens next and may itself open login or
                // trial.
                if (this.OfflineAuth())
                {
                    // A valid offline licence means the session is not a trial, which reverses the
                    // default set in InitVar.
                    gVar.gblnIsUsingOnlineTrial = false;
                    this.GoToLogin();
                }
                else
                {
                    this.OnlineAuth();
                }
            }
            catch (Exception ex) { System.Windows.MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Keeps the Updater folder next to the executable in step with the copy shipped under
        /// Resources\Updater. If there is no shipped copy, nothing is done.
        /// </summary>
        private void EnsureUpdater()
        {
            try
            {
                string appDir = AppDomain.CurrentDomain.BaseDirectory;
                string targetUpdater = System.IO.Path.Combine(appDir, "Updater");         // 运行目录下的 Updater（exe 总在这里）
                string resourceUpdater = System.IO.Path.Combine(appDir, "Resources", "Updater"); // 安装包里自带的新版本

                if (!System.IO.Directory.Exists(resourceUpdater))
                    return;

                // On first run the whole shipped folder is copied, so the file-level comparison
                // below is skipped.
                if (!System.IO.Directory.Exists(targetUpdater))
                {
                    FileUtil.CopyDirectory(resourceUpdater, targetUpdater, true);
                    return;
                }

                // 比较文件大小+修改时间，自动更新 Updater
                string srcFile = System.IO.Path.Combine(resourceUpdater, UpdateService.UPDATER_FILE_NAME_WITH_EXT);
                string dstFile = System.IO.Path.Combine(targetUpdater, UpdateService.UPDATER_FILE_NAME_WITH_EXT);
                System.IO.FileInfo srcInfo = new System.IO.FileInfo(srcFile);
                System.IO.FileInfo dstInfo = new System.IO.FileInfo(dstFile);
                // The folder is recopied when the installed updater executable is missing, differs
                // in size, or is older. For example, a shipped 120,000-byte file against an
                // installed 118,000-byte one triggers a copy whatever the timestamps are. If the
                // shipped executable itself is missing, reading srcInfo.Length throws
                // FileNotFoundException, which ends in the message box below.
                if (!dstInfo.Exists || srcInfo.Length != dstInfo.Length || srcInfo.LastWriteTime > dstInfo.LastWriteTime)
                {
                    FileUtil.CopyDirectory(resourceUpdater, targetUpdater, true);
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Store installs always count as international. Other installs count only when
        /// Local\international.ini exists under the application base directory.
        /// </summary>
        private void CheckIfInternationalVersion()
        {
            try
            {
                if (gVar.gblnIsFromMSStore)
                {
                    gVar.gblnIsInstalledInternationalSW = true;
                }
                else
                {
                    gVar.gblnIsInstalledInternationalSW = System.IO.File.Exists(AppDomain.CurrentDomain.BaseDirectory.ToString() + "Local\\international.ini");
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Chooses the language ID passed to gFun.LanguageChange. For the international build it
        /// first uses the INI LANGUAGE/default value, then falls back to the current thread
        /// culture. The domestic build is fixed at 0.
        /// </summary>
        private void SetLanugage()
        {
            try
            {
                int lanugageID;

                if (gVar.gblnIsInstalledInternationalSW)
                {
                    //从运行目录开始，根据参数设置缺省语言
                    lanugageID = gVar.giniLocal.ReadInt("LANGUAGE", "default", -1);

                    // Only IDs from 0 to 14 are accepted from the INI. The -1 default returned for
                    // a missing key always falls through to the culture lookup.
                    if (lanugageID > 14 || lanugageID < 0)
                    {
                        //根据windows系统命令取出系统语言作为缺省语言
                        string culture = System.Threading.Thread.CurrentThread.CurrentCulture.Name.ToUpper();
                        // Most cultures are matched on their first two letters, while Chinese is
                        // matched on the full name. For example, "fr-CA" becomes "FR-CA",
                        // countryName "FR", and ID 6. "zh-TW" becomes "ZH-TW" and ID 14.
                        string countryName = culture.Substring(0, 2);

                        if (countryName.Equals("EN"))
                        {
                            // Every culture that starts with EN maps to 2, which is also the
                            // fallback for anything not listed.
                            lanugageID = 2;
                        }
                        else if (culture.Equals("ZH-CN") || culture.Equals("ZH-HANS") || culture.Equals("ZH-SG"))
                        {
                            lanugageID = 0;
                        }
                        else if (culture.Equals("ZH-TW"))
                        {
                            lanugageID = 14;
                        }
                        else if (culture.Equals("ZH-HK") || culture.Equals("ZH-HANT") || culture.Equals("ZH-MO"))
                        {
                            lanugageID = 1;
                        }
                        else if (countryName.Equals("FR"))
                        {
                            lanugageID = 6;
                        }
                        else if (countryName.Equals("DE"))
                        {
                            lanugageID = 9;
                        }
                        else if (countryName.Equals("ID"))
                        {
                            lanugageID = 3;
                        }
                        else if (countryName.Equals("JA"))
                        {
                            lanugageID = 12;
                        }
                        else if (countryName.Equals("PT"))
                        {
                            lanugageID = 8;
                        }
                        else if (countryName.Equals("RU"))
                        {
                            lanugageID = 11;
                        }
                        else if (countryName.Equals("ES"))
                        {
                            lanugageID = 7;
                        }
                        else if (countryName.Equals("TH"))
                        {
                            lanugageID = 4;
                        }
                        else if (countryName.Equals("VI"))
                        {
                            lanugageID = 5;
                        }
                        else
                        {
                            lanugageID = 2;//英文
                        }
                    }
                }
                else
                {
                    lanugageID = 0;//国内版始终为简中
                }
                gFun.LanguageChange(lanugageID);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Creates the local parameter folder from the OtherConfig\Local template only when the
        /// folder is missing. An existing folder is never overwritten, and if there is no template
        /// nothing is created.
        /// </summary>
        private void EnsureLocalFolder()
        {
            try
            {
                string strLocalDir = sysFun.GetLocalDir();
                if (!System.IO.Directory.Exists(strLocalDir))
                {
                    string strLocalParamTempFile = AppDomain.CurrentDomain.BaseDirectory.ToString() + "OtherConfig\\Local";
                    if (System.IO.Directory.Exists(strLocalParamTempFile))
                    {
                        Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(strLocalParamTempFile, strLocalDir);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 成功激活后生成机器码加密信息，更新包不受影响
        /// </summary>
        private bool GenerateOfflineAuthFile()
        {
            // Writes five files under the program data Auth folder from the values in
            // gVar.gLicense. ma.cert holds the machine code, encrypted with the MAC public key.
            // li.cert holds the licence code as plain text. co.cert holds the company name,
            // dt.cert holds "ActivatedTime;AfterSalesServiceTime", and au.cert holds a
            // semicolon-separated list of key=value flags. Each of the last three is encrypted
            // with the auth public key. OfflineAuth later reads back exactly these names and
            // formats. It returns true only when every write succeeded.
            bool rdtn = false;

            RSA rsa = null;
            try
            {
                string strAppDataDir = sysFun.CreateProramDataDir();

                // A null result from CreateProramDataDir means there is no base folder to write
                // into, so nothing is generated.
                if (strAppDataDir == null)
                {
                    return false;
                }

                strAppDataDir = strAppDataDir + "\\Auth";

                if (!System.IO.Directory.Exists(strAppDataDir))
                {
                    System.IO.Directory.CreateDirectory(strAppDataDir);
                }

                rsa = new RSA();
                //机器码
                string strMACertFile = strAppDataDir + "\\ma.cert";

                // ma.cert and li.cert are deleted before they are rewritten, while co.cert and
                // dt.cert are simply overwritten by WriteAllText.
                if (System.IO.File.Exists(strMACertFile))
                {
                    System.IO.File.Delete(strMACertFile);
                }

                string strMD5MAC = rsa.Encrypt(gVar.gLicense.MachineCode, rsa.GetPublicKeyForMAC());
                System.IO.File.WriteAllText(strMACertFile, strMD5MAC);

                //license code
                string strLicenseCodeCertFile = strAppDataDir + "\\li.cert";

                if (System.IO.File.Exists(strLicenseCodeCertFile))
                {
                    System.IO.File.Delete(strLicenseCodeCertFile);
                }

                System.IO.File.WriteAllText(strLicenseCodeCertFile, gVar.gLicense.LicenceCode);
                
                //company file
                string strCompanyFile = strAppDataDir + "\\co.cert";
                string strMD5Company = rsa.Encrypt(gVar.gLicense.CompanyName, rsa.GetPublicKeyForAuth());
                System.IO.File.WriteAllText(strCompanyFile, strMD5Company);

                //datetime file
                string strDateTimeFile = strAppDataDir + "\\dt.cert";
                // The semicolon is the separator that OfflineAuth splits on to recover the two
                // times, at index 0 and index 1.
                string strADateTime = gVar.gLicense.ActivatedTime + ";" + gVar.gLicense.AfterSalesServiceTime;
                string strMD5ADateTime = rsa.Encrypt(strADateTime, rsa.GetPublicKeyForAuth());
                System.IO.File.WriteAllText(strDateTimeFile, strMD5ADateTime);

                //Au
                string strAuthFile = strAppDataDir + "\\au.cert";

                if (!System.IO.File.Exists(strAuthFile))
                {
                    System.IO.File.Delete(strAuthFile);
                }

                // Each key=value pair is separated by ';' with no trailing separator. OfflineAuth
                // needs SN to match li.cert, and it needs AT and OF to be 1. The other flags must
                // be integers.
                string strContent = "SN=" + gVar.gLicense.LicenceCode + ";"
                                  + "AT=" + gVar.gLicense.IsActived.ToString() + ";"
                                  + "OF=" + gVar.gLicense.OfflineAuth.ToString() + ";"
                                  + "ED=" + gVar.gLicense.EditionType.ToString() + ";"
                                  + "PS=" + gVar.gLicense.CanUsePurchaseShipping.ToString() + ";"
                                  + "TP=" + gVar.gLicense.CanUseTaxedPrice.ToString() + ";"
                                  + "PK=" + gVar.gLicense.CanUsePickup.ToString() + ";"
                                  + "IA=" + gVar.gLicense.CanUseInventoryAlert.ToString() + ";"
                                  + "MP=" + gVar.gLicense.CanUseMultiProductPic.ToString() + ";"
                                  + "SMALL_CHANGE=" + gVar.gLicense.CanUseSmallChange.ToString();

                string strMD5Content = rsa.Encrypt(strContent, rsa.GetPublicKeyForAuth());

                System.IO.File.WriteAllText(strAuthFile, strMD5Content);
                rdtn = true;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            finally
            {
                if (rsa != null)
                {
                    rsa = null;
                }
            }
            return rdtn;
        }

        /// <summary>
        /// 离线验证
        /// 可能不存在文件时认证不通过
        /// </summary>
        private bool OfflineAuth()  
        {
            bool rdtn = false;
            // The folder path is fixed here rather than taken from sysFun.CreateProramDataDir. The
            // existence checks below reject the offline path as soon as the folder or any of the
            // five files is absent.
            string strAppDataDir = "C:\\ProgramData\\jalleTia\\jalleTia System\\Auth";

            if (!System.IO.Directory.Exists(strAppDataDir))
            {
                return false;
            }

            string strMACertFile = strAppDataDir + "\\ma.cert";

            if (!System.IO.File.Exists(strMACertFile))
            {
                return false;
            }

            string strLicenseCodeFile = strAppDataDir + "\\li.cert";

            if (!System.IO.File.Exists(strLicenseCodeFile))
            {
                return false;
            }

            string strAuthFile = strAppDataDir + "\\au.cert";

            if (!System.IO.File.Exists(strAuthFile))
            {
                return false;
            }

            string strCompanyFile = strAppDataDir + "\\co.cert";

            if (!System.IO.File.Exists(strCompanyFile))
            {
                return false;
            }

            string strDateTimeFile = strAppDataDir + "\\dt.cert";

            if (!System.IO.File.Exists(strDateTimeFile))
            {
                return false;
            }

            // Any exception from decryption, file reading or parsing is swallowed below and leaves
            // rdtn false. The caller then treats it the same as a failed check.
            RSA rsa = null;
            int i = 0;
            try
            {
                rsa = new RSA();

                //MAC
                string strMD5MAC = System.IO.File.ReadAllText(strMACertFile, System.Text.Encoding.UTF8);

                if (String.IsNullOrEmpty(strMD5MAC))
                {
                    return false;
                }

                // ma.cert is decrypted with the MAC private key, and the machine code it holds
                // must be one that MacClass recognises for this computer.
                string strMAC = rsa.Decrypt(strMD5MAC, rsa.GetPriateKeyForMAC());

                if (String.IsNullOrEmpty(strMAC))
                {
                    return false;
                }

                //验证MAC
                if (!MacClass.ExistMachineCode(strMAC))
                {
                    return false;
                }

                //LicenseCode
                string strLicenseCode = System.IO.File.ReadAllText(strLicenseCodeFile, System.Text.Encoding.UTF8);

                if (String.IsNullOrEmpty(strLicenseCode))
                {
                    return false;
                }

                //Au
                string strMD5Content = System.IO.File.ReadAllText(strAuthFile, System.Text.Encoding.UTF8);
                string strContent = rsa.Decrypt(strMD5Content, rsa.GetPriateKeyForAuth());

                if (String.IsNullOrEmpty(strContent))
                {
                    return false;
                }

                // gVar.gLicense is replaced here, before parsing, and is filled in field by field.
                // A parse that returns false partway through therefore leaves a partly filled
                // licence in the global.
                i = 0;
                gVar.gLicense = new LicenseClass();
                gVar.gLicense.OfflineAuth = 0;
                gVar.gLicense.IsActived = 0;
                string strValue;
                string strSN = null;

                // The loop walks the ';' segments by index until SeparateStr returns null or a
                // segment matches no known key. Each segment is matched with Contains in the order
                // written, so the first key whose text appears anywhere in the segment decides the
                // branch. For example, "SN=ABC;AT=1;OF=1" gives index 0 "SN=ABC", whose value
                // "ABC" must equal li.cert, then "AT=1", then "OF=1".
                while ((strValue = gFun.SeparateStr(strContent, i, ';')) != null)
                {
                    if (strValue.Contains("SN"))//SN
                    {
                        // The value is the part after '=' at index 1, and it must equal the plain
                        // text of li.cert exactly.
                        string str = gFun.SeparateStr(strValue, 1, '=');
                        strSN = str;

                        if (!strLicenseCode.Equals(str))
                        {
                            return false;
                        }

                        gVar.gLicense.LicenceCode = str;
                    }
                    else if (strValue.Contains("AT"))//AT
                    {
                        string str = gFun.SeparateStr(strValue, 1, '=');

                        // AT and OF are accepted only when their value is the integer 1. Any other
                        // value rejects the whole file.
                        if (gFun.IsInt(str) && (int.Parse(str)) == 1)
                        {
                            gVar.gLicense.IsActived = 1;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (strValue.Contains("OF"))//OF
                    {
                        string str = gFun.SeparateStr(strValue, 1, '=');

                        if (gFun.IsInt(str) && (int.Parse(str)) == 1)
                        {
                            gVar.gLicense.OfflineAuth = int.Parse(str);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (strValue.Contains("ED"))//ED
                    {
                        string str = gFun.SeparateStr(strValue, 1, '=');

                        // ED, PS, PK, IA, MP, SMALL_CHANGE and TP accept any integer and store it
                        // as is. A non-integer value rejects the file.
                        if (gFun.IsInt(str) )
                        {
                            gVar.gLicense.EditionType = int.Parse(str);
                        }
                        else
                        {
                            return false;
                        }
                    }else if (strValue.Contains("PS"))//PS
                    {
                        string str = gFun.SeparateStr(strValue, 1, '=');

                        if (gFun.IsInt(str))
                        {
                            gVar.gLicense.CanUsePurchaseShipping = int.Parse(str);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (strValue.Contains("PK"))//PK
                    {
                        string str = gFun.SeparateStr(strValue, 1, '=');

                        if (gFun.IsInt(str))
                        {
                            gVar.gLicense.CanUsePickup = int.Parse(str);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (strValue.Contains("IA"))//IA
                    {
                        string str = gFun.SeparateStr(strValue, 1, '=');

                        if (gFun.IsInt(str))
                        {
                            gVar.gLicense.CanUseInventoryAlert = int.Parse(str);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (strValue.Contains("MP"))//MP
                    {
                        string str = gFun.SeparateStr(strValue, 1, '=');

                        if (gFun.IsInt(str))
                        {
                            gVar.gLicense.CanUseMultiProductPic = int.Parse(str);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (strValue.Contains("SMALL_CHANGE"))//SMALL_CHANGE
                    {
                        string str = gFun.SeparateStr(strValue, 1, '=');

                        if (gFun.IsInt(str))
                        {
                            gVar.gLicense.CanUseSmallChange = int.Parse(str);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if (strValue.Contains("TP"))//TP
                    {
                        string str = gFun.SeparateStr(strValue, 1, '=');

                        if (gFun.IsInt(str))
                        {
                            gVar.gLicense.CanUseTaxedPrice = int.Parse(str);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // A segment with no recognised key ends parsing early. The checks below
                        // still require that SN, AT and OF were seen.
                        break;
                    }
                    i += 1;
                }

                // A file with no SN segment is rejected, and so is one where AT or OF never
                // appeared. Both flags were reset to 0 above, so a missing flag fails these
                // checks.
                if (String.IsNullOrEmpty(strSN))
                {
                    return false;
                }

                if (gVar.gLicense.IsActived != 1)
                {
                    return false;
                }

                if (gVar.gLicense.OfflineAuth != 1)
                {
                    return false;
                }

                //公司
                string strCompany = System.IO.File.ReadAllText(strCompanyFile, System.Text.Encoding.UTF8);
                // The company name is stored as decrypted, without an emptiness check.
                strCompany = rsa.Decrypt(strCompany, rsa.GetPriateKeyForAuth());
                gVar.gLicense.CompanyName = strCompany;

                //DateTime
                string strDateTime = System.IO.File.ReadAllText(strDateTimeFile, System.Text.Encoding.UTF8);
                strDateTime = rsa.Decrypt(strDateTime, rsa.GetPriateKeyForAuth());

                // When dt.cert decrypts to an empty string, both times are left unset and offline
                // authentication still succeeds.
                if (!String.IsNullOrEmpty(strDateTime))
                {
                    gVar.gLicense.ActivatedTime = gFun.SeparateStr(strDateTime, 0, ';');
                    gVar.gLicense.AfterSalesServiceTime = gFun.SeparateStr(strDateTime, 1, ';');
                }

                rdtn = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                if (rsa != null)
                {
                    rsa = null;
                }
            }
            return rdtn;
        }

        /// <summary>
        /// Runs HttpHelper.VerifyPCNew and routes on its integer result. 1 refreshes or deletes the
        /// offline files and then opens login. -1 closes the window. -2 and -4 open login as a
        /// non-trial session. Any other value is treated as a trial session.
        /// </summary>
        private void OnlineAuth()
        {
            bool blnIsExpired = false;
            bool blnNeedGoToLogin = false;
            try
            {
                switch(HttpHelper.VerifyPCNew(ref blnIsExpired, true))
                {
                    case 1:
                        //验证成功
                        gVar.gblnIsUsingOnlineTrial = false;

                        // Offline files are rewritten only for a licence that is both activated
                        // and allowed offline. Otherwise any existing files are deleted, so a
                        // later launch cannot pass OfflineAuth with outdated data.
                        if (gVar.gLicense.IsActived == 1 && gVar.gLicense.OfflineAuth == 1)
                        {
                            GenerateOfflineAuthFile();
                        }
                        else
                        {
                            sysFun.DeleteOfflineAuthFile();
                        }

                        blnNeedGoToLogin = true;
                        break;
                    case -1:
                        this.Close();
                        break;
                    case -4:
                        gVar.gblnIsUsingOnlineTrial = false;
                        blnNeedGoToLogin = true;
                        break;
                    case -2:
                        gVar.gblnIsUsingOnlineTrial = false;
                        blnNeedGoToLogin = true;
                        break;
                    // The trial path without a trial company ID reuses the button handler by
                    // raising its Click event. This opens trial registration the same way a user
                    // click would.
                    default:
                        //check trial company pc
                        gVar.gblnIsUsingOnlineTrial = true;
                        
                        if(sysFun.GetTrialCompanyID() <= 0)
                        {
                            btnTrial.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                        }
                        else
                        {
                            blnNeedGoToLogin = true;
                        }
                        break;
                }

                if (blnNeedGoToLogin)
                {
                    this.GoToLogin();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Resets the session globals before anything else runs: no owner, trial by default, and
        /// the Store-install flag read once for the later steps.
        /// </summary>
        private void InitVar()
        {
            try
            {
                gVar.gstrOwnerID = null;
                gVar.gblnIsUsingOnlineTrial = true;

                gVar.gblnIsFromMSStore = sysFun.IsFromMSStore();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The login window is shown before this one closes. This keeps one window open at all
        /// times, so the default OnLastWindowClose shutdown mode does not end the application in
        /// between.
        /// </summary>
        private void GoToLogin()
        {
            try
            {
                LoginWindow lw = new LoginWindow();
                lw.Show();
                this.Close();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Marks the session as a trial. It opens trial registration when no trial company ID is
        /// stored (a value of zero or below), and goes to login otherwise. It runs both from the
        /// button and from the default branch of OnlineAuth.
        /// </summary>
        private void btnTrial_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                gVar.gblnIsUsingOnlineTrial = true;

                if (sysFun.GetTrialCompanyID() <= 0)
                {
                    TrialRegisterWindow ow = new TrialRegisterWindow();
                    ow.Show();
                    this.Close();
                }
                else
                {
                    this.GoToLogin();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
