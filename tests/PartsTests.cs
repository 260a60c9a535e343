/*
 * Tests the program's parts outside the main window: extracting picture links from a thread file,
 * the thumbnail grid's scaling, keyboard and mouse selection and marking, and the full-size viewer
 * it opens. Link extraction runs on a Shift_JIS file written to a temporary path and passed as a
 * file URI. The grid tests put a ThumbViewer sized for exactly three columns on a plain form. They
 * add blank bitmaps of chosen sizes and send key presses and clicks straight to the controls'
 * handlers.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ThumbViewerControl;
using WebImageLib;
using WIS2ch;
using Xunit;

namespace NijiView.Tests
{
    public class PartsTests
    {
        private static string[] ListLinks(string page)
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(file, Encoding.GetEncoding("Shift_JIS").GetBytes(page));
                // A file URI lets the reader fetch the page by address without any server.
                return new ImagesFrom2ch().getImageUrlList(new System.Uri(file).AbsoluteUri);
            }
            finally
            {
                // Deleted in finally even when the reader throws.
                File.Delete(file);
            }
        }

        [Fact]
        public void LinkListGivesThePictureLinksAsHttpAddressesLastFirst()
        {
            Assert.Equal(new[] { "http://c.example/up/two.PNG", "http://a.example/one.jpg" },
                ListLinks("名無しさん<>sage<>2008/08/04<> 絵です ttp://a.example/one.jpg <br> 案内 http://b.example/index.html <br> http://c.example/up/two.PNG <>スレ\n"));
            // A body whose only link is not a picture gives an empty array.
            Assert.Empty(ListLinks("名無しさん<><>2008/08/05<> 案内 http://b.example/index.html <>\n"));
        }

        private static ThumbViewer ShowViewer(Form form, WebImage[] images)
        {
            ThumbViewer viewer = new ThumbViewer();
            // Three 160-pixel columns with their 10-pixel gaps, and an empty strip to their right.
            viewer.Size = new Size(600, 400);
            // The client area leaves a margin around the 600×400 viewer.
            form.ClientSize = new Size(610, 420);
            form.Controls.Add(viewer);
            form.Show();
            foreach (WebImage image in images) viewer.Add(image);
            return viewer;
        }

        [Fact]
        public void ThumbnailsKeepTheirShapeAndKeysMoveAndMarkTheSelection()
        {
            using (Form form = new Form())
            {
                WebImage[] images = {
                    UI.Picture("http://a.example/0.png", 300, 100), UI.Picture("http://a.example/1.png", 100, 300),
                    UI.Picture("http://a.example/2.png", 90, 90), UI.Picture("http://a.example/3.png", 200, 150) };
                ThumbViewer viewer = ShowViewer(form, images);
                // Each picture is fitted into a 160×120 box keeping its shape, scaling up as well
                // as down: 300×100 by 160/300 gives 160×53, 100×300 by 120/300 gives 40×120, 90×90
                // by 120/90 gives 120×120, and 200×150 by 0.8 gives 160×120.
                Assert.Equal(new[] { new Size(160, 53), new Size(40, 120), new Size(120, 120), new Size(160, 120) },
                    images.Select(i => i.getThumbBitmap().Size));

                // With nothing selected yet, Right selects the first picture.
                UI.Press(viewer, Keys.Right);
                Assert.Equal(0, viewer.getSelectedIndex());
                UI.Press(viewer, Keys.Space);
                // Down moves one row, three places, from 0 to 3.
                UI.Press(viewer, Keys.Down);
                Assert.Equal(3, viewer.getSelectedIndex());
                UI.Press(viewer, Keys.Space);
                // Down from the last row stays put.
                UI.Press(viewer, Keys.Down);
                Assert.Equal(3, viewer.getSelectedIndex());
                UI.Press(viewer, Keys.Up);
                Assert.Equal(0, viewer.getSelectedIndex());
                UI.Press(viewer, Keys.Right);
                Assert.Equal(1, viewer.getSelectedIndex());
                UI.Press(viewer, Keys.Left);
                // The second Left at index 0 stays at 0.
                UI.Press(viewer, Keys.Left);
                Assert.Equal(0, viewer.getSelectedIndex());
                // Space marked 0 and 3, and moving between them did not clear either mark.
                Assert.Equal(new[] { images[0], images[3] }, viewer.getSaveImages());

                // Space on a marked picture unmarks it.
                UI.Press(viewer, Keys.Space);
                Assert.Equal(new[] { images[3] }, viewer.getSaveImages());

                // x = 180 falls in the second column, past the first column's 160 pixels and its
                // gap.
                UI.Click(viewer, 180, 10);
                Assert.Equal(1, viewer.getSelectedIndex());
                // x = 560 lies in the empty strip right of the third column, so the click leaves
                // the selection unchanged.
                UI.Click(viewer, 560, 10);
                Assert.Equal(1, viewer.getSelectedIndex());
            }
        }

        [Fact]
        public void OriginalViewerFollowsAndMarksTheSelection()
        {
            using (Form form = new Form())
            {
                WebImage[] images = { UI.Picture("http://a.example/0.png", 64, 48), UI.Picture("http://a.example/1.png", 48, 64) };
                ThumbViewer viewer = ShowViewer(form, images);
                UI.Press(viewer, Keys.Right);
                // Enter on the selected thumbnail opens the full-size viewer.
                UI.Press(viewer, Keys.Enter);
                OriginalViewForm original = Application.OpenForms.OfType<OriginalViewForm>().Single();
                Assert.Equal("NijiConn. - http://a.example/0.png (64×48)", original.Text);

                // Keys sent to the viewer window step through the pictures and move the grid's
                // selection with them.
                UI.Press(original, Keys.Right);
                Assert.Equal("NijiConn. - http://a.example/1.png (48×64)", original.Text);
                Assert.Equal(1, viewer.getSelectedIndex());
                UI.Press(original, Keys.Left);
                Assert.Equal("NijiConn. - http://a.example/0.png (64×48)", original.Text);
                Assert.Equal(0, viewer.getSelectedIndex());
                // Space in the viewer marks the picture shown, here picture 0.
                UI.Press(original, Keys.Space);
                Assert.Equal(new[] { images[0] }, viewer.getSaveImages());

                UI.Press(original, Keys.Escape);
                // Escape both closes and disposes the viewer window.
                Assert.True(original.IsDisposed);
            }
        }
    }
}
