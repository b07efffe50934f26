/*
 * Runs the main shell window: InitAsync loads settings, permissions, currencies, warehouses and
 * owner data, and Window_Loaded then restores the navigation menu and checks the primary currency.
 * Tab 0 of tabControl always holds a module home page, which the navigation item handlers replace.
 * OpenTab maps a numeric message id to a closable tab, found again later by its integer Tag
 * through TabIsOpened. Before the id is dispatched, OpenTab copies its arguments into static
 * fields, and the case blocks read them from there. Most methods catch their own exceptions and
 * show the message in a MessageBox instead of passing it up.
 */
using seltalor.Finance;
using seltalor.GoodsFolder;
using seltalor.Inventory;
using seltalor.Purchase;
using seltalor.Sale;
using seltalor.Sales;
using seltalor.Settings;
using seltalor.Util;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace seltalor
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Message id of the OpenTab call in progress. It becomes the Tag of any new tab and is the
		/// key TabIsOpened searches for. The finally block of OpenTab sets it back to -1, so
		/// outside an OpenTab call it normally reads -1. CreatePOFromSO reads it for a new tab's
		/// Tag before overwriting that Tag with 101.
		/// </summary>
		public static int mintHandlerMsgID = -1;
		/// <summary>
		/// Operation type of the latest OpenTab call, starting at 1. OpenTab does not reset it
		/// afterwards, so it keeps the last value passed. Cases 350, 352 and 354 rewrite it to 1
		/// when the value passed is not 2 or 3. GetHeaderSB reads this field, not its parameter,
		/// for message ids other than 10.
		/// </summary>
		public static int gintOPType = 1;
		/// <summary>
		/// gstrPara1 to gstrPara6 hold the string arguments of the latest OpenTab call and are
		/// never cleared. In the document editor cases, gstrPara1 is compared with the id that an
		/// open tab already shows, to decide whether that tab can be reused.
		/// </summary>
		public static string gstrPara1 = null;
		public static string gstrPara2 = null;
		public static string gstrPara3 = null;
		public static string gstrPara4 = null;
		public static string gstrPara5 = null;
		public static string gstrPara6 = null;
		/// <summary>
		/// Module id of the home page now shown in tab 0: 8, 99, 249, 299 or 348, as set by the
		/// selection handlers. It stays -1 until one of them runs, and in that state GetModuleTitle
		/// returns an empty string.
		/// </summary>
		private int mintSelectedMsgID = -1;

		public MainWindow()
		{
			// Only the XAML is built here. All data loading is left to the public InitAsync, which
			// is not called from this class.
			this.InitializeComponent();
		}

		/// <summary>
		/// Runs the startup sequence in a fixed order: it clears print parameters, applies
		/// permissions, loads the INI file and system parameters, selects the first module, fills
		/// the header controls, then loads barcode settings, currencies, warehouses, print
		/// parameters and company data. The private helpers of this class catch their own
		/// exceptions. Only an exception from the sysFun, WarehouseUtil, CurrencyClass or
		/// FixCompanyData calls ends the sequence early, and it ends at the message box in the
		/// catch block.
		/// </summary>
		public async Task InitAsync()
		{
			// The wait cursor overrides the cursor for the whole application until the finally
			// block clears it, and that happens even when a step throws.
			Mouse.OverrideCursor = Cursors.Wait;
			try
			{
				this.InitVar();
				// Permission and SetFirstSelectedModule both read gVar.gUser, so the logged-in
				// user must already be loaded before InitAsync is called.
				this.Permission();
				sysFun.InitINIFile();
				await sysFun.LoadSysParameters();
				sysFun.SetFlagOfCustomer(false);
				// Module selection runs after Permission, and it checks the same user flags, so
				// the module it opens belongs to a navigation item that Permission has left
				// visible.
				this.SetFirstSelectedModule();
				await this.InitCtrls();
				this.ShowSoftwareName();
				await FixCompanyData.FixOldData(gVar.gstrOwnerID);
				await sysFun.LoadBarcodeParameters();
				await CurrencyClass.LoadCurrencies(true);
				await WarehouseUtil.LoadWarehousesAsync();
				// The print parameters are loaded only while the key
				// ALREADY_INSERT_SYS_PARA_PRINT, in the INI section named by the owner id, reads
				// 0. The default is 0 when the key is missing. Nothing in this class writes that
				// key.
				if (gVar.giniLocal.ReadInt("ALREADY_INSERT_SYS_PARA_PRINT", gVar.gstrOwnerID, 0) == 0)
				{
					await sysFun.LoadSysParaPrint();
				}
				// Company information is fetched only when no company object has been cached yet.
				if (gVar.gMyCompany == null)
				{
					await sysFun.LoadCompanyInfo();
				}
				sysFun.InitSmallTooltip();
				this.MaintainExcelTemplates();
				sysFun.LoadIDText();
				this.WriteLicenceCodeToINI();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			finally
			{
				Mouse.OverrideCursor = null;
			}
		}

		/// <summary>
		/// Runs when the window has loaded, after layout exists. The menu width is measured from
		/// rendered TextBlocks, and CheckPrimaryCurrency may open a modal dialog owned by this
		/// window. Both need the window in place, so they happen here and not in InitAsync.
		/// </summary>
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				this.RestoreMenu();
				this.CheckPrimaryCurrency();
				gVar.gdblScreenScale = gFun.GetScreenScale(this);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Restores the menu state saved for the current user under NAV_IS_OPEN; the default is 1
		/// (open). Raising the Click event runs the same handler as a real click, so that handler
		/// writes the value back to the INI file. For the open case it also animates the menu to
		/// the width it measures.
		/// </summary>
		private void RestoreMenu()
		{
			try
			{
				if (sysFun.ReadIniByID("NAV_IS_OPEN", gVar.gUser.UserID.ToString(), 1) == 0)
				{
					this.ButtonCloseMenu.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
				}
				else
				{
					this.ButtonOpenMenu.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Chooses the first module the user may use, checked in the order sales, purchase,
		/// inventory, funds, settings. A module counts when its flag is 1 or the user is an admin,
		/// so an admin always lands on sales. When no flag matches, the method returns without
		/// selecting anything and tab 0 keeps its content.
		/// </summary>
		private void SetFirstSelectedModule()
		{
			ListViewItem olsvItem;
			try
			{
				if (gVar.gUser.EnabledSalesManagement == 1 || gVar.gUser.IsAdmin == 1)
				{
					olsvItem = this.lsvitemSales;
				}
				else if (gVar.gUser.EnabledPurchaseManagement == 1 || gVar.gUser.IsAdmin == 1)
				{
					olsvItem = this.lsvitemParchase;
				}
				else if (gVar.gUser.EnabledInventoryManagement == 1 || gVar.gUser.IsAdmin == 1)
				{
					olsvItem = this.lsvitemInventory;
				}
				else if (gVar.gUser.EnabledFundManagement == 1 || gVar.gUser.IsAdmin == 1)
				{
					olsvItem = this.lsvitemFinance;
				}
				else
				{
					if (gVar.gUser.EnabledSettingsManagement != 1 && gVar.gUser.IsAdmin != 1)
					{
						return;
					}
					olsvItem = this.lsvitemSettings;
				}
				// The routed Selected event is raised directly; IsSelected is not set. Only the
				// event handlers react. Dispatcher.Invoke runs the action synchronously, and it
				// runs inline when the call is already on the UI thread.
				olsvItem.Dispatcher.Invoke(() => {
					olsvItem.RaiseEvent(new RoutedEventArgs(ListBoxItem.SelectedEvent));
				});
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Clears the shared print parameter collection, so that a later load does not add to
		/// entries left from an earlier run.
		/// </summary>
		private void InitVar()
		{
			try
			{
				gVar.gcolPrintParas.Clear();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Copies the activation data of the current licence into the INI section licence_code.
		/// Nothing is written in the online trial. The three keys are written only when the licence
		/// code is not null and differs from the stored one, whose default is an empty string. For
		/// example, with no stored code and a licence code present, all three keys are written.
		/// With equal codes, nothing changes.
		/// </summary>
		private void WriteLicenceCodeToINI()
		{
			try
			{
				if (!gVar.gblnIsUsingOnlineTrial)
				{
					string strLicenceCode = gVar.giniLocal.ReadString("licence_code", "licence_code", "");
					if (gVar.gLicense.LicenceCode != null && !gVar.gLicense.LicenceCode.Equals(strLicenceCode))
					{
						gVar.giniLocal.WriteString("licence_code", "licence_code", gVar.gLicense.LicenceCode);
						gVar.giniLocal.WriteString("licence_code", "company_name", gVar.gLicense.CompanyName);
						gVar.giniLocal.WriteString("licence_code", "activation_time", gVar.gLicense.ActivatedTime);
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Runs two one-time migrations, each guarded by a flag in the INI section print_templates.
		/// First, the folder PrintTemplate is renamed to PrintTemplateSimplifiedChinese when the
		/// new folder does not exist. The flag is set even when nothing was moved, so the step runs
		/// once. Second, outside the online trial, return templates are created by copying the
		/// sales and receipt templates.
		/// </summary>
		private void MaintainExcelTemplates()
		{
			try
			{
				if (gVar.giniLocal.ReadInt("print_templates", "ALREADY_RENAME_TEMPLATE_CN", 0) == 0)
				{
					string strPastFolder = sysFun.GetLocalDir() + "PrintTemplate\\";
					if (Directory.Exists(strPastFolder))
					{
						string strNewFolder = sysFun.GetLocalDir() + "PrintTemplateSimplifiedChinese\\";
						if (!Directory.Exists(strNewFolder))
						{
							// When the destination folder already exists, the old folder stays
							// where it is, and the flag below still marks the step as done.
							Directory.Move(strPastFolder, strNewFolder);
						}
					}
					gVar.giniLocal.WriteInt("print_templates", "ALREADY_RENAME_TEMPLATE_CN", 1);
				}
				if (!gVar.gblnIsUsingOnlineTrial)
				{
					// The copy flag is set to 1 in every outcome: after a copy, when the
					// destination already exists, and when the source is missing. So each copy is
					// tried once per machine, and a source file added later is not copied. The
					// flag stays 0, and the step is retried on the next start, only if an
					// exception occurs before it is written.
					if (gVar.giniLocal.ReadInt("print_templates", "ALREADY_COPY_TEMPLATE_SR", 0) == 0)
					{
						// Source and destination are both built from the same template folder
						// name, so the copy stays inside one folder.
						string fileSourceSR = sysFun.GetLocalDir() + ExcelHelper.GetPrintTemplateFolderName(true, -1) + "\\bill_of_sale.xlsx";
						if (File.Exists(fileSourceSR))
						{
							string fileDestSR = sysFun.GetLocalDir() + ExcelHelper.GetPrintTemplateFolderName(true, -1) + "\\sales_return.xlsx";
							if (!File.Exists(fileDestSR))
							{
								File.Copy(fileSourceSR, fileDestSR);
								// The copied workbook gets a new title from language text. If this
								// call throws, the flag stays 0. On the next start the destination
								// already exists, so the else branch only sets the flag.
								ExcelHelper.ChangeTitleOfOldReturnTemplate(fileDestSR, gFun.ReadTextFromLanguage("20416"));
								gVar.giniLocal.WriteInt("print_templates", "ALREADY_COPY_TEMPLATE_SR", 1);
							}
							else
							{
								gVar.giniLocal.WriteInt("print_templates", "ALREADY_COPY_TEMPLATE_SR", 1);
							}
						}
						else
						{
							gVar.giniLocal.WriteInt("print_templates", "ALREADY_COPY_TEMPLATE_SR", 1);
						}
					}
					if (gVar.giniLocal.ReadInt("print_templates", "ALREADY_COPY_TEMPLATE_PR", 0) == 0)
					{
						// The same one-time pattern as the sales return above:
						// warehouse_receipt.xlsx is copied to purchase_return.xlsx, retitled, and
						// the flag ALREADY_COPY_TEMPLATE_PR is set.
						string fileSourcePR = sysFun.GetLocalDir() + ExcelHelper.GetPrintTemplateFolderName(true, -1) + "\\warehouse_receipt.xlsx";
						if (File.Exists(fileSourcePR))
						{
							string fileDestPR = sysFun.GetLocalDir() + ExcelHelper.GetPrintTemplateFolderName(true, -1) + "\\purchase_return.xlsx";
							if (!File.Exists(fileDestPR))
							{
								File.Copy(fileSourcePR, fileDestPR);
								ExcelHelper.ChangeTitleOfOldReturnTemplate(fileDestPR, gFun.ReadTextFromLanguage("20508"));
								gVar.giniLocal.WriteInt("print_templates", "ALREADY_COPY_TEMPLATE_PR", 1);
							}
							else
							{
								gVar.giniLocal.WriteInt("print_templates", "ALREADY_COPY_TEMPLATE_PR", 1);
							}
						}
						else
						{
							gVar.giniLocal.WriteInt("print_templates", "ALREADY_COPY_TEMPLATE_PR", 1);
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Cleans the temp directory when the window closes. Top-level files whose names do not
		/// contain today's date stamp are deleted, and the barcode subfolder is removed with all
		/// its contents. Other subfolders are left alone, because GetFiles lists only files. Any
		/// exception stops the remaining deletes, and no message is shown.
		/// </summary>
		private void DeleteTempFolder()
		{
			try
			{
				string strDir = sysFun.GetTempDir();
				if (Directory.Exists(strDir))
				{
					DateTime dt = DateTime.Now;
					string strYear = dt.Year.ToString();
					// The month is padded to two digits. For example, month 3 and day 5 become 03
					// and 05, so the stamp is the four-digit year followed by 0305.
					string strMonth = string.Format("{0:D2}", int.Parse(dt.Month.ToString()));
					string strDay = string.Format("{0:D2}", int.Parse(dt.Day.ToString()));
					string strCurDate = strYear + strMonth + strDay;
					foreach (string strFilePath in Directory.GetFiles(strDir))
					{
						string strFileName = Path.GetFileName(strFilePath);
						// Contains matches the stamp anywhere in the file name, so a file whose
						// name holds today's stamp at any position is kept.
						if (!strFileName.Contains(strCurDate))
						{
							File.Delete(strFilePath);
						}
					}
					// The text barcode is appended directly to the temp directory path. The folder
					// is deleted recursively without regard to date.
					string strBarcodeDir = strDir + "barcode";
					if (Directory.Exists(strBarcodeDir))
					{
						Directory.Delete(strBarcodeDir, true);
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Sets the visibility of each navigation item: an item is shown when the user's flag for
		/// it is 1 or the user is an admin, and collapsed otherwise. The language and manual panels
		/// follow the international install flag. The buy button and its separator appear only in
		/// the online trial.
		/// </summary>
		private void Permission()
		{
			try
			{
				if (gVar.gUser.EnabledSalesManagement == 1 || gVar.gUser.IsAdmin == 1)
				{
					this.lsvitemSales.Visibility = Visibility.Visible;
				}
				else
				{
					this.lsvitemSales.Visibility = Visibility.Collapsed;
				}
				if (gVar.gUser.EnabledPurchaseManagement == 1 || gVar.gUser.IsAdmin == 1)
				{
					this.lsvitemParchase.Visibility = Visibility.Visible;
				}
				else
				{
					this.lsvitemParchase.Visibility = Visibility.Collapsed;
				}
				if (gVar.gUser.EnabledInventoryManagement == 1 || gVar.gUser.IsAdmin == 1)
				{
					this.lsvitemInventory.Visibility = Visibility.Visible;
				}
				else
				{
					this.lsvitemInventory.Visibility = Visibility.Collapsed;
				}
				if (gVar.gUser.EnabledFundManagement == 1 || gVar.gUser.IsAdmin == 1)
				{
					this.lsvitemFinance.Visibility = Visibility.Visible;
				}
				else
				{
					this.lsvitemFinance.Visibility = Visibility.Collapsed;
				}
				if (gVar.gUser.EnabledSettingsManagement == 1 || gVar.gUser.IsAdmin == 1)
				{
					this.lsvitemSettings.Visibility = Visibility.Visible;
				}
				else
				{
					this.lsvitemSettings.Visibility = Visibility.Collapsed;
				}
				if (gVar.gblnIsInstalledInternationalSW)
				{
					this.spLanguage.Visibility = Visibility.Visible;
				}
				else
				{
					this.spLanguage.Visibility = Visibility.Collapsed;
				}
				// This rule runs after the language panel has been set, so it can hide the panel
				// again. It applies to an activated licence, outside the online trial, whose
				// EditionType is neither 4 nor 5. If the INI default language is not 0, the
				// language is switched to 0. A missing key reads as -1, so a missing key also
				// triggers the switch.
				if (!gVar.gblnIsUsingOnlineTrial && gVar.gLicense != null && gVar.gLicense.IsActived == 1 && gVar.gLicense.EditionType != 4 && gVar.gLicense.EditionType != 5)
				{
					this.spLanguage.Visibility = Visibility.Collapsed;
					int intDefLanguageID = gVar.giniLocal.ReadInt("LANGUAGE", "default", -1);
					if (intDefLanguageID != 0)
					{
						gFun.LanguageChange(0);
					}
				}
				if (gVar.gblnIsInstalledInternationalSW)
				{
					this.spManual.Visibility = Visibility.Visible;
				}
				else
				{
					this.spManual.Visibility = Visibility.Collapsed;
				}
				if (gVar.gblnIsUsingOnlineTrial)
				{
					this.btnBuy.Visibility = Visibility.Visible;
					this.sepBuy.Visibility = Visibility.Visible;
				}
				else
				{
					this.btnBuy.Visibility = Visibility.Collapsed;
					this.sepBuy.Visibility = Visibility.Collapsed;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Rebuilds an open menu after a language change. Close and then open are raised, so the
		/// open handler measures the width again from the translated text. The saved INI value ends
		/// at 1 again. Nothing happens when the menu is saved as closed.
		/// </summary>
		public void RefefreshMenuWhenChangeLanguage()
		{
			if (sysFun.ReadIniByID("NAV_IS_OPEN", gVar.gUser.UserID.ToString(), 1) == 1)
			{
				this.ButtonCloseMenu.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
				this.ButtonOpenMenu.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
			}
		}

		/// <summary>
		/// Reads the owner row for the current owner id. It shows the logo, or collapses the image
		/// when the logo is NULL, and shows the owner name. If no row is found, the controls are
		/// left unchanged. In the online trial the remark column is read as well, and when it is
		/// empty it is filled with the region and time zone.
		/// </summary>
		public async Task ReadOwnerInfo()
		{
			string strRegin = "";
			try
			{
				string sql = "select owner_name,logo,remark from owner where owner_id=@owner_id";
				using (MySqlConnection conn = await MySqlUtil.GetOpenConnectionAsync())
				{
					using (MySqlCommand cmd = new MySqlCommand(sql, conn))
					{
						// The timeout is in seconds, as MySqlCommand.CommandTimeout defines it.
						cmd.CommandTimeout = 100;
						cmd.Parameters.AddWithValue("@owner_id", gVar.gstrOwnerID);
						using (MySqlDataReader dr = await cmd.ExecuteReaderAsync())
						{
							if (await dr.ReadAsync())
							{
								// A NULL column comes back as DBNull.Value, and casting that to
								// byte[] would throw, so the value is tested first.
								if (!(dr["logo"] is DBNull))
								{
									byte[] blobData = (byte[])dr["logo"];
									gFun.ShowPicFromByteArray(this.imgOwnerLogo, blobData);
									this.imgOwnerLogo.Visibility = Visibility.Visible;
								}
								else
								{
									this.imgOwnerLogo.Visibility = Visibility.Collapsed;
								}
								this.txtOwnerName.Text = dr["owner_name"].ToString();
								if (gVar.gblnIsUsingOnlineTrial)
								{
									strRegin = dr["remark"].ToString();
								}
							}
						}
					}
					// The reader is already disposed here, so the same connection can run the
					// update. The test is also true when no owner row was found, because strRegin
					// stays empty; in that case the update matches no rows.
					if (gVar.gblnIsUsingOnlineTrial && strRegin.Length <= 0)
					{
						strRegin = gFun.GetReginAndTimeZone();
						sql = "update owner set remark=@remark where owner_id=@owner_id";
						await MySqlUtil.ExecuteNonQueryAsync(sql, null, conn, new MySqlParameter("@remark", strRegin), new MySqlParameter("@owner_id", gVar.gstrOwnerID));
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Builds the window title from the application name. In the online trial or a local trial,
		/// a suffix from language text is added. When the trial has expired, the suffix is appended
		/// directly. Otherwise a space and the suffix are added, any ? is replaced with the number
		/// of remaining days, and at 1 or fewer days the word days becomes day. For example, with 5
		/// days left the ? becomes 5.
		/// </summary>
		public void ShowSoftwareName()
		{
			try
			{
				string strAppTitle = sysFun.GetAppName();
				// Because of short-circuit evaluation, gVar.gLicense is read only when the online
				// trial flag is false.
				if (gVar.gblnIsUsingOnlineTrial || gVar.gLicense.IsLocalTrial == 1)
				{
					if (gVar.gblnHasExpired)
					{
						strAppTitle += gFun.ReadTextFromLanguage("20400");
					}
					else
					{
						strAppTitle = strAppTitle + " " + gFun.ReadTextFromLanguage("20401");
						strAppTitle = strAppTitle.Replace("?", gVar.TrialDaysRemainning.ToString());
						if (gVar.TrialDaysRemainning <= 1)
						{
							strAppTitle = strAppTitle.Replace("days", "day");
						}
					}
				}
				base.Title = strAppTitle;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Fills the header area with the user's full name, fixes the logo height at 80 before the
		/// logo is loaded, and reads the owner information. The About button gets different text
		/// when the upgrade button is not to be shown.
		/// </summary>
		private async Task InitCtrls()
		{
			try
			{
				this.txtFullNameOfCurUser.Text = gVar.gUser.Fullname;
				this.imgOwnerLogo.Height = 80.0;
				await this.ReadOwnerInfo();
				if (!gVar.SysPara.ShowUpgradeBtnOnAbout)
				{
					this.btnAbout.Content = gFun.ReadTextFromLanguage("10829");
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Updates both the label and the shared user object, so that later reads of
		/// gVar.gUser.Fullname match what is on screen.
		/// </summary>
		public void ChangeFullnameOfCurUser(string strNewName)
		{
			try
			{
				this.txtFullNameOfCurUser.Text = strNewName;
				gVar.gUser.Fullname = strNewName;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Returns the header text for the purchase receipt tabs. For message id 105 it handles
		/// operation types 1, 2, 3 and 5; for any other id it handles 1, 2 and 3. Any other type
		/// gives an empty string, and OpenTab then uses it as the tab header.
		/// </summary>
		private string GetHeaderRI(int msgId, int intOpType)
		{
			string strResult = "";
			try
			{
				if (msgId == 105)
				{
					switch (intOpType)
					{
						case 1:
							strResult = gFun.ReadTextFromLanguage("10482");
							break;
						case 2:
							strResult = gFun.ReadTextFromLanguage("10484");
							break;
						case 3:
							strResult = gFun.ReadTextFromLanguage("10483");
							break;
						case 5:
							strResult = gFun.ReadTextFromLanguage("10147");
							break;
						default:
							return "";
					}
				}
				else
				{
					switch (intOpType)
					{
						case 1:
							strResult = gFun.ReadTextFromLanguage("10485");
							break;
						case 2:
							strResult = gFun.ReadTextFromLanguage("10487");
							break;
						case 3:
							strResult = gFun.ReadTextFromLanguage("10486");
							break;
						default:
							return "";
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			return strResult;
		}

		/// <summary>
		/// Returns the header text for the invoice tabs. Message id 10 handles types 1, 2, 3 and 5,
		/// and each type has two possible texts chosen by the international install flag. Other ids
		/// switch on the static gintOPType, not intOpType. OpenTab assigns both from the same
		/// argument, so the two agree at that moment.
		/// </summary>
		private string GetHeaderSB(int msgId, int intOpType)
		{
			string strResult = "";
			try
			{
				if (msgId == 10)
				{
					switch (intOpType)
					{
						case 1:
							if (gVar.gblnIsInstalledInternationalSW)
							{
								strResult = gFun.ReadTextFromLanguage("10939");
							}
							else
							{
								strResult = gFun.ReadTextFromLanguage("10473");
							}
							break;
						case 2:
							if (gVar.gblnIsInstalledInternationalSW)
							{
								strResult = gFun.ReadTextFromLanguage("10941");
							}
							else
							{
								strResult = gFun.ReadTextFromLanguage("10475");
							}
							break;
						case 3:
							if (gVar.gblnIsInstalledInternationalSW)
							{
								strResult = gFun.ReadTextFromLanguage("10940");
							}
							else
							{
								strResult = gFun.ReadTextFromLanguage("10474");
							}
							break;
						case 5:
							if (gVar.gblnIsInstalledInternationalSW)
							{
								strResult = gFun.ReadTextFromLanguage("10942");
							}
							else
							{
								strResult = gFun.ReadTextFromLanguage("10264");
							}
							break;
						default:
							return "";
					}
				}
				else
				{
					switch (MainWindow.gintOPType)
					{
						case 1:
							strResult = gFun.ReadTextFromLanguage("10476");
							break;
						case 2:
							strResult = gFun.ReadTextFromLanguage("10478");
							break;
						case 3:
							strResult = gFun.ReadTextFromLanguage("10477");
							break;
						default:
							strResult = "";
							break;
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			return strResult;
		}

		/// <summary>
		/// Opens or reuses the tab for a message id. Listed ids must first pass the VIP feature
		/// check. Then the arguments are stored in the static fields and the id is dispatched. Most
		/// cases create the tab once, with the close-button style and the message id as its Tag,
		/// and later only select it. Editor cases decide from the operation type and document id
		/// whether to show the existing tab or rebuild its content. An unknown id does nothing. The
		/// method is async void, so callers cannot await it; failures end in the message box in its
		/// catch block.
		/// </summary>
		public async void OpenTab(object sender, RoutedEventArgs e, int msgId, int intOpType = -1, string strPara1 = null, string strPara2 = null, string strPara3 = null, string strPara4 = null, string strPara5 = null, string strPara6 = null)
		{
			bool blnIsReturn = false;
			bool blnNeedAddTab = false;
			bool blnNeedInit = true;
			try
			{
				// The routed event is marked handled at the start, so elements further up the tree
				// do not act on the same click.
				e.Handled = true;
				Mouse.OverrideCursor = Cursors.Wait;
				switch (msgId)
				{
					case 1:
					case 2:
					case 3:
					case 4:
					case 5:
					case 52:
					case 53:
					case 101:
					case 102:
					case 103:
					case 280:
					case 350:
					case 351:
					case 362:
					case 363:
						{
							// The id 363 is checked as feature 1; every other listed id is checked
							// as feature 0.
							int intFeature = 0;
							if (msgId == 363)
							{
								intFeature = 1;
							}
							if (!sysFun.CanUseVIPFeature(intFeature, true, false, false, false))
							{
								// This return is inside the try block, so the finally block still
								// clears the cursor and resets mintHandlerMsgID. The static
								// parameter fields keep the values of the previous call, because
								// they are assigned only below.
								return;
							}
							break;
						}
				}
				// The arguments are stored before the switch, and the cases read these static
				// fields rather than the parameters. The exceptions are cases 201 and 301, which
				// use the parameters directly.
				MainWindow.mintHandlerMsgID = msgId;
				MainWindow.gintOPType = intOpType;
				MainWindow.gstrPara1 = strPara1;
				MainWindow.gstrPara2 = strPara2;
				MainWindow.gstrPara3 = strPara3;
				MainWindow.gstrPara4 = strPara4;
				MainWindow.gstrPara5 = strPara5;
				MainWindow.gstrPara6 = strPara6;
				switch (msgId)
				{
					case 1:
						{
							// If the tab is open and the quotation editor shows the same operation
							// type, the tab is only selected when the type is 1, or when gstrPara1
							// equals the shown id. For example, with type 2 and id A already
							// shown, a request for A selects the tab, and a request for B loads a
							// new Qtn into it. When the type is not 1, gstrPara1 must be non-null,
							// or Equals throws and the message box appears.
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								blnNeedAddTab = true;
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
							}
							else if (Qtn.mintOpType == MainWindow.gintOPType && (MainWindow.gintOPType == 1 || (MainWindow.gintOPType != 1 && MainWindow.gstrPara1.Equals(Qtn.mstrCurQtnID))))
							{
								this.tabControl.SelectedItem = oTabItem;
								e.Handled = true;
								return;
							}
							string strHeader;
							switch (MainWindow.gintOPType)
							{
								case 1:
									strHeader = gFun.ReadTextFromLanguage("10466");
									break;
								case 2:
									strHeader = gFun.ReadTextFromLanguage("10468");
									break;
								case 3:
									strHeader = gFun.ReadTextFromLanguage("10467");
									break;
								default:
									// An operation type other than 1, 2 or 3 returns before any
									// content is built. A tab created above is then dropped
									// without being added.
									return;
							}
							Qtn qtn = new Qtn();
							// The new control is placed in the tab before InitAsync runs. The
							// header is updated only after loading succeeds.
							oTabItem.Content = qtn;
							await qtn.InitAsync(MainWindow.gintOPType, MainWindow.gstrPara1);
							oTabItem.Header = strHeader;
							// addTab both appends and selects the tab; an existing tab only needs
							// to be selected.
							if (blnNeedAddTab)
							{
								this.addTab(oTabItem);
								break;
							}
							this.tabControl.SelectedItem = oTabItem;
							break;
						}
					case 2:
						{
							// The quote list is built and loaded once. Opening it again just
							// selects the tab, without reloading the list.
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20420");
								QtnList qtnList = new QtnList();
								await qtnList.InitAsync();
								oTabItem.Content = qtnList;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 3:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								blnNeedAddTab = true;
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
							}
							else if (SO.mintOpType == MainWindow.gintOPType && (MainWindow.gintOPType == 1 || MainWindow.gintOPType == 7 || (MainWindow.gintOPType != 7 && MainWindow.gstrPara1.Equals(SO.mstrSoId))))
							{
								this.tabControl.SelectedItem = oTabItem;
								e.Handled = true;
								return;
							}
							string strHeader;
							switch (MainWindow.gintOPType)
							{
								case 1:
									strHeader = gFun.ReadTextFromLanguage("10469");
									break;
								case 2:
									strHeader = gFun.ReadTextFromLanguage("10471");
									break;
								case 3:
									strHeader = gFun.ReadTextFromLanguage("10470");
									break;
								case 7:
									strHeader = gFun.ReadTextFromLanguage("10921");
									break;
								default:
									return;
							}
							SO so = new SO();
							oTabItem.Content = so;
							await so.InitAsync(MainWindow.gintOPType, MainWindow.gstrPara1);
							oTabItem.Header = strHeader;
							if (blnNeedAddTab)
							{
								this.addTab(oTabItem);
								break;
							}
							this.tabControl.SelectedItem = oTabItem;
							break;
						}
					case 4:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20422");
								SoList soList = new SoList();
								await soList.InitAsync();
								oTabItem.Content = soList;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 5:
						{
							// Same create-once pattern as the lists: SOFollowUp is loaded only
							// when its tab is first created.
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("11511");
								SOFollowUp uc = new SOFollowUp();
								await uc.InitAsync();
								oTabItem.Content = uc;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 10:
					case 11:
						{
							blnNeedInit = true;
							blnNeedAddTab = false;
							Invoice oSB = null;
							// Message id 10 opens the invoice editor in normal mode, and 11 opens
							// it as a return. Each id has its own tab Tag, so a sale and a return
							// can be open at the same time.
							if (MainWindow.mintHandlerMsgID == 10)
							{
								blnIsReturn = false;
							}
							else
							{
								blnIsReturn = true;
							}
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								blnNeedAddTab = true;
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
							}
							else
							{
								oSB = (oTabItem.Content as Invoice);
								if (oSB.GetOPType() == MainWindow.gintOPType && (MainWindow.gintOPType == 1 || (MainWindow.gintOPType != 1 && MainWindow.gstrPara1.Equals(oSB.GetID()))))
								{
									blnNeedAddTab = false;
									blnNeedInit = false;
								}
							}
							// The header is recalculated on every call, including when the tab is
							// reused without reloading. For id 11 this goes through the branch of
							// GetHeaderSB that reads gintOPType.
							string strHeader = this.GetHeaderSB(msgId, intOpType);
							if (blnNeedInit)
							{
								if (oSB == null)
								{
									oSB = new Invoice();
								}
								await oSB.InitAsync(MainWindow.gintOPType, MainWindow.gstrPara1, blnIsReturn);
								oTabItem.Content = oSB;
							}
							oTabItem.Header = strHeader;
							if (blnNeedAddTab)
							{
								this.addTab(oTabItem);
								break;
							}
							this.tabControl.SelectedItem = oTabItem;
							break;
						}
					case 12:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								// The invoice list header depends on the international install
								// flag, and it is set only when the tab is created.
								if (gVar.gblnIsInstalledInternationalSW)
								{
									oTabItem.Header = gFun.ReadTextFromLanguage("11728");
								}
								else
								{
									oTabItem.Header = gFun.ReadTextFromLanguage("11749");
								}
								InvoiceList uc = new InvoiceList();
								await uc.InitAsync(MainWindow.gstrPara1, MainWindow.gstrPara2, MainWindow.gstrPara3);
								oTabItem.Content = uc;
								this.addTab(oTabItem);
							}
							else
							{
								// An open invoice list is replaced by a new one only when filter
								// parameters are passed in gstrPara1. Without them, the existing
								// list is just selected.
								if (MainWindow.gstrPara1 != null)
								{
									InvoiceList uc = new InvoiceList();
									await uc.InitAsync(MainWindow.gstrPara1, MainWindow.gstrPara2, MainWindow.gstrPara3);
									oTabItem.Content = uc;
								}
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 13:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								string strHeader = gFun.ReadTextFromLanguage("10967");
								oTabItem.Header = strHeader;
								Picking p = new Picking();
								await p.InitAsync();
								oTabItem.Content = p;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 30:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20410");
								// The class is named with its full namespace so that it cannot be
								// confused with another type called Customer.
								seltalor.Sales.Customer uc = new seltalor.Sales.Customer();
								await uc.InitAsync();
								oTabItem.Content = uc;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 33:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("11829");
								CustomerSpecificPrice uc = new CustomerSpecificPrice();
								// The gstrPara1 filter is applied only when the tab is created. A
								// later call with a different value just selects the existing tab.
								await uc.InitAsync(MainWindow.gstrPara1);
								oTabItem.Content = uc;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 50:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20426");
								SalesVolume uc = new SalesVolume();
								await uc.InitAsync();
								oTabItem.Content = uc;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 52:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20427");
								SalesBySalesperson salesBySalesperson = new SalesBySalesperson();
								// The task from InitAsync is not awaited, so the tab is added and
								// the cursor restored while loading may still be running.
								salesBySalesperson.InitAsync();
								oTabItem.Content = salesBySalesperson;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 53:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								string strHeader = gFun.ReadTextFromLanguage("11174");
								oTabItem.Header = strHeader;
								SalesDetail salesDetail = new SalesDetail();
								await salesDetail.InitAsync(MainWindow.gstrPara1, MainWindow.gstrPara2);
								oTabItem.Content = salesDetail;
								this.addTab(oTabItem);
							}
							else if (MainWindow.gstrPara1 != null)
							{
								SalesDetail salesDetail = oTabItem.Content as SalesDetail;
								await salesDetail.InitAsync(MainWindow.gstrPara1, MainWindow.gstrPara2);
								oTabItem.Content = salesDetail;
								this.tabControl.SelectedItem = oTabItem;
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 100:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20500");
								Supplier uc = new Supplier();
								await uc.InitAsync();
								oTabItem.Content = uc;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 101:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								blnNeedAddTab = true;
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
							}
							else if (seltalor.Purchase.PO.mintOpType == MainWindow.gintOPType && (MainWindow.gintOPType == 1 || MainWindow.gintOPType == 6 || (MainWindow.gintOPType != 1 && MainWindow.gstrPara1.Equals(seltalor.Purchase.PO.mstrPOID))))
							{
								this.tabControl.SelectedItem = oTabItem;
								e.Handled = true;
								return;
							}
							string strHeader;
							switch (MainWindow.gintOPType)
							{
								case 1:
									strHeader = gFun.ReadTextFromLanguage("10488");
									break;
								case 2:
									strHeader = gFun.ReadTextFromLanguage("10491");
									break;
								case 3:
									strHeader = gFun.ReadTextFromLanguage("10490");
									break;
								case 6:
									strHeader = gFun.ReadTextFromLanguage("10489");
									break;
								default:
									return;
							}
							PO oPO = new PO();
							// The last two arguments are null here. CreatePOFromSO passes a
							// collection of sales order lines and a supplier id in their place.
							await oPO.InitAsync(MainWindow.gintOPType, MainWindow.gstrPara1, null, null);
							oTabItem.Content = oPO;
							oTabItem.Header = strHeader;
							if (blnNeedAddTab)
							{
								this.addTab(oTabItem);
								break;
							}
							this.tabControl.SelectedItem = oTabItem;
							break;
						}
					case 102:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20510");
								POList poList = new POList();
								await poList.InitAsync();
								oTabItem.Content = poList;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 103:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20502");
								seltalor.Purchase.CreatePOFromSO uc = new seltalor.Purchase.CreatePOFromSO();
								await uc.InitAsync();
								oTabItem.Content = uc;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 105:
					case 106:
						{
							blnNeedInit = true;
							blnNeedAddTab = false;
							PurchaseReceipt oRI = null;
							// Message id 105 opens a purchase receipt and 106 opens a purchase
							// return. The reuse rule is the same as for invoices: a matching
							// PurchaseReceipt is kept, and any other is initialized again in
							// place.
							if (MainWindow.mintHandlerMsgID == 105)
							{
								blnIsReturn = false;
							}
							else
							{
								blnIsReturn = true;
							}
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								blnNeedAddTab = true;
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
							}
							else
							{
								oRI = (oTabItem.Content as PurchaseReceipt);
								if (oRI.GetOPType() == MainWindow.gintOPType && (MainWindow.gintOPType == 1 || (MainWindow.gintOPType != 1 && MainWindow.gstrPara1.Equals(oRI.GetID()))))
								{
									blnNeedAddTab = false;
									blnNeedInit = false;
								}
							}
							// The header comes from the intOpType argument. Earlier in this call
							// gintOPType was set to the same value.
							string strHeader = this.GetHeaderRI(msgId, intOpType);
							if (blnNeedInit)
							{
								if (oRI == null)
								{
									oRI = new PurchaseReceipt();
								}
								await oRI.InitAsync(MainWindow.gintOPType, MainWindow.gstrPara1, blnIsReturn);
								oTabItem.Content = oRI;
							}
							oTabItem.Header = strHeader;
							if (blnNeedAddTab)
							{
								this.addTab(oTabItem);
								break;
							}
							this.tabControl.SelectedItem = oTabItem;
							break;
						}
					case 107:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("11727");
								PurchaseReceiptList uc = new PurchaseReceiptList();
								await uc.InitAsync();
								oTabItem.Content = uc;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 120:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20514");
								SupplierStatement ss = new SupplierStatement();
								await ss.InitAsync(MainWindow.gstrPara1, MainWindow.gstrPara2, MainWindow.gstrPara3);
								oTabItem.Content = ss;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
								// An open supplier statement is reloaded only when gstrPara1 is
								// given and the supplier and dates differ from those already
								// shown. The tab is selected before that check.
								if (MainWindow.gstrPara1 != null)
								{
									SupplierStatement ss = oTabItem.Content as SupplierStatement;
									if (!ss.IsSameCustomerAndDate(MainWindow.gstrPara1, MainWindow.gstrPara2, MainWindow.gstrPara3))
									{
										await ss.InitAsync(MainWindow.gstrPara1, MainWindow.gstrPara2, MainWindow.gstrPara3);
									}
								}
							}
							break;
						}
					case 122:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("11725");
								PurchaseDetails uc = new PurchaseDetails();
								await uc.InitAsync(MainWindow.gstrPara1, MainWindow.gstrPara2);
								oTabItem.Content = uc;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 200:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20800");
								Goods uc = new Goods();
								await uc.InitAsync();
								oTabItem.Content = uc;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 201:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("10492");
								GoodsEdit goodsEdit = new GoodsEdit();
								// Adding goods (type 1) uses the method parameters strPara1 to
								// strPara3 as preset values. An existing add tab is only selected,
								// and the presets are not applied.
								await goodsEdit.InitAsync(1, null, strPara1, strPara2, strPara3);
								oTabItem.Content = goodsEdit;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 202:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("10493");
								GoodsEdit goodsEdit = new GoodsEdit();
								await goodsEdit.InitAsync(2, MainWindow.gstrPara1, null, null, null);
								oTabItem.Content = goodsEdit;
								this.addTab(oTabItem);
							}
							else
							{
								// Editing (type 2) and viewing (type 3) always build a fresh
								// GoodsEdit for the goods id in gstrPara1, even when the tab
								// already exists.
								GoodsEdit goodsEdit = new GoodsEdit();
								await goodsEdit.InitAsync(2, MainWindow.gstrPara1, null, null, null);
								oTabItem.Content = goodsEdit;
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 203:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("10494");
								GoodsEdit goodsEdit = new GoodsEdit();
								await goodsEdit.InitAsync(3, MainWindow.gstrPara1, null, null, null);
								oTabItem.Content = goodsEdit;
								this.addTab(oTabItem);
							}
							else
							{
								GoodsEdit goodsEdit = new GoodsEdit();
								await goodsEdit.InitAsync(3, MainWindow.gstrPara1, null, null, null);
								oTabItem.Content = goodsEdit;
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 210:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("10717");
								Employee uc = new Employee();
								await uc.InitAsync();
								oTabItem.Content = uc;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 213:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("11863");
								Dept uc = new Dept();
								await uc.InitAsync();
								oTabItem.Content = uc;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 250:
						{
							blnNeedAddTab = false;
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								blnNeedAddTab = true;
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
							}
							else
							{
								PaymentReceipt paymentReceipt = oTabItem.Content as PaymentReceipt;
								// Unlike cases 1 and 3, a match does not return. It selects the
								// tab early, and the code below still builds a new PaymentReceipt
								// for the tab.
								if (paymentReceipt.GetOPType() == MainWindow.gintOPType && (MainWindow.gintOPType == 1 || (MainWindow.gintOPType != 1 && MainWindow.gstrPara1.Equals(paymentReceipt.GetRPID()))))
								{
									this.tabControl.SelectedItem = oTabItem;
									blnNeedAddTab = false;
								}
							}
							string strHeader;
							switch (MainWindow.gintOPType)
							{
								case 1:
									strHeader = gFun.ReadTextFromLanguage("10495");
									break;
								case 2:
									strHeader = gFun.ReadTextFromLanguage("10497");
									break;
								case 3:
									strHeader = gFun.ReadTextFromLanguage("10496");
									break;
								default:
									return;
							}
							PaymentReceipt oRP = new PaymentReceipt();
							// gstrPara2 and gstrPara3 are passed as well, unlike the editors that
							// receive only an id.
							await oRP.InitAsync(MainWindow.gintOPType, MainWindow.gstrPara1, MainWindow.gstrPara2, MainWindow.gstrPara3);
							oTabItem.Content = oRP;
							oTabItem.Header = strHeader;
							if (blnNeedAddTab)
							{
								this.addTab(oTabItem);
								break;
							}
							this.tabControl.SelectedItem = oTabItem;
							break;
						}
					case 251:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20708");
								PaymentReceiptList uc = new PaymentReceiptList();
								await uc.InitAsync(MainWindow.gstrPara1, MainWindow.gstrPara2, MainWindow.gstrPara3);
								oTabItem.Content = uc;
								this.addTab(oTabItem);
							}
							else
							{
								// An open receipt list is initialized again with the parameters of
								// this call before it is selected.
								await (oTabItem.Content as PaymentReceiptList).InitAsync(MainWindow.gstrPara1, MainWindow.gstrPara2, MainWindow.gstrPara3);
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 252:
						{
							blnNeedAddTab = false;
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								blnNeedAddTab = true;
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
							}
							else
							{
								PaymentVoucher paymentVoucher = oTabItem.Content as PaymentVoucher;
								// Same handling as the receipt case: a match selects the tab
								// early, but execution goes on, and a new PaymentVoucher replaces
								// the content.
								if (paymentVoucher.GetOPType() == MainWindow.gintOPType && (MainWindow.gintOPType == 1 || (MainWindow.gintOPType != 1 && MainWindow.gstrPara1.Equals(paymentVoucher.GetPaymentID()))))
								{
									this.tabControl.SelectedItem = oTabItem;
									blnNeedAddTab = false;
								}
							}
							string strHeader;
							switch (MainWindow.gintOPType)
							{
								case 1:
									strHeader = gFun.ReadTextFromLanguage("10498");
									break;
								case 2:
									strHeader = gFun.ReadTextFromLanguage("10500");
									break;
								case 3:
									strHeader = gFun.ReadTextFromLanguage("10499");
									break;
								default:
									return;
							}
							PaymentVoucher oMakePayment = new PaymentVoucher();
							await oMakePayment.InitAsync(MainWindow.gintOPType, MainWindow.gstrPara1, MainWindow.gstrPara2, MainWindow.gstrPara3);
							oTabItem.Content = oMakePayment;
							oTabItem.Header = strHeader;
							if (blnNeedAddTab)
							{
								this.addTab(oTabItem);
								break;
							}
							this.tabControl.SelectedItem = oTabItem;
							break;
						}
					case 253:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20710");
								PaymentVoucherList uc = new PaymentVoucherList();
								await uc.InitAsync(MainWindow.gstrPara1, MainWindow.gstrPara2, MainWindow.gstrPara3);
								oTabItem.Content = uc;
								this.addTab(oTabItem);
							}
							else
							{
								await (oTabItem.Content as PaymentVoucherList).InitAsync(MainWindow.gstrPara1, MainWindow.gstrPara2, MainWindow.gstrPara3);
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 258:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								blnNeedAddTab = true;
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
							}
							else if (Expense.mintOpType == MainWindow.gintOPType && (MainWindow.gintOPType == 1 || (MainWindow.gintOPType != 1 && MainWindow.gstrPara1.Equals(Expense.mstrVoucherID))))
							{
								this.tabControl.SelectedItem = oTabItem;
								e.Handled = true;
								return;
							}
							string strHeader;
							switch (MainWindow.gintOPType)
							{
								case 1:
									strHeader = gFun.ReadTextFromLanguage("10600");
									break;
								case 2:
									strHeader = gFun.ReadTextFromLanguage("10502");
									break;
								case 3:
									strHeader = gFun.ReadTextFromLanguage("10501");
									break;
								default:
									return;
							}
							Expense oExpense = new Expense();
							await oExpense.InitAsync(MainWindow.gintOPType, MainWindow.gstrPara1);
							oTabItem.Content = oExpense;
							oTabItem.Header = strHeader;
							if (blnNeedAddTab)
							{
								this.addTab(oTabItem);
								break;
							}
							this.tabControl.SelectedItem = oTabItem;
							break;
						}
					case 259:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20715");
								ExpenseList expenseList = new ExpenseList();
								await expenseList.InitAsync();
								oTabItem.Content = expenseList;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 260:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								blnNeedAddTab = true;
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
							}
							else if (Income.mintOpType == MainWindow.gintOPType && (MainWindow.gintOPType == 1 || (MainWindow.gintOPType != 1 && MainWindow.gstrPara1.Equals(Income.mstrVoucherID))))
							{
								this.tabControl.SelectedItem = oTabItem;
								e.Handled = true;
								return;
							}
							string strHeader;
							switch (MainWindow.gintOPType)
							{
								case 1:
									strHeader = gFun.ReadTextFromLanguage("11468");
									break;
								case 2:
									strHeader = gFun.ReadTextFromLanguage("11467");
									break;
								case 3:
									strHeader = gFun.ReadTextFromLanguage("11466");
									break;
								default:
									return;
							}
							Income oIncome = new Income();
							await oIncome.InitAsync(MainWindow.gintOPType, MainWindow.gstrPara1);
							oTabItem.Content = oIncome;
							oTabItem.Header = strHeader;
							if (blnNeedAddTab)
							{
								this.addTab(oTabItem);
								break;
							}
							this.tabControl.SelectedItem = oTabItem;
							break;
						}
					case 261:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20713");
								IncomeList oIncomeQuery = new IncomeList();
								await oIncomeQuery.InitAsync();
								oTabItem.Content = oIncomeQuery;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 264:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20428");
								CustomerStatement cs = new CustomerStatement();
								// With gstrPara1 set, InitAsync runs both before and after the
								// control is placed in the tab. With gstrPara1 null, it runs once,
								// after placement.
								if (MainWindow.gstrPara1 != null)
								{
									await cs.InitAsync(MainWindow.gstrPara1, MainWindow.gstrPara2, MainWindow.gstrPara3);
								}
								oTabItem.Content = cs;
								await cs.InitAsync(MainWindow.gstrPara1, MainWindow.gstrPara2, MainWindow.gstrPara3);
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
								if (MainWindow.gstrPara1 != null)
								{
									CustomerStatement cs = oTabItem.Content as CustomerStatement;
									// An open customer statement is reloaded only for a different
									// customer or date range; otherwise it is only selected.
									if (!cs.IsSameCustomerAndDate(MainWindow.gstrPara1, MainWindow.gstrPara2, MainWindow.gstrPara3))
									{
										await cs.InitAsync(MainWindow.gstrPara1, MainWindow.gstrPara2, MainWindow.gstrPara3);
									}
								}
							}
							break;
						}
					case 271:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20429");
								CustomerAR customerAR = new CustomerAR();
								await customerAR.InitAsync();
								oTabItem.Content = customerAR;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 272:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20516");
								SupplierAP supplierAP = new SupplierAP();
								await supplierAP.InitAsync();
								oTabItem.Content = supplierAP;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 273:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20717");
								Journals uc = new Journals();
								await uc.InitAsync();
								oTabItem.Content = uc;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 280:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20719");
								// NetProfit is placed in the tab without calling any
								// initialization method.
								NetProfit uc = new NetProfit();
								oTabItem.Content = uc;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 281:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20430");
								GrossProfit uc = new GrossProfit();
								await uc.InitAsync();
								oTabItem.Content = uc;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 300:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20908");
								UserSettings uc = new UserSettings();
								await uc.InitAsync();
								oTabItem.Content = uc;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 301:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							string strHeader;
							// The header comes from the intOpType argument: 1 and 2 have their own
							// texts, and any other value, including the default -1, gets the third
							// text.
							if (intOpType == 1)
							{
								strHeader = gFun.ReadTextFromLanguage("11794");
							}
							else if (intOpType == 2)
							{
								strHeader = gFun.ReadTextFromLanguage("11796");
							}
							else
							{
								strHeader = gFun.ReadTextFromLanguage("11798");
							}
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = strHeader;
								UserRoleEdit uc = new UserRoleEdit();
								await uc.InitAsync(intOpType, MainWindow.gstrPara1);
								oTabItem.Content = uc;
								this.addTab(oTabItem);
								break;
							}
							else
							{
								// An existing role tab always receives a new editor for the
								// operation type and gstrPara1, and its header is updated.
								UserRoleEdit uc = new UserRoleEdit();
								await uc.InitAsync(intOpType, MainWindow.gstrPara1);
								oTabItem.Content = uc;
							}
							oTabItem.Header = strHeader;
							this.tabControl.SelectedItem = oTabItem;
							break;
						}
					case 302:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20902");
								SysParaSettings uc = new SysParaSettings();
								await uc.InitAsync();
								oTabItem.Content = uc;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 303:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20904");
								PrintTemplate uc = new PrintTemplate();
								oTabItem.Content = uc;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 304:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20906");
								DocNoRules uc = new DocNoRules();
								await uc.InitAsync();
								oTabItem.Content = uc;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 305:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("11792");
								UserRoles uc = new UserRoles();
								await uc.InitAsync();
								oTabItem.Content = uc;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 350:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								blnNeedAddTab = true;
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
							}
							else if (InventoryTransfer.mintOpType == MainWindow.gintOPType && (MainWindow.gintOPType == 1 || (MainWindow.gintOPType != 1 && MainWindow.gstrPara1.Equals(InventoryTransfer.mstrID))))
							{
								this.tabControl.SelectedItem = oTabItem;
								e.Handled = true;
								return;
							}
							string strHeader;
							switch (MainWindow.gintOPType)
							{
								case 2:
									strHeader = gFun.ReadTextFromLanguage("10510");
									break;
								case 3:
									strHeader = gFun.ReadTextFromLanguage("10509");
									break;
								default:
									// Any type other than 2 or 3, including the default -1, is
									// changed to 1 in the static field, so InitAsync receives 1.
									MainWindow.gintOPType = 1;
									strHeader = gFun.ReadTextFromLanguage("10511");
									break;
							}
							InventoryTransfer oGoodsTransfer = new InventoryTransfer();
							await oGoodsTransfer.InitAsync(MainWindow.gintOPType, MainWindow.gstrPara1, false);
							oTabItem.Content = oGoodsTransfer;
							oTabItem.Header = strHeader;
							if (blnNeedAddTab)
							{
								this.addTab(oTabItem);
								break;
							}
							this.tabControl.SelectedItem = oTabItem;
							break;
						}
					case 351:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20615");
								InventoryTransferList uc = new InventoryTransferList();
								await uc.InitAsync();
								oTabItem.Content = uc;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 352:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								blnNeedAddTab = true;
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
							}
							else if (InventoryAdjustment.mintOpType == MainWindow.gintOPType && (MainWindow.gintOPType == 1 || (MainWindow.gintOPType != 1 && MainWindow.gstrPara1.Equals(InventoryAdjustment.mstrID))))
							{
								this.tabControl.SelectedItem = oTabItem;
								e.Handled = true;
								return;
							}
							string strHeader;
							switch (MainWindow.gintOPType)
							{
								case 2:
									strHeader = gFun.ReadTextFromLanguage("10513");
									break;
								case 3:
									strHeader = gFun.ReadTextFromLanguage("10512");
									break;
								default:
									MainWindow.gintOPType = 1;
									strHeader = gFun.ReadTextFromLanguage("10514");
									break;
							}
							InventoryAdjustment oInventoryCount = new InventoryAdjustment();
							await oInventoryCount.InitAsync(MainWindow.gintOPType, MainWindow.gstrPara1, false);
							oTabItem.Content = oInventoryCount;
							oTabItem.Header = strHeader;
							if (blnNeedAddTab)
							{
								this.addTab(oTabItem);
								break;
							}
							this.tabControl.SelectedItem = oTabItem;
							break;
						}
					case 353:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20613");
								InventoryAdjustmentList uc = new InventoryAdjustmentList();
								// The task from InitAsync is not awaited here, so the tab is shown
								// while loading may still be running.
								uc.InitAsync();
								oTabItem.Content = uc;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 354:
						{
							InternalGoodsReceipt oInbound = null;
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								blnNeedAddTab = true;
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
							}
							else
							{
								// The receipt already in the tab is kept. If it matches, the
								// method returns after selecting the tab. Otherwise the same
								// instance is loaded again with the new arguments.
								oInbound = (oTabItem.Content as InternalGoodsReceipt);
								if (oInbound.GetOPType() == MainWindow.gintOPType && (MainWindow.gintOPType == 1 || (MainWindow.gintOPType != 1 && MainWindow.gstrPara1.Equals(oInbound.GetID()))))
								{
									this.tabControl.SelectedItem = oTabItem;
									e.Handled = true;
									return;
								}
							}
							string strHeader;
							switch (MainWindow.gintOPType)
							{
								case 2:
									strHeader = gFun.ReadTextFromLanguage("10504");
									break;
								case 3:
									strHeader = gFun.ReadTextFromLanguage("10503");
									break;
								// As in the transfer and adjustment cases, an unrecognized type
								// becomes 1 before initialization.
								default:
									MainWindow.gintOPType = 1;
									strHeader = gFun.ReadTextFromLanguage("10505");
									break;
							}
							if (oInbound == null)
							{
								oInbound = new InternalGoodsReceipt();
							}
							await oInbound.InitAsync(MainWindow.gintOPType, MainWindow.gstrPara1);
							oTabItem.Content = oInbound;
							oTabItem.Header = strHeader;
							if (blnNeedAddTab)
							{
								this.addTab(oTabItem);
								break;
							}
							this.tabControl.SelectedItem = oTabItem;
							break;
						}
					case 355:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20609");
								InternalGoodsReceiptList oRGQuery = new InternalGoodsReceiptList();
								await oRGQuery.InitAsync();
								oTabItem.Content = oRGQuery;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 356:
						{
							InternalGoodsIssue oOutbound = null;
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								blnNeedAddTab = true;
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
							}
							else
							{
								oOutbound = (oTabItem.Content as InternalGoodsIssue);
								if (oOutbound.GetOPType() == MainWindow.gintOPType && (MainWindow.gintOPType == 1 || (MainWindow.gintOPType != 1 && MainWindow.gstrPara1.Equals(oOutbound.GetID()))))
								{
									this.tabControl.SelectedItem = oTabItem;
									e.Handled = true;
									return;
								}
							}
							string strHeader;
							switch (MainWindow.gintOPType)
							{
								case 1:
									strHeader = gFun.ReadTextFromLanguage("10508");
									break;
								case 2:
									strHeader = gFun.ReadTextFromLanguage("10507");
									break;
								case 3:
									strHeader = gFun.ReadTextFromLanguage("10506");
									break;
								default:
									// Unlike the goods receipt case, the goods issue case returns
									// on an unrecognized operation type instead of treating it as
									// 1.
									return;
							}
							if (oOutbound == null)
							{
								oOutbound = new InternalGoodsIssue();
							}
							await oOutbound.InitAsync(MainWindow.gintOPType, MainWindow.gstrPara1);
							oTabItem.Content = oOutbound;
							oTabItem.Header = strHeader;
							if (blnNeedAddTab)
							{
								this.addTab(oTabItem);
								break;
							}
							this.tabControl.SelectedItem = oTabItem;
							break;
						}
					case 357:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20611");
								InternalGoodsIssueList oQuery = new InternalGoodsIssueList();
								await oQuery.InitAsync();
								oTabItem.Content = oQuery;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 358:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("11852");
								InternalInOutDetails oQuery = new InternalInOutDetails();
								await oQuery.InitAsync();
								oTabItem.Content = oQuery;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 360:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20617");
								InventoryReport oInventoryReport = new InventoryReport();
								await oInventoryReport.InitAsync();
								oTabItem.Content = oInventoryReport;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 361:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								blnNeedAddTab = true;
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("10515");
							}
							else
							{
								blnNeedAddTab = false;
							}
							InventoryDetails oInventoryDetail;
							// The inventory detail control is created once. Every later call loads
							// the existing instance again with all six parameters, while the
							// header keeps the value it got when the tab was created.
							if (blnNeedAddTab)
							{
								oInventoryDetail = new InventoryDetails();
							}
							else
							{
								oInventoryDetail = (oTabItem.Content as InventoryDetails);
							}
							await oInventoryDetail.InitAsync(MainWindow.gstrPara1, MainWindow.gstrPara2, MainWindow.gstrPara3, MainWindow.gstrPara4, MainWindow.gstrPara5, MainWindow.gstrPara6);
							if (blnNeedAddTab)
							{
								oTabItem.Content = oInventoryDetail;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 362:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("30347");
								StockInOutSummary stockInOutSummary = new StockInOutSummary();
								oTabItem.Content = stockInOutSummary;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 363:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("10703");
								BatchNoList batchNoList = new BatchNoList();
								// BatchNoList is the only case that passed the VIP check with
								// feature 1. gstrPara1 and gstrPara2 are used only when the tab is
								// first created.
								await batchNoList.InitAsync(MainWindow.gstrPara1, MainWindow.gstrPara2);
								oTabItem.Content = batchNoList;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
					case 400:
						{
							System.Windows.Controls.TabItem oTabItem = TabIsOpened(MainWindow.mintHandlerMsgID);
							if (oTabItem == null)
							{
								oTabItem = new System.Windows.Controls.TabItem();
								Style style = (Style)base.FindResource("TabItemWithCloseButton");
								oTabItem.Style = style;
								oTabItem.Tag = MainWindow.mintHandlerMsgID;
								oTabItem.Header = gFun.ReadTextFromLanguage("20409");
								TechSupport techSupport = new TechSupport();
								oTabItem.Content = techSupport;
								this.addTab(oTabItem);
							}
							else
							{
								this.tabControl.SelectedItem = oTabItem;
							}
							break;
						}
				}
			}
			catch (Exception ex)
			{
				// An exception from any awaited initialization is shown here. A tab created in
				// that call but not yet added is discarded.
				MessageBox.Show(ex.Message);
			}
			finally
			{
				Mouse.OverrideCursor = null;
				// The message id is reset after every call, successful or not. The operation type
				// and parameter fields are not reset.
				MainWindow.mintHandlerMsgID = -1;
			}
		}

		/// <summary>
		/// Opens the purchase order editor with lines taken from sales orders, in the tab tagged
		/// 101. A new PO is always built and replaces the content of an existing tab whatever its
		/// operation type. Neither the VIP check nor the static OpenTab fields are involved.
		/// </summary>
		public async void CreatePOFromSO(ObservableCollection<PurchaseToSOClass> col, int intOpType, string strSupplierID)
		{
			bool blnNeedAddTab = false;
			try
			{
				System.Windows.Controls.TabItem oTabItem = TabIsOpened(101);
				if (oTabItem == null)
				{
					blnNeedAddTab = true;
					oTabItem = new System.Windows.Controls.TabItem();
					Style style = (Style)base.FindResource("TabItemWithCloseButton");
					oTabItem.Style = style;
					// The Tag first receives mintHandlerMsgID and is then set to 101 below, so
					// TabIsOpened(101) finds this tab later.
					oTabItem.Tag = MainWindow.mintHandlerMsgID;
				}
				else if (seltalor.Purchase.PO.mintOpType == intOpType)
				{
					blnNeedAddTab = false;
				}
				PO oPO = new PO();
				await oPO.InitAsync(intOpType, null, col, strSupplierID);
				oTabItem.Content = oPO;
				oTabItem.Tag = 101;
				oTabItem.Header = gFun.ReadTextFromLanguage("10489");
				if (blnNeedAddTab)
				{
					this.addTab(oTabItem);
				}
				else
				{
					this.tabControl.SelectedItem = oTabItem;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void TabClose(object sender, ExecutedRoutedEventArgs e)
		{
			// OriginalSource must be a TabItem, which the close command from the tab style is
			// expected to supply. Any other source throws InvalidCastException, and nothing here
			// catches it.
			System.Windows.Controls.TabItem tabItem = (System.Windows.Controls.TabItem)e.OriginalSource;
			this.tabControl.Items.Remove(tabItem);
		}

		private void TabCloseAll(object sender, ExecutedRoutedEventArgs e)
		{
			// Every tab is removed, including the module page at index 0.
			this.tabControl.Items.Clear();
		}

		private void TabCloseAllOthers(object sender, ExecutedRoutedEventArgs e)
		{
			System.Windows.Controls.TabItem tabItem = (System.Windows.Controls.TabItem)e.OriginalSource;
			// The loop runs backwards so that removing an item does not shift the items not yet
			// visited. Index 0 is removed too, unless it is the source tab.
			for (int i = this.tabControl.Items.Count - 1; i >= 0; i--)
			{
				if (this.tabControl.Items[i] != tabItem)
				{
					this.tabControl.Items.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Searches from index 1, so the module page is never closed, and removes only the first
		/// tab whose Tag matches. Each Tag is cast to int, so every tab after index 0 needs an
		/// integer Tag.
		/// </summary>
		public void CloseSpecifyTab(int intHandlerMsgID)
		{
			try
			{
				for (int idx = 1; idx <= this.tabControl.Items.Count - 1; idx++)
				{
					if ((int)((System.Windows.Controls.TabItem)this.tabControl.Items[idx]).Tag == intHandlerMsgID)
					{
						this.tabControl.Items.RemoveAt(idx);
						break;
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Refreshes the goods grid in the tab whose Tag matches. That tab's content must be a
		/// Goods control, as case 200 creates; any other content fails the cast and ends in the
		/// message box.
		/// </summary>
		public async void RefreshDatagridInGoods(int intHandlerMsgID)
		{
			System.Windows.Controls.TabItem oTabItem = null;
			try
			{
				for (int idx = 1; idx <= this.tabControl.Items.Count - 1; idx++)
				{
					oTabItem = (System.Windows.Controls.TabItem)this.tabControl.Items[idx];
					if ((int)oTabItem.Tag == intHandlerMsgID)
					{
						await ((Goods)oTabItem.Content).RefreshDatagrid(true);
						break;
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// New tabs go to the end of the strip and are selected at once.
		/// </summary>
		public void addTab(System.Windows.Controls.TabItem oTabItem)
		{
			this.tabControl.Items.Add(oTabItem);
			this.tabControl.SelectedItem = oTabItem;
		}

		private void tabControl_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{

		}

		private void btnExitSys_Click(object sender, RoutedEventArgs e)
		{
			base.Close();
		}

		/// <summary>
		/// Walks the visual tree depth-first and yields each descendant of type T, parent before
		/// children. A match is also searched inside. A null root yields nothing, and only elements
		/// that are already part of the visual tree are found.
		/// </summary>
		private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
		{
			if (depObj != null)
			{
				for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
				{
					DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
					T t = child as T;
					if (t != null)
					{
						yield return t;
					}
					foreach (T childOfT in FindVisualChildren<T>(child))
					{
						yield return childOfT;
					}
				}
			}
			yield break;
		}

		/// <summary>
		/// Measures the text of each non-empty TextBlock in the navigation grid with its own font
		/// settings and adds 70 pixels to each width. It returns the largest result, but never less
		/// than 130. For example, a widest text of 85 gives 155, and texts all narrower than 60
		/// give 130.
		/// </summary>
		private double CalculateMaxMenuWidth()
		{
			double maxWidth = 0.0;
			foreach (TextBlock textBlock in FindVisualChildren<TextBlock>(this.gridNav).ToList())
			{
				if (!string.IsNullOrEmpty(textBlock.Text))
				{
					FormattedText formattedText = new FormattedText(textBlock.Text, CultureInfo.CurrentCulture, System.Windows.FlowDirection.LeftToRight, new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch), textBlock.FontSize, Brushes.Black);
					double textWidth = formattedText.Width + 70.0;
					if (textWidth > maxWidth)
					{
						maxWidth = textWidth;
					}
				}
			}
			return Math.Max(maxWidth, 130.0);
		}

		private void ButtonOpenMenu_Click(object sender, RoutedEventArgs e)
		{
			// The two buttons swap visibility, so only one of them shows at a time.
			this.ButtonOpenMenu.Visibility = Visibility.Collapsed;
			this.ButtonCloseMenu.Visibility = Visibility.Visible;
			sysFun.WriteIniByID("NAV_IS_OPEN", gVar.gUser.UserID.ToString(), 1);
			double expandedWidth = this.CalculateMaxMenuWidth();
			// The MenuOpen storyboard must have a DoubleAnimationUsingKeyFrames as its first
			// child, with an EasingDoubleKeyFrame at index 1; that frame's value is replaced with
			// the measured width. Any other layout makes a cast or an index fail, and this handler
			// has no catch.
			Storyboard storyboard = (Storyboard)base.Resources["MenuOpen"];
			((EasingDoubleKeyFrame)((DoubleAnimationUsingKeyFrames)storyboard.Children[0]).KeyFrames[1]).Value = expandedWidth;
			storyboard.Begin();
		}

		private void ButtonCloseMenu_Click(object sender, RoutedEventArgs e)
		{
			this.ButtonOpenMenu.Visibility = Visibility.Visible;
			this.ButtonCloseMenu.Visibility = Visibility.Collapsed;
			// Only the buttons and the saved state change here; this handler does not start any
			// animation.
			sysFun.WriteIniByID("NAV_IS_OPEN", gVar.gUser.UserID.ToString(), 0);
		}

		private void GridTitle_MouseDown(object sender, MouseButtonEventArgs e)
		{

		}

		private void GridMenu_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// The main content moves right as the menu changes width, so it follows the menu
			// animation. The top margin of 80 keeps it below the title area.
			this.gridMain.Margin = new Thickness(e.NewSize.Width, 80.0, 0.0, 0.0);
		}

		private void lsvitemSales_Selected(object sender, RoutedEventArgs e)
		{
			this.mintSelectedMsgID = 8;
			// Each module handler replaces the content of tab 0 with a freshly built home page, so
			// tab 0 must exist. After TabCloseAll or TabCloseAllOthers from another tab, indexing
			// Items[0] throws.
			System.Windows.Controls.TabItem oTabItem = (System.Windows.Controls.TabItem)this.tabControl.Items[0];
			// The old home page is detached before the new one is built, so it stops being the
			// tab's content before the replacement is created.
			oTabItem.Content = null;
			SaleMain uc = new SaleMain();
			oTabItem.Content = uc;
			oTabItem.Header = this.GetModuleTitle(this.mintSelectedMsgID);
			this.tabControl.SelectedItem = oTabItem;
		}

		private void lsvitemParchase_Selected(object sender, RoutedEventArgs e)
		{
			// The purchase page uses module id 99, which GetModuleTitle maps to its title text.
			this.mintSelectedMsgID = 99;
			System.Windows.Controls.TabItem oTabItem = (System.Windows.Controls.TabItem)this.tabControl.Items[0];
			oTabItem.Content = null;
			PurchaseMain uc = new PurchaseMain();
			oTabItem.Content = uc;
			oTabItem.Header = this.GetModuleTitle(this.mintSelectedMsgID);
			this.tabControl.SelectedItem = oTabItem;
		}

		private void lsvitemDataBoard_Selected(object sender, RoutedEventArgs e)
		{
		}

		private void lsvitemInventory_Selected(object sender, RoutedEventArgs e)
		{
			// The inventory page uses module id 348.
			this.mintSelectedMsgID = 348;
			System.Windows.Controls.TabItem oTabItem = (System.Windows.Controls.TabItem)this.tabControl.Items[0];
			oTabItem.Content = null;
			InventoryMain uc = new InventoryMain();
			oTabItem.Content = uc;
			oTabItem.Header = this.GetModuleTitle(this.mintSelectedMsgID);
			this.tabControl.SelectedItem = oTabItem;
		}

		private void lsvitemSettings_Selected(object sender, RoutedEventArgs e)
		{
			// The settings page uses module id 299.
			this.mintSelectedMsgID = 299;
			System.Windows.Controls.TabItem oTabItem = (System.Windows.Controls.TabItem)this.tabControl.Items[0];
			oTabItem.Content = null;
			SettingsMain uc = new SettingsMain();
			oTabItem.Content = uc;
			oTabItem.Header = this.GetModuleTitle(this.mintSelectedMsgID);
			this.tabControl.SelectedItem = oTabItem;
		}

		/// <summary>
		/// Scans from index 1, so the module page is never returned, and returns the first tab
		/// whose Tag equals intTag, or null when there is none. The Tag is unboxed as int, so each
		/// tab after index 0 must carry an integer Tag.
		/// </summary>
		public System.Windows.Controls.TabItem TabIsOpened(int intTag)
		{
			System.Windows.Controls.TabItem oTabItem = null;
			System.Windows.Controls.TabItem foundTabItem = null;
			for (int idx = 1; idx <= this.tabControl.Items.Count - 1; idx++)
			{
				oTabItem = (System.Windows.Controls.TabItem)this.tabControl.Items[idx];
				if ((int)oTabItem.Tag == intTag)
				{
					foundTabItem = oTabItem;
					break;
				}
			}
			return foundTabItem;
		}

		public int GetTabCount()
		{
			// The count includes the module page at index 0.
			return this.tabControl.Items.Count;
		}

		public void RefreshModuleTitle()
		{
			((System.Windows.Controls.TabItem)this.tabControl.Items[0]).Header = this.GetModuleTitle(this.mintSelectedMsgID);
		}

		public void ClearTabs()
		{
			try
			{
				// Removes from the end until only the module page is left. With one tab or none,
				// the loop does not run.
				while (this.tabControl.Items.Count > 1)
				{
					this.tabControl.Items.RemoveAt(this.tabControl.Items.Count - 1);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void lsvCashFlow_Selected(object sender, RoutedEventArgs e)
		{
			// The funds page uses module id 249.
			this.mintSelectedMsgID = 249;
			System.Windows.Controls.TabItem oTabItem = (System.Windows.Controls.TabItem)this.tabControl.Items[0];
			oTabItem.Content = null;
			FundsMain uc = new FundsMain();
			oTabItem.Content = uc;
			oTabItem.Header = this.GetModuleTitle(this.mintSelectedMsgID);
			this.tabControl.SelectedItem = oTabItem;
		}

		/// <summary>
		/// Maps a module id to its title text from the language resources. An unlisted id returns
		/// an empty string.
		/// </summary>
		private string GetModuleTitle(int msgId)
		{
			string strResult = "";
			try
			{
				switch (msgId)
				{
					case 8:
						strResult = gFun.ReadTextFromLanguage("20404");
						break;
					case 99:
						strResult = gFun.ReadTextFromLanguage("20405");
						break;
					case 199:
						strResult = gFun.ReadTextFromLanguage("20408");
						break;
					case 249:
						strResult = gFun.ReadTextFromLanguage("20407");
						break;
					case 299:
						strResult = gFun.ReadTextFromLanguage("20433");
						break;
					case 348:
						strResult = gFun.ReadTextFromLanguage("20406");
						break;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			return strResult;
		}

		private void CheckPrimaryCurrency()
		{
			try
			{
				// Asks for a primary currency when multiple currencies are enabled, the run is the
				// online trial or EditionType is 5, and the primary currency code is null or
				// empty. Admins and users with currency edit rights get a modal CurrencyWindow;
				// everyone else gets only a message.
				if (gVar.SysPara.EnableMCurrency && (gVar.gblnIsUsingOnlineTrial || (gVar.gLicense != null && gVar.gLicense.EditionType == 5)) && (gVar.PrimaryCurrency.CurrencyCode == null || gVar.PrimaryCurrency.CurrencyCode.Length <= 0))
				{
					if (gVar.gUser.IsAdmin == 1 || gVar.gUser.CurrencyEdit == 1)
					{
						// ShowDialog blocks Window_Loaded until the currency window closes, so the
						// screen scale is read only after that.
						new CurrencyWindow
						{
							Owner = this
						}.ShowDialog();
					}
					else
					{
						MessageBox.Show(gFun.ReadTextFromLanguage("11398"));
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void spCurCompany_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				// Users without company edit rights who are not admins get no dialog and no
				// message.
				if (gVar.gUser.CompanyInfoEdit == 1 || gVar.gUser.IsAdmin == 1)
				{
					new CompanySettingsWindow
					{
						Owner = Window.GetWindow(this)
					}.ShowDialog();
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void lsvitemHome_Selected(object sender, RoutedEventArgs e)
		{
		}

		private void btnModifyPSW_Click(object sender, RoutedEventArgs e)
		{
			new ModifyPSWWindow
			{
				Owner = Window.GetWindow(this)
			}.ShowDialog();
		}

		private void imgSupport_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				((MainWindow)Window.GetWindow(this)).OpenTab(sender, e, 400);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void btnBuy_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				sysFun.BuyNow();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void btnLanguage_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				new LanguageSettingsWindow
				{
					Owner = Window.GetWindow(this)
				}.ShowDialog();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void btnManual_Click(object sender, RoutedEventArgs e)
		{
			string strManualUrl = null;
			try
			{
				// Picks the manual URL key from the current language id: 0 uses manual_cn, 1 and
				// 14 use manual_tcn, and every other id uses manual_en. A missing key reads as an
				// empty string, and then nothing is opened.
				switch (gVar.gintCurLanguageID)
				{
					case 0:
						strManualUrl = gVar.giniConfig.ReadString("url", "manual_cn", "");
						break;
					case 1:
					case 14:
						strManualUrl = gVar.giniConfig.ReadString("url", "manual_tcn", "");
						break;
					case 2:
						strManualUrl = gVar.giniConfig.ReadString("url", "manual_en", "");
						break;
					default:
						strManualUrl = gVar.giniConfig.ReadString("url", "manual_en", "");
						break;
				}
				if (strManualUrl != null && strManualUrl.Length > 0)
				{
					Process.Start(strManualUrl);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		private void btnSwithUser_Click(object sender, RoutedEventArgs e)
		{
			// Switching user is done by restarting the whole application rather than by logging
			// out inside this window.
			gFun.RestartSoftware();
		}

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			try
			{
				// Closes the pooled MySqlConnector connections before the temp files are deleted
				// and the cached goods category data is dropped.
				MySqlConnection.ClearAllPools();
				this.DeleteTempFolder();
				if (gVar.gDSGoodsCategory != null)
				{
					gVar.gDSGoodsCategory = null;
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			// This call is outside the try block, so the application shuts down even when the
			// cleanup fails. The closing is never cancelled here.
			Application.Current.Shutdown();
		}

		private void btnAbout_Click(object sender, RoutedEventArgs e)
		{
			// The About window is modal and owned by this window.
			new VersionWindow
			{
				Owner = Window.GetWindow(this)
			}.ShowDialog();
		}
	}
}
