/*
 * Draws whole-number percentages in grid cells as a progress bar with a percent label. The
 * column's template is the progress cell, which gives the image base class a shared 1x1 bitmap as
 * its formatted value and does its own drawing in Paint. The base paints the background and border
 * but not the image. Values of 1 or more get a gradient bar with a black label; zero or negative
 * values get only the label, colored by whether the row is current.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;


namespace MIROLIX.Helpers
{
	/// <summary>
	/// Column that displays its values as progress bar cells
	/// </summary>
	public class DataGridViewProgressColumn : DataGridViewImageColumn
	{
		//Constructor
		public DataGridViewProgressColumn()
		{
			// Each new row's cell is cloned from this template, so every cell in the column paints
			// as a progress bar.
			CellTemplate = new DataGridViewProgressCell();
		}
	}

	/// <summary>
	/// This cell is used as a template for progress bar cells
	/// </summary>
	class DataGridViewProgressCell : DataGridViewImageCell
	{
		static Image emptyImage;
		/// <summary>
		/// Builds the one bitmap that all progress cells share, so formatting a cell allocates
		/// nothing.
		/// </summary>
		static DataGridViewProgressCell()
		{
            //pre-allocate.
            emptyImage = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
		}
		public DataGridViewProgressCell()
			:base()
		{
            // Values are read back through Convert.ToInt32, so any numeric type is painted.
            this.ValueType = typeof(int);
		}

		/// <summary>
		/// Whatever the value, the formatted value is the shared bitmap, because the image cell
		/// expects an Image; the bar and label come from Paint.
		/// </summary>
		protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
		{
            return emptyImage;
		}

		protected override void Paint(Graphics g, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
		{
            // Any exception, such as Convert.ToInt32 failing on non-numeric text, is swallowed; a
            // failure before base.Paint leaves the cell unpainted for that pass.
            try
            {
                // A null value paints as 0%, with the label only.
                if (value == null)
                {
                    value = 0;
                }
                // Only paint if we have atleast 1 row
                if (DataGridView.Rows.Count == 0) return;
                // Fractional values are rounded, so 42.6 paints as 43%.
                int progress = Convert.ToInt32(value);
                float percentage = progress / 100.0f; // The float divisor keeps the division in float; an int division gives 0 for anything but 100%.
                Brush textColorBrush = new SolidBrush(cellStyle.ForeColor);
                Brush textProgress = new SolidBrush(Color.Black);
                LinearGradientMode barStyle = LinearGradientMode.Horizontal;
                // Masking out ContentForeground keeps the base from drawing the bitmap, while the
                // background, border and selection still paint.
                base.Paint(g, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts & ~DataGridViewPaintParts.ContentForeground);
                if (percentage > 0.0)
                {
                    // Leaves two pixels of padding on each side, so 50 in a 100-pixel cell gives
                    // 0.5 * 100 - 4 = 46 pixels.
                    int nWidth = Convert.ToInt32((percentage * cellBounds.Width - 4));
                    // A small percentage that works out to zero or less is widened to one pixel,
                    // so a nonzero value always shows a bar.
                    if (nWidth <= 0)
                    {
                        nWidth = 1;
                    }
                    using (LinearGradientBrush pBarBrush = new LinearGradientBrush(new Rectangle(cellBounds.X + 2, cellBounds.Y + 2, nWidth, cellBounds.Height - 4), Color.AliceBlue, Color.LightSteelBlue, barStyle))
                    {
                        g.FillRectangle(pBarBrush, cellBounds.X + 2, cellBounds.Y + 2, nWidth, cellBounds.Height - 4);
                    }
                    // The label over the bar is black whatever the style's ForeColor is.
                    g.DrawString(progress.ToString() + "%", cellStyle.Font, textProgress, cellBounds.X + 6, cellBounds.Y + 4);
                }
                else
                {
                    // With no progress, the current row's label uses the style's
                    // SelectionForeColor and every other row uses its ForeColor.
                    if ((DataGridView.CurrentRow != null) && (DataGridView.CurrentRow.Index == rowIndex))
                    {
                        using (SolidBrush pSelectedBrush = new SolidBrush(cellStyle.SelectionForeColor))
                        {
                            g.DrawString(progress.ToString() + "%", cellStyle.Font, pSelectedBrush, cellBounds.X + 6, cellBounds.Y + 4);
                        }
                    }
                    else
                    {
                        g.DrawString(progress.ToString() + "%", cellStyle.Font, textColorBrush, cellBounds.X + 6, cellBounds.Y + 4);
                    }
                }
                textColorBrush.Dispose();
                textProgress.Dispose();
            }
            catch { }
        }
	}
}
