/*
 * Drives the MkFilesChanger window through a subclass that finds controls by name, reads grid
 * columns and delivers file drops, checking the listed rows after opening, clicking buttons,
 * typing a table offset and dropping a file. Show and Application.DoEvents come before each check
 * so that pending window messages are handled.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MkFileChanger.Domain;
using Xunit;

namespace MkFileChanger.Tests
{
    public class MkFilesChangerTests
    {
        /// <summary>
        /// The window, with a way to drop files on it as the desktop does.
        /// </summary>
        private class Window : MkFilesChanger
        {
            public Window(string filename)
                : base(filename)
            {
            }

            public T Get<T>(string name) where T : Control
            {
                // Find searches child controls at every depth; Single fails when the name matches
                // no control or more than one.
                return (T)this.Controls.Find(name, true).Single();
            }

            public object[] Column(int index)
            {
                // Returns one grid column's values, top row first; column 1 holds names, 2 types
                // and 3 sizes.
                return this.Get<DataGridView>("dgrvFilessList").Rows.Cast<DataGridViewRow>().Select(x => x.Cells[index].Value).ToArray();
            }

            public void Drop(params string[] files)
            {
                DataObject data = new DataObject(DataFormats.FileDrop, files);
                // Calls the form's drop handler directly with a file-drop DataObject, as a drop
                // from the desktop would deliver it.
                this.OnDragDrop(new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
            }
        }

        [Fact]
        public void OpenedOnFile_ListsRows_AndUpdateShowsNewSizes()
        {
            GameExe exe = GameExe.CreateWithTables();
            using (Window window = new Window(exe.FileName))
            {
                window.Show();
                Application.DoEvents();
                Assert.Equal(new object[] { "A.DAT", "B.DAT" }, window.Column(1));
                Assert.Equal(new object[] { 1, 1 }, window.Column(3));

                window.Get<Button>("btnUpdateSizes").PerformClick();

                // A.DAT takes the 500 bytes of the file beside the executable; B.DAT has no file
                // and keeps 1.
                Assert.Equal(new object[] { 500, 1 }, window.Column(3));
            }
        }

        [Fact]
        public void UpdateSizes_KeepsTheCurrentRowAndScrollPosition()
        {
            GameExe exe = new GameExe();
            exe.AddTable(ProgramConstants.OFFSET_AUDIO, MkFileType.Audio, Enumerable.Range(0, 40).Select(x => x + ".DAT").ToArray());
            using (Window window = new Window(exe.Save()))
            {
                window.Show();
                Application.DoEvents();
                DataGridView grid = window.Get<DataGridView>("dgrvFilessList");
                // Making row 30 of 40 current scrolls the grid, so the row under the headers is
                // past 0.
                grid.CurrentCell = grid.Rows[30].Cells[1];
                Application.DoEvents();
                int firstShownRow = grid.HitTest(5, grid.ColumnHeadersHeight + 5).RowIndex;
                Assert.True(firstShownRow > 0);

                // The second update starts from the position the first one restored, and must keep
                // both again.
                for (int i = 0; i < 2; i++)
                {
                    window.Get<Button>("btnUpdateSizes").PerformClick();
                    Application.DoEvents();
                    Assert.Equal(30, grid.CurrentCell.RowIndex);
                    Assert.Equal(firstShownRow, grid.HitTest(5, grid.ColumnHeadersHeight + 5).RowIndex);
                }
            }
        }

        [Fact]
        public void ReadData_UsesTheTypedOffsets()
        {
            GameExe exe = GameExe.CreateWithTables();
            using (Window window = new Window(exe.FileName))
            {
                window.Show();
                Application.DoEvents();

                // The box takes the offset as hex digits without a 0x prefix.
                window.Get<ComboBox>("cmbFilesDataOffs").Text = ProgramConstants.OFFSET_GRAPH.ToString("X");
                window.Get<Button>("btnReadData").PerformClick();

                Assert.Equal(new object[] { "G.IMG" }, window.Column(1));
                Assert.Equal(new object[] { "Graphics" }, window.Column(2));

                // At offset 0 no table is read, and the graphics row must not stay in the grid.
                window.Get<ComboBox>("cmbFilesDataOffs").Text = "0";
                window.Get<Button>("btnReadData").PerformClick();

                Assert.Empty(window.Column(1));
            }
        }

        [Fact]
        public void DroppedExecutable_IsRead()
        {
            GameExe exe = GameExe.CreateWithTables();
            // Opened without a file, so only the drop can set the path box and read the table.
            using (Window window = new Window(null))
            {
                window.Show();
                Application.DoEvents();

                window.Drop(exe.FileName);

                Assert.Equal(exe.FileName, window.Get<TextBox>("txtFile").Text);
                Assert.Equal(new object[] { "A.DAT", "B.DAT" }, window.Column(1));
            }
        }
    }
}
