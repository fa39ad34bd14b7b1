// Stand-in for DevExpress (no registry serves it): the members this project calls, done by Windows Forms.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraEditors.Repository { }
namespace DevExpress.XtraGrid.Views.Layout { }
namespace DevExpress.XtraTab { }

namespace DevExpress.XtraBars
{
    public class Bar : ToolStrip { }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ItemClickEventArgs : EventArgs { }

    public class BarItem
    {
        private readonly ToolStripItem _Item;

        public BarItem(Bar bar, ToolStripItem item)
        {
            _Item = item;
            bar.Items.Add(item);
            item.Click += (sender, e) => ItemClick?.Invoke(this, new ItemClickEventArgs());
        }

        public event ItemClickEventHandler ItemClick;
        public string Caption { get => _Item.Text; set => _Item.Text = value; }
        public Image Glyph { get => _Item.Image; set => _Item.Image = value; }
        public bool Enabled { get => _Item.Enabled; set => _Item.Enabled = value; }

        public bool BeginGroup { set { if (value) _Item.Owner.Items.Insert(_Item.Owner.Items.IndexOf(_Item), new ToolStripSeparator()); } }
    }

    public class PopupMenu : ContextMenuStrip, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
    }
}

namespace DevExpress.XtraEditors
{
    public static class XtraMessageBox
    {
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton = 0) => MessageBox.Show(text, caption, buttons, icon, defaultButton);
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public delegate void BaseContainerValidateEditorEventHandler(object sender, BaseContainerValidateEditorEventArgs e);

    public class BaseContainerValidateEditorEventArgs : EventArgs
    {
        public object Value { get; set; }
        public bool Valid { get; set; } = true;
        public string ErrorText { get; set; }
    }

    public enum ExceptionMode { NoAction }
}

namespace DevExpress.XtraGrid
{
    public class GridControl : DataGridView
    {
        public BaseView MainView { get; set; }
        public List<BaseView> ViewCollection { get; } = new List<BaseView>();

        protected override bool ProcessDataGridViewKey(KeyEventArgs e)
        {
            if (e.KeyData == Keys.Enter && ((GridView)MainView).OptionsNavigation.EnterMoveNextColumn) return ProcessTabKey(e.KeyData);
            if (e.KeyData != Keys.Delete || !AllowUserToDeleteRows) return base.ProcessDataGridViewKey(e);
            foreach (DataGridViewRow row in SelectedRows.Cast<DataGridViewRow>().ToList())
            {
                DataGridViewRowCancelEventArgs args = new DataGridViewRowCancelEventArgs(row);
                OnUserDeletingRow(args);
                if (!args.Cancel) ((CurrencyManager)BindingContext[DataSource]).RemoveAt(row.Index);
            }
            return true;
        }

        protected override bool SetCurrentCellAddressCore(int columnIndex, int rowIndex, bool setAnchorCellAddress, bool validateCurrentCell, bool throughMouseClick)
        {
            if (rowIndex >= 0 && !ReadOnly && CurrentRow?.DataBoundItem != null && rowIndex != CurrentRow.Index && (!EndEdit() || !((GridView)MainView).IsRowValid(CurrentRow.Index))) return false;
            return base.SetCurrentCellAddressCore(columnIndex, rowIndex, setAnchorCellAddress, validateCurrentCell, throughMouseClick);
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class GridColumn
    {
        internal DataGridViewColumn Column;
        public string FieldName => Column.Name;
        public string Caption { get => Column.HeaderText; set => Column.HeaderText = value; }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public class BaseView : Component, ISupportInitialize
    {
        public string Name { get; set; }
        public void BeginInit() { }
        public void EndInit() { }
    }

    public delegate void ValidateRowEventHandler(object sender, ValidateRowEventArgs e);

    public class ValidateRowEventArgs : EventArgs
    {
        public int RowHandle { get; set; }
        public bool Valid { get; set; } = true;
    }

    public delegate void InvalidRowExceptionEventHandler(object sender, InvalidRowExceptionEventArgs e);

    public class InvalidRowExceptionEventArgs : EventArgs
    {
        public ExceptionMode ExceptionMode { get; set; }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public class GridOptions
    {
        private bool _Editable = true;
        internal Action EditableChanged;

        public bool Editable { get => _Editable; set { _Editable = value; EditableChanged(); } }
        public bool EnterMoveNextColumn, InvertSelection, ShowFooter, ShowGroupPanel;
    }

    public class GridView : BaseView
    {
        private GridControl _Grid;

        public GridView() => OptionsBehavior.EditableChanged = OnEditableChanged;

        public event BaseContainerValidateEditorEventHandler ValidatingEditor;
        public event ValidateRowEventHandler ValidateRow;
        public event InvalidRowExceptionEventHandler InvalidRowException;
        public GridOptions OptionsBehavior { get; } = new GridOptions();
        /// <summary>
        /// OptionsNavigation, OptionsSelection and OptionsView all return the OptionsBehavior
        /// object in this stub, so a flag set through one is seen through all of them. In
        /// DevExpress these are separate option objects.
        /// </summary>
        public GridOptions OptionsNavigation => OptionsBehavior;
        public GridOptions OptionsSelection => OptionsBehavior;
        public GridOptions OptionsView => OptionsBehavior;
        /// <summary>
        /// This builds a new dictionary on every read, and a name that is not a column throws
        /// KeyNotFoundException. The DevExpress Columns indexer returns null for an unknown field
        /// name instead.
        /// </summary>
        public Dictionary<string, GridColumn> Columns => _Grid.Columns.Cast<DataGridViewColumn>().ToDictionary(column => column.Name, column => new GridColumn { Column = column });
        public GridColumn FocusedColumn => new GridColumn { Column = _Grid.CurrentCell.OwningColumn };
        public bool HasColumnErrors => _Grid.CurrentRow.Cells.Cast<DataGridViewCell>().Any(cell => cell.ErrorText != "");

        public virtual GridControl GridControl
        {
            get => _Grid;
            set
            {
                _Grid = value;
                _Grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                _Grid.AllowUserToAddRows = false;
                _Grid.CellBeginEdit += (sender, e) => (_Grid.Rows[e.RowIndex].DataBoundItem as IEditableObject).BeginEdit();
                _Grid.CellValidating += Grid_CellValidating;
                _Grid.CellEndEdit += (sender, e) => _Grid[e.ColumnIndex, e.RowIndex].ErrorText = "";
            }
        }

        public DataRow GetDataRow(int rowHandle) => ((DataRowView)_Grid.Rows[rowHandle].DataBoundItem).Row;

        public void SetColumnError(GridColumn column, string errorText) => _Grid.CurrentRow.Cells[column.FieldName].ErrorText = errorText;

        public void PostEditor() => _Grid.EndEdit();

        public void UpdateCurrentRow()
        {
            if (!_Grid.IsCurrentCellInEditMode && IsRowValid(_Grid.CurrentRow.Index)) _Grid.BindingContext[_Grid.DataSource].EndCurrentEdit();
        }

        protected virtual void OnEditableChanged() => _Grid.ReadOnly = !OptionsBehavior.Editable;

        internal bool IsRowValid(int rowHandle)
        {
            ValidateRowEventArgs args = new ValidateRowEventArgs { RowHandle = rowHandle };
            ValidateRow?.Invoke(this, args);
            // A rejected row only raises InvalidRowException here, and ExceptionMode is ignored
            // with no message shown. DevExpress by default displays an error when a row fails
            // validation.
            if (!args.Valid) InvalidRowException?.Invoke(this, new InvalidRowExceptionEventArgs());
            return args.Valid;
        }

        private void Grid_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            if (Equals(e.FormattedValue, _Grid[e.ColumnIndex, e.RowIndex].FormattedValue)) return;
            BaseContainerValidateEditorEventArgs args = new BaseContainerValidateEditorEventArgs { Value = e.FormattedValue };
            ValidatingEditor?.Invoke(this, args);
            e.Cancel = !args.Valid;
            if (e.Cancel) _Grid[e.ColumnIndex, e.RowIndex].ErrorText = args.ErrorText;
        }
    }
}
