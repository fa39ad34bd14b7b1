/*
 * xUnit tests that drive PDAMachineForm through its toolbar buttons and grid, checking button
 * states, shown rows, error texts and the XML files under Data. xUnit builds a new instance per
 * test, so each test opens its own form, and Dispose restores every data file to its contents from
 * before the test. Answer replies to modal dialogs opened during an action and returns how many it
 * answered, which tests use to count prompts.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Torvoza.Wms.Tests
{
    public class PDAMachineFormTests : IDisposable
    {
        /// <summary>
        /// Files are sorted by path so indexes stay fixed. Tests change access rights through
        /// _Files[0] and check saves through _Files[1].
        /// </summary>
        private static readonly string[] _Files = Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data")).OrderBy(file => file).ToArray();
        private readonly string[] _Stored = _Files.Select(File.ReadAllText).ToArray();
        private PDAMachineForm _Form;
        private DataGridView _Grid;

        public PDAMachineFormTests() => Open();

        public void Dispose()
        {
            _Form.Dispose();
            for (int i = 0; i < _Files.Length; i++)
                File.WriteAllText(_Files[i], _Stored[i]);
        }

        private void Open()
        {
            _Form = new PDAMachineForm();
            _Form.Show();
            _Grid = _Form.Controls.OfType<DataGridView>().Single();
        }

        private int Answer(DialogResult answer, Action action)
        {
            int shown = 0;
            Timer timer = new Timer();
            // Windows Forms timer ticks are dispatched by the message loop, so they run while a
            // modal dialog opened by the action is waiting. Setting the dialog's result closes it,
            // and each form found is counted.
            timer.Tick += (sender, e) => Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToList().ForEach(box => { shown++; box.DialogResult = answer; });
            timer.Start();
            action();
            timer.Stop();
            return shown;
        }

        /// <summary>
        /// Only buttons are taken, so separators do not shift the indexes: 0 Edit, 1 Save, 2 Undo,
        /// 3 Exit.
        /// </summary>
        private ToolStripItem[] Items() => _Form.Controls.OfType<ToolStrip>().First().Items.OfType<ToolStripButton>().ToArray();

        private int Click(int item, DialogResult answer = DialogResult.OK) => Answer(answer, Items()[item].PerformClick);

        private string Enabled() => string.Concat(Items().Select(item => item.Enabled ? 1 : 0));

        private int Type(int row, int column, string text)
        {
            _Grid.CurrentCell = _Grid[column, row];
            _Grid.BeginEdit(true);
            _Grid.EditingControl.Text = text;
            // Moving to the other column of the same row (1 - column) ends the edit and triggers
            // the grid's cell validation.
            return Answer(DialogResult.OK, () => _Grid.CurrentCell = _Grid[1 - column, row]);
        }

        private string Rows() => string.Join(" ", _Grid.Rows.Cast<DataGridViewRow>().Select(row => row.Cells[0].Value + "/" + row.Cells[1].Value));

        [Fact]
        public void OpenShowsStoredMachinesReadOnly()
        {
            Assert.Equal("PDA01/收货机 PDA02/拣货机", Rows());
            Assert.Equal("机器号名称", _Grid.Columns[0].HeaderText + _Grid.Columns[1].HeaderText);
            Assert.Equal("编辑(&E)保存(&S)撤消(&U)退出(&X)", string.Concat(Items().Select(item => item.Text)));
            Assert.Equal("1001", Enabled());
            Assert.True(_Grid.ReadOnly);
        }

        [Fact]
        public void EditAddsBlankRowAndDeletesAfterConfirmation()
        {
            Click(0);
            Assert.Equal("0111", Enabled());
            Assert.False(_Grid.ReadOnly);
            // BindingFlags 36 is Instance plus NonPublic. This reaches the protected key handler,
            // so Delete goes through the grid's own deletion path.
            Action delete = () => typeof(DataGridView).GetMethod("ProcessDataGridViewKey", (System.Reflection.BindingFlags)36).Invoke(_Grid, new object[] { new KeyEventArgs(Keys.Delete) });
            Assert.Equal(1, Answer(DialogResult.No, delete));
            Assert.Equal(1, Answer(DialogResult.Yes, delete));
            Assert.Equal("PDA02/拣货机 /", Rows());
        }

        [Fact]
        public void WithheldRightKeepsItemDisabled()
        {
            _Form.Dispose();
            File.WriteAllText(_Files[0], _Stored[0].Replace("Undo", "Exit"));
            Open();
            Click(0);
            Assert.Equal("0101", Enabled());
        }

        [Fact]
        public void ExitClosesForm()
        {
            Click(3);
            Assert.True(_Form.IsDisposed);
        }

        [Fact]
        public void DuplicateMachineIdKeepsErrorAndSaveStoresNothing()
        {
            Click(0);
            // Row 2 is the blank row appended after the two stored machines.
            Assert.Equal(1, Type(2, 0, "PDA02"));
            Assert.Equal("此机器号已存在", _Grid[0, 2].ErrorText);
            Click(1);
            Assert.Equal(_Stored[1], File.ReadAllText(_Files[1]));
        }

        [Fact]
        public void TooLongValueRefusesRow()
        {
            Click(0);
            Type(0, 1, new string('x', 51));
            _Grid.CurrentCell = _Grid[0, 1];
            Assert.Equal(0, _Grid.CurrentCell.RowIndex);
            Assert.NotEqual("", _Grid[1, 0].ErrorText);
        }

        [Fact]
        public void SaveStoresChangesAndDropsRowsWithoutMachineId()
        {
            Click(0);
            Type(0, 1, "改");
            Type(2, 0, "PDA03");
            Type(2, 1, "三");
            // Typing into row 2 made row 3 appear, so row 3 holds a name without a machine ID.
            Type(3, 1, "无号");
            Assert.Equal(1, Click(1));
            Assert.True(_Grid.ReadOnly);
            _Form.Dispose();
            Open();
            Assert.Equal("PDA01/改 PDA02/拣货机 PDA03/三", Rows());
        }

        [Fact]
        public void SaveRefusesMachineWithoutName()
        {
            Click(0);
            Type(2, 0, "PDA03");
            Assert.Equal(1, Click(1));
            Assert.Equal(_Stored[1], File.ReadAllText(_Files[1]));
        }

        [Fact]
        public void UndoAsksThenDropsChanges()
        {
            Click(0);
            Type(0, 1, "改");
            Assert.Equal(1, Click(2, DialogResult.No));
            Assert.StartsWith("PDA01/改 ", Rows());
            Assert.Equal(1, Click(2, DialogResult.Yes));
            Assert.True(_Grid.ReadOnly);
            Assert.Equal("PDA01/收货机 PDA02/拣货机", Rows());
        }
    }
}
