/*
 * A WPF dialog that adds a spec category to the goods_spec_type table, or renames one, for the
 * current owner. InitAsync must run before the window is used: it sets the mode (1 adds, 2
 * renames) and, for a rename, stores the row id and old name. btnSave_Click then validates the
 * trimmed name, checks for a duplicate under the same owner and writes the row. On success it sets
 * two global refresh flags.
 */
using seltalor.Util;
using MySqlConnector;
using System;
using System.Windows;

namespace seltalor.GoodsFolder
{
	/// <summary>
	/// SpecCategoryEditWindow.xaml 的交互逻辑
	/// </summary>
	public partial class SpecCategoryEditWindow : Window
	{
		/// <summary>
		/// Stays -1 until InitAsync sets it; with any value other than 1 or 2, Save does nothing.
		/// </summary>
		private int mintOpType = -1;
		private string mstrCurID;
		private string mstrOldName;

		public SpecCategoryEditWindow()
		{
			try
			{
				this.InitializeComponent();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Runs synchronously despite its name; mode 1 leaves the text box empty, while mode 2
		/// keeps the id and old name for the checks in Save.
		/// </summary>
		public void InitAsync(int intOpType, string strId = null, string strName = null)
		{
			this.mintOpType = intOpType;
			if (this.mintOpType == 1)
			{
				this.Title = gFun.ReadTextFromLanguage("30006");
				return;
			}
			if (this.mintOpType == 2)
			{
				this.mstrCurID = strId;
				this.mstrOldName = strName;
				this.Title = gFun.ReadTextFromLanguage("30007");
				this.txtName.Text = strName;
			}
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			base.Close();
		}

		private async void btnSave_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				string strName = null;
				if (this.mintOpType == 1)
				{
					// Trim makes a name of only spaces count as empty.
					strName = this.txtName.Text.Trim().ToString();
					if (strName.Length <= 0)
					{
						MessageBox.Show(gFun.ReadTextFromLanguage("30086"));
					}
					else if (await MySqlUtil.ExistsAsync("select * from goods_spec_type where spec_type_name=@name and owner_id = @ownerId", null, null, new MySqlParameter("@name", strName), new MySqlParameter("@ownerId", gVar.gstrOwnerID)))
					{
						MessageBox.Show(gFun.ReadTextFromLanguage("30087"));
					}
					else if (await MySqlUtil.ExecuteNonQueryAsync("insert into goods_spec_type(spec_type_name,owner_id) values(@name,@ownerId)", null, null, new MySqlParameter("@name", strName), new MySqlParameter("@ownerId", gVar.gstrOwnerID)) > 0)
					{
						gVar.NeedRefreshCategory_MultiSpec = true;
						gVar.NeedRefreshSpecType_GoodsEdit = true;
						MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
						// Clears the box so another category can be added while the window stays
						// open.
						this.txtName.Text = "";
					}
				}
				else if (this.mintOpType == 2)
				{
					strName = this.txtName.Text.Trim().ToString();
					if (strName.Length <= 0)
					{
						MessageBox.Show(gFun.ReadTextFromLanguage("30086"));
					}
					else if (this.mstrOldName.CompareTo(strName) == 0)
					{
						// Shown when the new name equals the stored old name, so no query runs.
						MessageBox.Show(gFun.ReadTextFromLanguage("30055"));
					}
					else if (await MySqlUtil.ExistsAsync("select * from goods_spec_type where spec_type_name =@name and owner_id=@ownerId and spec_type_id<>@id", null, null, new MySqlParameter("@name", strName), new MySqlParameter("@ownerId", gVar.gstrOwnerID), new MySqlParameter("@id", this.mstrCurID)))
					{
						// The duplicate query skips the row being renamed by comparing
						// spec_type_id.
						MessageBox.Show(gFun.ReadTextFromLanguage("30087"));
					}
					else if (await MySqlUtil.ExecuteNonQueryAsync("update goods_spec_type set spec_type_name=@name where spec_type_id=@id", null, null, new MySqlParameter("@name", strName), new MySqlParameter("@id", this.mstrCurID)) > 0)
					{
						MessageBox.Show(gFun.ReadTextFromLanguage("30014"));
						gVar.NeedRefreshSpecType_GoodsEdit = true;
						gVar.NeedRefreshCategory_MultiSpec = true;
					}
				}
			}
			catch (Exception ex)
			{
				// Any database or other error only shows its message; the refresh flags stay
				// unchanged.
				MessageBox.Show(ex.Message);
			}
		}
	}
}
