/*
 * Supplies the parts a bill-style form builds on: a base form with a top toolbar and a bottom
 * status bar, a toolbar manager that enables buttons from access rights and edit status, and an
 * editable grid view that keeps one blank row at the bottom and can confirm deletions. Table data
 * lives in XML files under the Data folder beside the executable. GetTableData reads a fresh copy
 * on every call, and SaveDataSet overwrites a file with a table's current rows. Access rights must
 * be loaded into ToolbarManager.AccessRightItems before SetBarItemStatus runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using Torvoza.Controls;
using Torvoza.Core;
using Torvoza.Fgs.Agent;

namespace Torvoza.Controls
{
    public enum EditStatus { Browser, Edit, New }

    /// <summary>
    /// Member order must match _Captions, which is indexed by numeric value. Each name must also be
    /// a key in the form's image list, because InitToolbar fetches glyphs by name.
    /// </summary>
    public enum ToolbarItems { Edit, Save, Undo, Exit }

    public class FormBill : Form
    {
        protected Bar barNavigation = new Bar { Dock = DockStyle.Top };
        protected Bar barStatus = new Bar { Dock = DockStyle.Bottom };
        protected ImageList imageList1 = new ImageList();
        protected PopupMenu popupMenuContext = new PopupMenu();

        public FormBill()
        {
            Controls.Add(barNavigation);
            Controls.Add(barStatus);
            foreach (string key in "Edit Save Undo Exit Modify".Split())
                imageList1.Images.Add(key, new Bitmap(16, 16));
        }

        protected EditStatus CurrentEditStatus;
    }

    public class ToolbarManager
    {
        private static readonly string[] _Captions = { "编辑", "保存(&S)", "撤消(&U)", "退出(&X)" };
        private static readonly string[] _StatusCaptions = { "浏览", "编辑", "新增" };
        private readonly Bar _Bar;
        private readonly ImageList _Images;
        private readonly BarItem _Status;
        private readonly Dictionary<ToolbarItems, BarItem> _Items = new Dictionary<ToolbarItems, BarItem>();

        public ToolbarManager(Bar bar, ImageList images, Bar statusBar)
        {
            _Bar = bar;
            _Images = images;
            _Status = new BarItem(statusBar, new ToolStripLabel());
        }

        /// <summary>
        /// Only items listed here can ever be enabled. AccessRightManager.SetAccessRight appends to
        /// this list without clearing it.
        /// </summary>
        public List<ToolbarItems> AccessRightItems { get; } = new List<ToolbarItems>();

        public void InitToolbar(ToolbarItems[] items, ToolbarItems[] beginGroupItems)
        {
            foreach (ToolbarItems item in items)
            {
                _Items[item] = new BarItem(_Bar, new ToolStripButton(_Captions[(int)item]));
                _Items[item].Glyph = _Images.Images[item.ToString()];
                _Items[item].BeginGroup = beginGroupItems.Contains(item);
            }
        }

        public BarItem GetBarItem(ToolbarItems item) => _Items[item];

        public void SetBarItemStatus(EditStatus status)
        {
            // An item is enabled only if it has its access right. Given the right, Exit is on in
            // every status, Edit only in Browser, and Save and Undo only outside Browser. With all
            // four rights, Browser gives Edit, Save, Undo and Exit as on, off, off, on, and Edit
            // or New gives off, on, on, on.
            foreach (KeyValuePair<ToolbarItems, BarItem> pair in _Items)
                pair.Value.Enabled = AccessRightItems.Contains(pair.Key) && (pair.Key == ToolbarItems.Exit || (pair.Key == ToolbarItems.Edit) == (status == EditStatus.Browser));
            _Status.Caption = _StatusCaptions[(int)status];
        }
    }

    public class DevGridControl : GridControl { }

    public class DevGridView : GridView
    {
        public bool AllowAddRow, AllowDeleteRow, ShowDeleteMessage, AllowSetEditColumnColor;

        public override GridControl GridControl
        {
            get => base.GridControl;
            set
            {
                base.GridControl = value;
                // Cancel is true only when ShowDeleteMessage is set and the answer is not Yes.
                // With ShowDeleteMessage false, the row is deleted without a prompt.
                value.UserDeletingRow += (sender, e) => e.Cancel = ShowDeleteMessage && XtraMessageBox.Show("是否删除该行？", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes;
                value.CellEndEdit += (sender, e) => AddBlankRow();
            }
        }

        /// <summary>
        /// This runs whenever OptionsBehavior.Editable is assigned. GridControl must already be
        /// set, with a DataTable as its DataSource, before that happens.
        /// </summary>
        protected override void OnEditableChanged()
        {
            base.OnEditableChanged();
            GridControl.AllowUserToDeleteRows = AllowDeleteRow && OptionsBehavior.Editable;
            foreach (DataGridViewColumn column in GridControl.Columns)
                column.DefaultCellStyle.BackColor = AllowSetEditColumnColor && !column.ReadOnly ? Color.LightYellow : Color.Empty;
            AddBlankRow();
        }

        /// <summary>
        /// 没有空行时在底部加一空行
        /// </summary>
        private void AddBlankRow()
        {
            DataTable table = (DataTable)GridControl.DataSource;
            // Select() skips deleted rows, and ConvertToString turns null and DBNull into "", so a
            // row counts as blank only if every value is empty. With two filled rows, a third
            // empty row is added. Once that row exists, All is false and nothing more is added. An
            // empty table always gets one row.
            if (AllowAddRow && OptionsBehavior.Editable && table.Select().All(row => row.ItemArray.Any(value => ConvertService.ConvertToString(value) != ""))) table.Rows.Add();
        }
    }
}

namespace Torvoza.Core
{
    public static class ConvertService
    {
        public static string ConvertToString(object value) => Convert.ToString(value);
    }

    public static class GenericCommon
    {
        public static void RemoveDataTableKey(DataTable table)
        {
            // Dropping the key and allowing nulls in every column lets rows with empty cells, such
            // as the grid's blank row, be added without constraint errors.
            table.PrimaryKey = null;
            foreach (DataColumn column in table.Columns)
                column.AllowDBNull = true;
        }
    }
}

namespace Torvoza.Fgs.Agent
{
    public static class Generic
    {
        private static string GetFileName(string tableName) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", tableName + ".xml");

        public static DataTable GetTableData(string tableName)
        {
            DataSet dataSet = new DataSet();
            dataSet.ReadXml(GetFileName(tableName));
            dataSet.AcceptChanges();
            return dataSet.Tables[tableName];
        }

        public static void SaveDataSet(DataSet dataSet)
        {
            foreach (DataTable table in dataSet.Tables)
            {
                // Saving rewrites the whole file. The stored copy is emptied and refilled with the
                // table's current rows, with deleted rows left out by Select(). It is then written
                // back with its schema, so column settings such as MaxLength survive the next
                // read.
                DataTable stored = GetTableData(table.TableName);
                stored.Clear();
                foreach (DataRow row in table.Select())
                    stored.ImportRow(row);
                stored.DataSet.WriteXml(GetFileName(table.TableName), XmlWriteMode.WriteSchema);
            }
        }
    }
}

namespace Torvoza.Eip
{
    public static class AccessRightManager
    {
        public static void SetAccessRight(ToolbarManager manager, string functionId)
        {
            // Each matching row's ToolbarItem text must be an exact ToolbarItems name. Enum.Parse
            // is case-sensitive here and throws ArgumentException for any other text.
            foreach (DataRow row in Generic.GetTableData("AccessRight").Select("FunctionID = '" + functionId + "'"))
                manager.AccessRightItems.Add((ToolbarItems)Enum.Parse(typeof(ToolbarItems), (string)row["ToolbarItem"]));
        }
    }

    public static class LanguageManager
    {
        /// <summary>
        /// Always returns defaultText; formName and key are not used.
        /// </summary>
        public static string GetLanguage(string formName, string key, string defaultText) => defaultText;

        public static void GridViewSetCaption(GridView view, string formName, string[] fieldNames, string[] captions)
        {
            for (int i = 0; i < fieldNames.Length; i++)
                view.Columns[fieldNames[i]].Caption = GetLanguage(formName, fieldNames[i], captions[i]);
        }
    }
}

namespace Torvoza.Common
{
    public static class BusinessCommon
    {
        public static void ShowMessage(string text, string caption) => XtraMessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);

        public static bool CheckMaxLengthGridView(GridView view, int rowHandle)
        {
            DataRow row = view.GetDataRow(rowHandle);
            bool valid = true;
            foreach (DataColumn column in row.Table.Columns)
            {
                // A MaxLength below zero means no limit and is skipped, and null or DBNull counts
                // as length 0. With MaxLength 50, a 51-character value fails. The loop goes on, so
                // every too-long column is marked before false is returned.
                if (column.MaxLength < 0 || ConvertService.ConvertToString(row[column]).Length <= column.MaxLength) continue;
                view.SetColumnError(view.Columns[column.ColumnName], "长度不能超过" + column.MaxLength);
                valid = false;
            }
            return valid;
        }
    }
}
