/*
 * Shows one of the parent ThumbViewer's images at full size in a fixed-border window and lets the
 * user browse from it. The current position is not kept here: each key press reads the image list
 * and selected index from the parent and moves the parent's selection. Arrow keys step through the
 * same grid the thumbnails use, Space toggles the image's save flag, and Enter, Escape or a double
 * click close the window. Painting reads the parent's selection to decide whether to draw a pink
 * "Save" band over the picture.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ThumbViewerControl
{
	public class OriginalViewForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.PictureBox pictureBox1;

		private System.ComponentModel.Container components = null;

		private ThumbViewer parentViewer = null;

		public OriginalViewForm(ThumbViewer thumbViewer)
		{
			InitializeComponent();
			this.parentViewer = thumbViewer;			
		}

		protected override void Dispose(bool disposing)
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

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{ 
			this.pictureBox1 = new System.Windows.Forms.PictureBox(); 
			SuspendLayout();
			// 
			// pictureBox1
			// 
			this.pictureBox1.Anchor = AnchorStyles.Left|AnchorStyles.Top|AnchorStyles.Right|AnchorStyles.Bottom;
			this.pictureBox1.Enabled = false;
			this.pictureBox1.Location = new System.Drawing.Point(0, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(296, 268);
			this.pictureBox1.TabIndex = 0;
			this.pictureBox1.TabStop = false;
			//
			// OriginalViewForm
			//
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Controls.Add(this.pictureBox1);								
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.Name = "OriginalViewForm";
			this.Text = "OriginalViewForm";
			ResumeLayout(false);
		}
		#endregion
		
		public void drawImage(int index)
		{
			WebImageLib.WebImage[] aryWebImage = parentViewer.getWebImage();
			// An index outside the list leaves the window as it was.
			if (index < 0 || index >= aryWebImage.Length) return;
			Image image = aryWebImage[index].getImage();
			this.pictureBox1.Image = image;
			int ScreenHeight = Screen.GetBounds(this).Height;
			
			// Because the picture box is anchored on all four sides, these differences are the
			// window's border and title overhead and stay constant as the window resizes.
			int frameWidthDiff = Width - pictureBox1.Width;
			int frameHeightDiff = Height - pictureBox1.Height;
			
			// For example, with an 800×600 image, a width difference of 8 and a height difference
			// of 30, the window becomes 808×630. Only the height is capped, at the screen height.
			this.Width = image.Width + frameWidthDiff;
			if (image.Height + frameHeightDiff > ScreenHeight)
				this.Height = ScreenHeight;
			else
				this.Height = image.Height + frameHeightDiff;
			this.Text = String.Format("{0} - {1} ({2}×{3})", 
									   "NijiConn.", aryWebImage[index].getImageURL(),
									   image.Width, image.Height);
		}
		
		protected override void OnMouseDown(MouseEventArgs e) 
		{
			if (e.Clicks == 2) 
			{
				Dispose();
				Close();
			}
			base.OnMouseDown(e);
		}
	
		protected override void OnKeyDown(KeyEventArgs e) 
		{
			base.OnKeyDown(e);

			// The list and selection are read fresh on each key press, so the form follows any
			// change made in the parent.
			WebImageLib.WebImage[] aryWebImage = parentViewer.getWebImage();
			int selectedIndex = parentViewer.getSelectedIndex();
			
			if (e.KeyCode == Keys.Right) 
			{
				// Right needs a next image, so from index 3 of 5 images it moves to 4, and at
				// index 4 nothing happens.
				if (selectedIndex >= 0  && selectedIndex < aryWebImage.Length - 1)
				{
					// The image is drawn before the parent's selection changes, because OnPaint
					// reads that selection to place the save mark.
					drawImage(selectedIndex + 1);
					parentViewer.changeSelectedImage(selectedIndex + 1);
					Invalidate();
				}
			}
			else if (e.KeyCode == Keys.Left) 
			{
				if (selectedIndex > 0  && selectedIndex < aryWebImage.Length)
				{
					drawImage(selectedIndex - 1);
					parentViewer.changeSelectedImage(selectedIndex - 1);
					Invalidate();
				}
			}
			else if (e.KeyCode == Keys.Up) 
			{
				int cols = parentViewer.getCols();
				
				// With 4 columns, index 6 is in row 1, so Up moves to index 2. In row 0 nothing
				// happens.
				int r = selectedIndex / cols;
				if (r > 0)
				{
					drawImage(selectedIndex - cols);
					parentViewer.changeSelectedImage(selectedIndex - cols);
					Invalidate();
				}
			}
			else if (e.KeyCode == Keys.Down) 
			{
				int cols = parentViewer.getCols();
				int rows = parentViewer.getRows();
				
				int r = selectedIndex / cols;
				
				// With 4 columns and 9 images, Down from 6 would reach 10, which is past the end,
				// so the selection stays.
				if ((r < rows) && (selectedIndex + cols) < aryWebImage.Length)
				{
					drawImage(selectedIndex + cols);
					parentViewer.changeSelectedImage(selectedIndex + cols);
					Invalidate();
				}
			}
			else if (e.KeyCode == Keys.Space) 
			{
				aryWebImage[selectedIndex].toggleSavePic();
				// Reselecting the same index redraws the parent's thumbnail so its pink background
				// follows the toggled flag.
				parentViewer.changeSelectedImage(selectedIndex);
				Invalidate();
			}
			else if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
			{
				Dispose();
				Close();				
			}		
		}	
	
		/// <summary>
		/// The picture box is refreshed first so that the save band is drawn on top of the image
		/// and not erased by it.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e) 
		{
			base.OnPaint(e);
						
			// PcitureBoxを下地に再描画する。
			this.pictureBox1.Refresh();

			// 保存対象のイメージのとき、保存対象であることを示すマークを書き込む。
			WebImageLib.WebImage[] aryWebImage = parentViewer.getWebImage();
			int selectedIndex = parentViewer.getSelectedIndex();
			if (aryWebImage[selectedIndex].isSavePic())
			{
				Graphics g = this.pictureBox1.CreateGraphics();
				int x = 0;
				int y = 0;
				int w = aryWebImage[selectedIndex].getImage().Width;
				// The band spans the image width and is 22 pixels tall, enough for the 14-point
				// label.
				int h = 22;
				g.FillRectangle(Brushes.Pink, x, y, w, h);
				
				Font font = new Font("Ariel", 14);
				g.DrawString("Save", font, Brushes.Blue, x, y);
				font.Dispose();
				g.Dispose();
			}
		}
	}

}
