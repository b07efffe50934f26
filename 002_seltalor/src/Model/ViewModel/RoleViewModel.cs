/*
 * Loads the current owner's roles into a DataTable and raises PropertyChanged each time that table
 * is replaced, so anything bound to RolesDataTable refreshes once LoadRolesData completes.
 */
using seltalor.Util;
using MySqlConnector;
using System.ComponentModel;
using System.Data;
using System.Threading.Tasks;

namespace seltalor.Model.ViewModel
{
    public class RoleViewModel : INotifyPropertyChanged
    {
        private DataTable _rolesDataTable;

        /// <summary>
        /// 角色表格数据
        /// </summary>
        public DataTable RolesDataTable
        {
            get => _rolesDataTable;
            set
            {
                _rolesDataTable = value;
                OnPropertyChanged(nameof(RolesDataTable));
            }
        }

        public async Task LoadRolesData()
        {
            // The owner ID goes in as a query parameter, and distinct with order by role_name
            // returns each role once in alphabetical order; assigning through the property rather
            // than the field is what fires the notification.
            RolesDataTable = await MySqlUtil.GetDataTableAsync("select distinct role_id, role_name from role where owner_id=@owner_id order by role_name", null, null, new MySqlParameter("@owner_id", gVar.gstrOwnerID));
        }

        /// <summary>
        /// 属性变化事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
