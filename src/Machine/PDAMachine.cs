/*
 * Keeps a grid of PDA machine records, each with a MachineID and a Name, loaded from the
 * "PDAMachine" table and saved back through the table's DataSet. On load the toolbar is built
 * before the data is bound, because every change of edit state also updates the toolbar. Edit
 * makes the grid editable. Save commits the open editor, removes rows with no ID, stops on rows
 * with no name, then saves and accepts all changes. Undo rejects every change made since the last
 * accept, and the editor and row validation handlers reject duplicate machine IDs and rows that
 * fail the BusinessCommon row check.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Layout;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTab;
using Torvoza.Controls;
using Torvoza.Core;
using Torvoza.Eip;
using Torvoza.Fgs.Agent;
using Torvoza.Common;

namespace Torvoza.Wms
{
    /// <summary>
    /// PDA机器号编辑窗体【PDAMachineForm】
    /// </summary>
    public class PDAMachineForm : FormBill
    {
        #region 界面控件及全局变量

        /// <summary>
        /// Grid whose DataSource is the DataTable returned by GetGridData; Save, Undo and the
        /// duplicate check all cast DataSource back to that table.
        /// </summary>
        private DevGridControl dvMachine;
        private DevGridView gvMachine;
        /// <summary>
        /// Stays null until ToolbarSetting runs, so SetControlStatus must not be called before it.
        /// </summary>
        private ToolbarManager _BarManager = null;

        /// <summary>
        /// 必须的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #endregion
        #region 构造函数

        public PDAMachineForm()
        {
            //
            // Windows 窗体设计器支持所必需的
            //
            InitializeComponent();
        }

        #endregion

        #region 工具栏区域

        /// <summary>
        /// 工具栏初始化设置
        /// </summary>
        private void ToolbarSetting()
        {
            _BarManager = new ToolbarManager(barNavigation, imageList1, barStatus);

            // Access rights are applied under the "PDAMachine" key before the toolbar items are
            // initialised.
            AccessRightManager.SetAccessRight(_BarManager, "PDAMachine");

            _BarManager.InitToolbar(
                new ToolbarItems[] { ToolbarItems.Edit, ToolbarItems.Save, ToolbarItems.Undo, ToolbarItems.Exit },
                new ToolbarItems[] { ToolbarItems.Save, ToolbarItems.Exit });

            //注册工具栏事件
            _BarManager.GetBarItem(ToolbarItems.Save).ItemClick += new ItemClickEventHandler(ToolbarSave_Click);
            _BarManager.GetBarItem(ToolbarItems.Undo).ItemClick += new ItemClickEventHandler(ToolbarCancel_Click);
            _BarManager.GetBarItem(ToolbarItems.Exit).ItemClick += new ItemClickEventHandler(ToolbarExit_Click);

            _BarManager.GetBarItem(ToolbarItems.Edit).ItemClick += new ItemClickEventHandler(ToolbarEdit_Click);
            _BarManager.GetBarItem(ToolbarItems.Edit).Caption = LanguageManager.GetLanguage("", "", "编辑(&E)");
            _BarManager.GetBarItem(ToolbarItems.Edit).Glyph = imageList1.Images["Modify"];
        }

        /// <summary>
        /// 撤消编辑工具按钮被单击时触发的事件。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToolbarCancel_Click(object sender, ItemClickEventArgs e)
        {
            // Button2 (No) is the default, so pressing Enter keeps the edits.
            if (XtraMessageBox.Show("数据未保存，是否撤消？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
            {
                SetControlStatus(EditStatus.Browser);
                ((DataTable)dvMachine.DataSource).RejectChanges();
            }
        }

        /// <summary>
        /// 保存编辑工具按钮被单击时触发的事件。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToolbarSave_Click(object sender, ItemClickEventArgs e)
        {
            // PostEditor pushes the value still in an open cell editor into the row, and
            // UpdateCurrentRow then runs ValidateRow on the focused row; without these two calls
            // the last typed value could be left out of the save.
            gvMachine.PostEditor();
            gvMachine.UpdateCurrentRow();
            if (gvMachine.HasColumnErrors) return;
            DataTable dtData = (DataTable)dvMachine.DataSource;
            DataSet dsData = null;
            DataRow dataRow = null;
            if (dtData != null)
            {
                // Walks backwards because Delete on a newly added row removes it from Rows at
                // once; for example, deleting the blank row at index 2 of three still leaves index
                // 1 next and valid.
                for (int i = dtData.Rows.Count - 1; i >= 0; i--)
                {
                    dataRow = dtData.Rows[i];
                    if (dataRow.RowState == DataRowState.Deleted || dataRow.RowState == DataRowState.Detached)
                    {
                        continue;
                    }

                    //根据不同的情况，选择删除该数据还是不保存改数据，或者是给出错误提示。
                    string sMachineID = ConvertService.ConvertToString(dataRow["MachineID"]);
                    string sName = ConvertService.ConvertToString(dataRow["Name"]);

                    // A row without an ID is treated as empty and dropped; a row that already
                    // existed is only marked Deleted, so saving removes it from the store.
                    if (string.IsNullOrEmpty(sMachineID))
                    {
                        dataRow.Delete();
                    }
                    // Stops the whole save on the first named-ID row without a name; rows deleted
                    // earlier in the loop stay deleted in the table until Undo rejects the
                    // changes.
                    if (!string.IsNullOrEmpty(sMachineID) && string.IsNullOrEmpty(sName))
                    {
                        BusinessCommon.ShowMessage(LanguageManager.GetLanguage("", "", "请输入名称！"), "");
                        return;

                    }
                }

                if (dsData == null)
                {
                    // Saves the DataSet that owns the bound table, so every table in that set goes
                    // to SaveDataSet together.
                    dsData = dtData.DataSet;
                }
                else
                {
                    dsData.Tables.Add(dtData);
                }
            }

            if (dsData != null)
            {
                Generic.SaveDataSet(dsData);
                //提示消息
                XtraMessageBox.Show(LanguageManager.GetLanguage("", "SaveSucceed", "保存成功！"), "", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }

            // Accepting after the save marks every row Unchanged, so the next save sends only new
            // edits and a later Undo rolls back only to this point.
            dsData.AcceptChanges();

            CurrentEditStatus = EditStatus.Browser;
            SetControlStatus(CurrentEditStatus);
        }


        /// <summary>
        /// 退出工具按钮被单击时触发的事件。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToolbarExit_Click(object sender, ItemClickEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 编辑工具按钮被单击时触发的事件。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToolbarEdit_Click(object sender, ItemClickEventArgs e)
        {
            SetControlStatus(EditStatus.Edit);
        }

        #endregion

        #region 函数区域

        private void GetGridData()
        {
            DataTable dt = Generic.GetTableData("PDAMachine");
            dvMachine.DataSource = dt;
            // Setting DataSource above has already raised DataSourceChanged, which sets the column
            // captions before the grid is put into browse mode.
            GenericCommon.RemoveDataTableKey(dt);
            SetControlStatus(EditStatus.Browser);
        }

        /// <summary>
        /// 设置编辑状态
        /// </summary>
        /// <param name="currentEditStatus"></param>
        private void SetControlStatus(EditStatus currentEditStatus)
        {
            // Only Browser, Edit and New change Editable; any other status leaves it as it is but
            // is still passed to the toolbar.
            switch (currentEditStatus)
            {
                case EditStatus.Browser:
                    gvMachine.OptionsBehavior.Editable = false; 
                    break;
                case EditStatus.Edit:
                case EditStatus.New:
                    gvMachine.OptionsBehavior.Editable = true;
                    break;
            }

            _BarManager.SetBarItemStatus(currentEditStatus);
        }

        #endregion


        private void PDAMachineForm_Load(object sender, EventArgs e)
        {
            ToolbarSetting();
            GetGridData();
        }

        private void gvMachine_ValidatingEditor(object sender, BaseContainerValidateEditorEventArgs e)
        {
            // Checks only edits to the MachineID column; Name edits pass through.
            if (gvMachine.FocusedColumn.FieldName == "MachineID")
            {

                string value = ConvertService.ConvertToString(e.Value);

                DataTable dt = (DataTable)dvMachine.DataSource;
                // Single quotes are doubled so the value can't break the filter expression; for
                // example O'Neil becomes MachineID ='O''Neil'. Select with only a filter returns
                // current rows, so rows marked Deleted are not counted as duplicates.
                DataRow[] dr=dt.Select("MachineID ='"+(value ?? string.Empty).Replace("'", "''")+"'");
                if (dr.Length > 0)
                {
                    XtraMessageBox.Show(LanguageManager.GetLanguage("", "", "此机器号已存在！"), "", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // An invalid value keeps the cell editor open and shows ErrorText on the cell.
                    e.Valid = false;
                    e.ErrorText = "此机器号已存在";
                }
            }
        }

        private void dvMachine_DataSourceChanged(object sender, EventArgs e)
        {
            // Runs on every rebinding, so the captions are set again whenever the data is
            // reloaded.
            LanguageManager.GridViewSetCaption(gvMachine, "", new string[] { "MachineID", "Name" }
                , new string[] { "机器号", "名称" });
        }

        private void gvMachine_InvalidRowException(object sender, InvalidRowExceptionEventArgs e)
        {
            // Stops the grid from showing its own error dialog when ValidateRow fails; the row's
            // edits are kept for the user to correct.
            e.ExceptionMode = ExceptionMode.NoAction;
        }

        private void gvMachine_ValidateRow(object sender, ValidateRowEventArgs e)
        {
            // Called for each row being committed, including the UpdateCurrentRow call in Save.
            e.Valid = BusinessCommon.CheckMaxLengthGridView(gvMachine, e.RowHandle);
        }

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// Creates the grid and its view, turns on adding and deleting rows with a delete prompt,
        /// and wires the load, data-source and validation handlers. The BeginInit and EndInit calls
        /// batch these property changes so that each control applies them together.
        /// </summary>
        private void InitializeComponent()
        {
            this.dvMachine = new DevGridControl();
            this.gvMachine = new DevGridView();
            ((System.ComponentModel.ISupportInitialize)(this.popupMenuContext)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dvMachine)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvMachine)).BeginInit();
            this.SuspendLayout();
            // 
            // dvMachine
            // 
            this.dvMachine.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dvMachine.Location = new System.Drawing.Point(0, 31);
            this.dvMachine.MainView = this.gvMachine;
            this.dvMachine.Name = "dvMachine";
            this.dvMachine.Size = new System.Drawing.Size(632, 327);
            this.dvMachine.TabIndex = 4;
            this.dvMachine.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gvMachine});
            this.dvMachine.DataSourceChanged += new System.EventHandler(this.dvMachine_DataSourceChanged);
            // 
            // gvMachine
            // 
            this.gvMachine.AllowAddRow = true;
            this.gvMachine.AllowDeleteRow = true;
            this.gvMachine.AllowSetEditColumnColor = true;
            this.gvMachine.GridControl = this.dvMachine;
            this.gvMachine.Name = "gvMachine";
            this.gvMachine.OptionsNavigation.EnterMoveNextColumn = true;
            this.gvMachine.OptionsSelection.InvertSelection = true;
            this.gvMachine.OptionsView.ShowFooter = true;
            this.gvMachine.OptionsView.ShowGroupPanel = false;
            this.gvMachine.ShowDeleteMessage = true;
            this.gvMachine.InvalidRowException += new DevExpress.XtraGrid.Views.Base.InvalidRowExceptionEventHandler(this.gvMachine_InvalidRowException);
            this.gvMachine.ValidateRow += new DevExpress.XtraGrid.Views.Base.ValidateRowEventHandler(this.gvMachine_ValidateRow);
            this.gvMachine.ValidatingEditor += new DevExpress.XtraEditors.Controls.BaseContainerValidateEditorEventHandler(this.gvMachine_ValidatingEditor);
            // 
            // PDAMachineForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(632, 385);
            this.Controls.Add(this.dvMachine);
            this.Name = "PDAMachineForm";
            this.Text = "PDA档案";
            this.Load += new System.EventHandler(this.PDAMachineForm_Load);
            this.Controls.SetChildIndex(this.dvMachine, 0);
            ((System.ComponentModel.ISupportInitialize)(this.popupMenuContext)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dvMachine)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvMachine)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
