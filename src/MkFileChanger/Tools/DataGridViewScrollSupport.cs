using System;
using System.Windows.Forms;

namespace WWFontEditor.UI.Tools
{
    /// <summary>
    /// DataGridView that can keep a vertical scroll bar shown while every row fits, and whose
    /// vertical scroll position can be read and restored in pixels.
    /// </summary>
    public class DataGridViewScrollSupport : DataGridView
    {
        /// <summary>
        /// Disabled bar shown in the place of the grid's own one while that one is hidden.
        /// </summary>
        private readonly VScrollBar m_PlaceHolderScrollbar = new VScrollBar();
        private bool m_AlwaysShowVerticalScrollbar;

        public DataGridViewScrollSupport()
        {
            this.m_PlaceHolderScrollbar.Enabled = false;
            this.m_PlaceHolderScrollbar.Visible = false;
            this.Controls.Add(this.m_PlaceHolderScrollbar);
            this.VerticalScrollBar.VisibleChanged += (sender, e) => this.UpdatePlaceHolderScrollbar();
        }

        public bool AlwaysShowVerticalScrollbar
        {
            get { return this.m_AlwaysShowVerticalScrollbar; }
            set
            {
                this.m_AlwaysShowVerticalScrollbar = value;
                this.UpdatePlaceHolderScrollbar();
            }
        }

        public int VerticalScrollbarOffset
        {
            get { return this.VerticalScrollingOffset; }
            set
            {
                if (this.Rows.Count == 0)
                    return;
                // The grid scrolls by whole rows, so the offset is that of the row it falls in.
                int rowIndex = 0;
                for (int rowEnd = this.Rows[0].Height; rowEnd <= value && rowIndex < this.Rows.Count - 1; rowEnd += this.Rows[rowIndex].Height)
                    rowIndex++;
                this.FirstDisplayedScrollingRowIndex = rowIndex;
                // Mono's grid ignores FirstDisplayedScrollingRowIndex and follows its scroll bar's
                // value instead, which it takes up again when resized.
                this.VerticalScrollBar.Value = Math.Min(value, this.VerticalScrollBar.Maximum);
                this.OnResize(EventArgs.Empty);
            }
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            this.UpdatePlaceHolderScrollbar();
        }

        private void UpdatePlaceHolderScrollbar()
        {
            int width = SystemInformation.VerticalScrollBarWidth;
            this.m_PlaceHolderScrollbar.SetBounds(this.ClientSize.Width - width, 0, width, this.ClientSize.Height);
            this.m_PlaceHolderScrollbar.Visible = this.m_AlwaysShowVerticalScrollbar && !this.VerticalScrollBar.Visible;
        }
    }
}
