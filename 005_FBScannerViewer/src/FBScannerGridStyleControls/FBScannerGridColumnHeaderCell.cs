/*
 * Paints a DataGridView column header cell as usual, then adds up to two small line-drawn glyphs
 * in its bottom-right corner. Each glyph has its own flag. Setting a flag stores it and, once the
 * cell belongs to a grid, invalidates the cell so the next Paint call draws or drops the glyph.
 * Paint runs the base painting first and PaintAfter second, so the glyphs lie on top of the
 * background, text and borders.
 */
using System.Drawing;
using System.Windows.Forms;

namespace FBScannerGridStyleControls {
    public class FBScannerGridColumnHeaderCell : DataGridViewColumnHeaderCell {

        /// <summary>
        /// Backing fields that PaintAfter reads directly; both start false, so a new cell paints
        /// like a plain header cell.
        /// </summary>
        private bool m_bAutoFilterVisible;
        private bool m_bAutoFilterIsSet;

        public bool AutoFilterVisible {
            get { return m_bAutoFilterVisible; }
            // DataGridView is null until the cell belongs to a grid; a change made before then
            // is only stored, and the grid paints it once the cell is added. An unchanged value
            // returns early and causes no repaint.
            set {
                if (m_bAutoFilterVisible == value) {
                    return;
                }
                m_bAutoFilterVisible = value;
                DataGridView?.InvalidateCell(this);
            }
        }

        public bool AutoFilterIsSet {
            get { return m_bAutoFilterIsSet; }
            // Follows the same rules as AutoFilterVisible: a change is repainted only when the cell
            // belongs to a grid, and an equal value does nothing.
            set {
                if (m_bAutoFilterIsSet == value) {
                    return;
                }
                m_bAutoFilterIsSet = value;
                DataGridView?.InvalidateCell(this);
            }
        }

        /// <summary>
        /// Drawing order matters: calling PaintAfter before base.Paint would let the base
        /// background cover the glyphs.
        /// </summary>
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates dataGridViewElementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts) {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, dataGridViewElementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
            PaintAfter(graphics, clipBounds, cellBounds, rowIndex, dataGridViewElementState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
        }

        /// <summary>
        /// Coordinates are fixed offsets from the cell's bottom-right corner and are not scaled to
        /// the cell size. The two glyphs use separate columns (Right-10 to Right-6 and Right-15 to
        /// Right-13), so both can show at once without overlapping.
        /// </summary>
        protected void PaintAfter(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates dataGridViewElementState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts) {
            // Three rows narrowing from 5 to 3 to 1 pixels. With Right=100 and Bottom=30 they
            // cover x 90-94 at y 20, x 91-93 at y 21, and x 92 at y 21-22.
            if (m_bAutoFilterVisible) {
                Pen pen = new Pen(Color.Black);
                graphics.DrawLine(pen, cellBounds.Right - 10, cellBounds.Bottom - 10, cellBounds.Right - 6, cellBounds.Bottom - 10);
                graphics.DrawLine(pen, cellBounds.Right - 9, cellBounds.Bottom - 9, cellBounds.Right - 7, cellBounds.Bottom - 9);
                graphics.DrawLine(pen, cellBounds.Right - 8, cellBounds.Bottom - 8, cellBounds.Right - 8, cellBounds.Bottom - 9);
                pen.Dispose();
            }
            // Two stacked blocks, rows Bottom-14 to Bottom-8 and Bottom-6 to Bottom-4, with an
            // empty row at Bottom-7 between them.
            if (m_bAutoFilterIsSet) {
                Pen darkPen = new Pen(Color.FromArgb(0, 0, 0));
                Pen whitePen = new Pen(Color.FromArgb(255, 255, 255));
                Pen darkerGrayPen = new Pen(Color.FromArgb(227, 225, 219));
                graphics.DrawLine(darkerGrayPen, cellBounds.Right - 13, cellBounds.Bottom - 14, cellBounds.Right - 14, cellBounds.Bottom - 14);
                graphics.DrawLine(darkerGrayPen, cellBounds.Right - 15, cellBounds.Bottom - 9, cellBounds.Right - 15, cellBounds.Bottom - 8);
                graphics.DrawLine(whitePen, cellBounds.Right - 13, cellBounds.Bottom - 13, cellBounds.Right - 13, cellBounds.Bottom - 8);
                graphics.DrawLine(whitePen, cellBounds.Right - 14, cellBounds.Bottom - 9, cellBounds.Right - 14, cellBounds.Bottom - 8);
                // Later lines overwrite earlier pixels: this dark line repaints the gray pixel at
                // (Right-15, Bottom-9), and the next one repaints the gray pixel at (Right-14,
                // Bottom-14), so reordering the calls changes the shading.
                graphics.DrawLine(darkPen, cellBounds.Right - 15, cellBounds.Bottom - 14, cellBounds.Right - 15, cellBounds.Bottom - 9);
                graphics.DrawLine(darkPen, cellBounds.Right - 14, cellBounds.Bottom - 14, cellBounds.Right - 14, cellBounds.Bottom - 9);
                graphics.DrawLine(darkerGrayPen, cellBounds.Right - 13, cellBounds.Bottom - 6, cellBounds.Right - 13, cellBounds.Bottom - 5);
                graphics.DrawLine(darkerGrayPen, cellBounds.Right - 15, cellBounds.Bottom - 5, cellBounds.Right - 15, cellBounds.Bottom - 4);
                graphics.DrawLine(whitePen, cellBounds.Right - 14, cellBounds.Bottom - 5, cellBounds.Right - 14, cellBounds.Bottom - 4);
                graphics.DrawLine(whitePen, cellBounds.Right - 13, cellBounds.Bottom - 5, cellBounds.Right - 13, cellBounds.Bottom - 4);
                // Likewise this overwrites the gray pixel at (Right-15, Bottom-5), just as the
                // white line above already replaced the gray at (Right-13, Bottom-5).
                graphics.DrawLine(darkPen, cellBounds.Right - 15, cellBounds.Bottom - 6, cellBounds.Right - 15, cellBounds.Bottom - 5);
                graphics.DrawLine(darkPen, cellBounds.Right - 14, cellBounds.Bottom - 6, cellBounds.Right - 14, cellBounds.Bottom - 5);
                darkerGrayPen.Dispose();
                whitePen.Dispose();
                darkPen.Dispose();
            }
        }

    }

}
