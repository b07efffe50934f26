/*
 * Fills a WPF ComboBox from a query, optionally appends a clickable add button, and selects items
 * by tag. LoadWithAddButton turns each row into a ComboBoxItem whose Tag is column 0 and whose
 * text is column 1, optionally preceded by a blank item. SelectByTag later finds an item by
 * comparing the string form of its Tag.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Data;
using MySqlConnector;

namespace seltalor.Util
{
    public static class ComboBoxHelper
    {
        /// <summary>
        /// Existing items are cleared first, so repeated calls replace the list rather than append
        /// to it. If the query yields null, only the optional button is added.
        /// </summary>
        public static async Task LoadWithAddButton(ComboBox combo, string sql, 
            bool blnShowAddButton, string strButtonText, RoutedEventHandler addHandler, 
            Style buttonStyle = null, bool blnAddEmptyRow = true)
        {
            combo.Items.Clear();

            DataTable dt = await MySqlUtil.GetDataTableAsync(sql);
            if (dt != null)
            {
                // The inserted row is DBNull in every column, so it becomes an item with a null
                // Tag and empty text.
                if (blnAddEmptyRow)
                {
                    // 加一个空行
                    DataRow oRow = dt.NewRow();

                    // 放到第一行
                    dt.Rows.InsertAt(oRow, 0);
                }
                
                foreach (DataRow row in dt.Rows)
                {
                    // Columns are taken by position, so the query must return at least two
                    // columns, code first and name second.
                    var code = row[0];
                    var name = row[1];

                    ComboBoxItem item = new ComboBoxItem
                    {
                        Tag = code == DBNull.Value ? null : code,
                        Content = name == DBNull.Value ? string.Empty : name.ToString()
                    };

                    combo.Items.Add(item);
                }
            }

            // 加入 "底部"按钮
            // MaterialDesignFlatButton 样式适合列表

            if (blnShowAddButton)
            {
                // The separator is not a ComboBoxItem and the button item has a null Tag, so
                // SelectByTag never matches either.
                combo.Items.Add(new Separator { Margin = new Thickness(0, 0, 0, 0) });

                Button addButton = new Button
                {
                    Content = strButtonText,
                    Padding = new Thickness(0,0,0,0),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    Style = buttonStyle    
                };
                // The caller's handler is attached to a new button on each load.
                addButton.Click += addHandler;

                ComboBoxItem btnItem = new ComboBoxItem{
                    IsHitTestVisible = true,
                    Focusable = true,
                    Content = addButton
                };

                combo.Items.Add(btnItem);
            }

            // Index 0 is chosen only when there is more than one item: the blank item if one was
            // added, otherwise the first data row. Example: one data row with no blank and no
            // button gives a Count of 1, so nothing is selected.
            if (combo.Items.Count > 1) 
            {
                combo.SelectedIndex = 0;
            }
        }   

        public static void SelectByTag(ComboBox combo, string tagValue)
        {
            // Null arguments return without any change. If no tag matches, the previous selection
            // stays.
            if (combo == null || tagValue == null) return;

            foreach (var item in combo.Items)
            {
                // item 必须是 ComboBoxItem
                if (item is ComboBoxItem cbi &&
                    cbi.Tag != null &&
                    tagValue.Equals(cbi.Tag.ToString()))  // ← 在这里做字符串比较
                {
                    combo.SelectedItem = cbi;
                    break;
                }
            }
        }
    }
}
