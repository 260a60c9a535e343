/*
 * Shows a list of images as a scrollable grid of 160×120 thumbnails with one selected cell. Add
 * scales each image to fit the cell, keeps its aspect ratio, stores the result on the WebImage and
 * recomputes columns, rows and vertical scroll range from the client width. Selection moves with
 * mouse clicks or arrow keys, and Space toggles a save flag that getSaveImages later filters on.
 * Enter or a double click opens an OriginalViewForm, which reads and changes this control's state
 * through the public getters and changeSelectedImage.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using WebImageLib;

namespace ThumbViewerControl
{
	public class ThumbViewer : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// The grid pitch is the thumbnail size plus padding, 170×130 pixels per cell.
		/// </summary>
		const int thumbWidth = 160;
		const int thumbHeight = 120;
		const int paddingWidth = 10;
		const int paddingHeight = 10;
		
		int cols;		// コントロールに表示するWebImageの列数
		int rows;		// 同、行数
		/// <summary>
		/// It is -1 while nothing is selected.
		/// </summary>
		int selectedIndex;		// Enter を押すとオリジナル画像のビューアを開くことを想定し
					// 現在選択している画像WebImageのWebImageListでのインデックス
		private System.ComponentModel.Container components = null;		
		
		/// <summary>
		/// The position of an image in this list is its grid index, filled row by row.
		/// </summary>
		ArrayList aryWebImage = new ArrayList();		// コントロールに表示するWebImageのリスト
		
		Pen framePen = new Pen(Color.Black, 2);
		Pen frameSelectedPen = new Pen(Color.Blue, 2);

		
		public ThumbViewer()
		{
			InitializeComponent();
			// ResizeRedraw repaints the whole control on resize, and DoubleBuffer draws off-screen
			// to reduce flicker.
			SetStyle(ControlStyles.ResizeRedraw, true);
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);
			selectedIndex = -1;
			
			updateRowsCols();
		}
		
		private void updateRowsCols()
		{
			// With no width yet, cols and rows are left unchanged.
			if (ClientSize.Width <= 0) return ;
			// Padding is added to the width because the last column needs no gap after it. A width
			// of 520 gives 530/170 = 3 columns, which use 500 pixels, while 4 would need 670.
			cols = (ClientSize.Width + paddingWidth) / (thumbWidth + paddingWidth);
			if (cols == 0) cols = 1;
			// This is a ceiling division: 7 images in 3 columns give 2 + 1 = 3 rows.
			rows = aryWebImage.Count / cols;
			if (aryWebImage.Count % cols > 0) rows++;
			int height = (thumbHeight + paddingHeight) * rows;
			
			// A width of 0 allows vertical scrolling only.
			AutoScrollMinSize = new Size(0, height);
		}
		
		public void Add(WebImageLib.WebImage webImage)
		{
			Image binaryImage = webImage.getImage();
			
			Bitmap thumbBitmap;
			// The longer side is scaled to the cell using integer math. For example, 640×480
			// becomes 160×120, 1000×400 becomes 160×64, and 300×600 becomes 60×120.
			if (binaryImage.Width > binaryImage.Height)
				thumbBitmap = new System.Drawing.Bitmap(binaryImage, thumbWidth, thumbWidth * binaryImage.Height / binaryImage.Width);
			else
				thumbBitmap = new System.Drawing.Bitmap(binaryImage, thumbHeight * binaryImage.Width / binaryImage.Height, thumbHeight);
			webImage.setThumbBitmap(thumbBitmap);
			
			aryWebImage.Add(webImage);
			
			updateRowsCols();
			// Only the new cell is painted right away instead of the whole control.
			using (Graphics g = CreateGraphics()) drawOne(g, aryWebImage.Count - 1);
		}
		
		public void drawOne(Graphics g, int index)
		{
			// For index 7 with 3 columns, c is 1 and r is 2, giving x = 170 and y = 260 plus
			// AutoScrollPosition.Y, which is negative when scrolled down.
			int c = index % cols;
			int r = index / cols;
			
			Image image = ((WebImageLib.WebImage)aryWebImage[index]).getThumbBitmap();
			int x = (thumbWidth + paddingWidth) * c;
			int y = (thumbHeight + paddingHeight) * r + AutoScrollPosition.Y;
			
			if (((WebImageLib.WebImage)aryWebImage[index]).isSavePic())
			{
				g.FillRectangle(Brushes.Pink, x, y, thumbWidth, thumbHeight);
			}
			drawImageCenter(g, image, x, y, thumbWidth, thumbHeight);
			Pen pen = (selectedIndex==index) ? frameSelectedPen : framePen;
			g.DrawRectangle(pen, x, y, thumbWidth, thumbHeight);
		}
		
		private void drawImageCenter(Graphics g, System.Drawing.Image image, int x, int y, int w, int h)
		{
			// The smaller of the two ratios makes the image fit and stay centred. A 160×64
			// thumbnail in a 160×120 cell keeps ratio 1 and is drawn 28 pixels down.
			float rWidth = (float)w / image.Width;
			float rHeight = (float)h / image.Height;
			float ratio = System.Math.Min(rWidth, rHeight);
			
			rWidth = image.Width * ratio;
			rHeight = image.Height * ratio;
			
			g.DrawImage(image, x + (w -rWidth)/ 2, y + (h - rHeight)/2, rWidth, rHeight);
		}		
		
		
		public void changeSelectedImage(int newSelectedIndex)
		{
			// 現在選択されている画像を元の状態に戻して、
			// 新しい画像の選択状態を表示する
			Graphics g = CreateGraphics();
			// These immediate draws still see the old selectedIndex. The paint queued by
			// Invalidate runs after the field below is updated, so that pass puts the blue frame
			// on the new cell.
			if (selectedIndex != -1) drawOne(g, selectedIndex);
			drawOne(g, newSelectedIndex);
			g.Dispose();
			Invalidate();

			selectedIndex = newSelectedIndex;		
		}

		public void openOriginalViewForm()
		{
			if (selectedIndex < 0) return;
			// The form is shown modelessly, so several can be open at once.
			OriginalViewForm viewer = new OriginalViewForm(this);
			viewer.drawImage(selectedIndex);
			viewer.Show();
		}
		
		public WebImageLib.WebImage[] getSaveImages()
		{
			ArrayList aryFiltered = new ArrayList();

			foreach (WebImageLib.WebImage webImage in aryWebImage)
				if (webImage.isSavePic()) aryFiltered.Add(webImage);

			return (WebImageLib.WebImage[])aryFiltered.ToArray(typeof(WebImageLib.WebImage));
		}		

		public int getSelectedIndex() {return selectedIndex;}
		public int getRows() {return rows;}
		public int getCols() {return cols;}
		public int getThumbWidth() {return thumbWidth;}
		public int getThumbHeight() {return thumbHeight;}
		/// <summary>
		/// Each call builds a new array from the list.
		/// </summary>
		public WebImageLib.WebImage[] getWebImage() {return (WebImageLib.WebImage[])aryWebImage.ToArray(typeof(WebImageLib.WebImage));}
		
		protected override void OnPaint(PaintEventArgs e) 
		{
			int height = thumbHeight + paddingHeight;
			// Only rows that meet the clip rectangle are drawn. With no scrolling and a clip from
			// y 100 to y 300, r1 is 0 and r2 is 300/130 + 1 = 3. The +1 covers a partly visible
			// last row.
			int r1 = (-AutoScrollPosition.Y + e.ClipRectangle.Y) / height;
			int r2 = (-AutoScrollPosition.Y + e.ClipRectangle.Y + e.ClipRectangle.Height) / height + 1;
			
			for (int i = r1 * cols; i < Math.Min(r2 * cols, aryWebImage.Count); i++)
				drawOne(e.Graphics, i);
		}
		
		protected override void OnResize(EventArgs e) 
		{
			base.OnResize(e);
			// The column count can change with the width, so the grid is recomputed and fully
			// repainted.
			updateRowsCols();
			Invalidate();
		}
		
		protected override void OnMouseDown(MouseEventArgs e) 
		{
			base.OnMouseDown(e);
			int index = getSelectedIndex(e);
			if (index < 0) return;
			
			// A double click first selects the cell under the pointer and then opens the viewer
			// for it.
			if (index != selectedIndex) changeSelectedImage(index);
			if (e.Clicks == 2) openOriginalViewForm();
		}

		protected override void OnKeyDown(KeyEventArgs e) 
		{
			base.OnKeyDown(e);
			
			WebImageLib.WebImage[] aryWebImage = (WebImageLib.WebImage[]) this.aryWebImage.ToArray(typeof(WebImageLib.WebImage));					
			
			if (e.KeyCode == Keys.Enter) openOriginalViewForm();			
			else if (e.KeyCode == Keys.Right) 
			{
				// From -1 this selects index 0. Right also wraps onto the next row.
				if (selectedIndex < aryWebImage.Length - 1)
					changeSelectedImage(selectedIndex + 1);				
			}
			else if (e.KeyCode == Keys.Left) 
			{
				// Left stops at column 0 and does not wrap. When nothing is selected, -1 % cols is
				// -1, so nothing happens.
				int c = selectedIndex % cols;
				if (c > 0)
					changeSelectedImage(selectedIndex - 1);
			}
			else if (e.KeyCode == Keys.Up) 
			{
				int r = selectedIndex / cols;
				if (r > 0)
					changeSelectedImage(selectedIndex - cols);
			}
			else if (e.KeyCode == Keys.Down) 
			{
				int r = selectedIndex / cols;
				if ((r < rows) && (selectedIndex + cols) < aryWebImage.Length)
					changeSelectedImage(selectedIndex + cols);
			}
			else if (e.KeyCode == Keys.Space && selectedIndex >= 0) 
			{
				aryWebImage[selectedIndex].toggleSavePic();
				changeSelectedImage(selectedIndex);
			}					
		}
		
		/// <summary>
		/// Arrow keys are normally used for focus navigation. Returning true sends them to
		/// OnKeyDown instead.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData) {
				case Keys.Right:
				case Keys.Left:
				case Keys.Up:
				case Keys.Down:
					return true;
				default:
					return base.IsInputKey(keyData);				
			}
		}
		
		private int getSelectedIndex(MouseEventArgs e)
		{
			// Each gap counts toward the cell to its left or above. With 3 columns and no
			// scrolling, a click at (350, 140) gives c = 2 and r = 1, so index 5.
			int c = e.X / (thumbWidth + paddingWidth);
			int r = (e.Y - AutoScrollPosition.Y) / (thumbHeight + paddingHeight);
			
			int index = r * cols + c;
			// A click below the last image, or right of the last column, gives -1, which
			// OnMouseDown ignores.
			if (c >= cols || index > aryWebImage.Count - 1) index = -1;
			return index;
		}
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		private void InitializeComponent()
		{
			// 
			// ThumbViewer
			// 
			this.Name = "ThumbViewer";
		}		
		#endregion
	}
}
