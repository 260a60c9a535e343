/*
 * Holds one image URL with an optional image, a thumbnail bitmap and a save flag, each kept and
 * returned as stored, without checks.
 */
using System.Drawing;

namespace WebImageLib
{
    public class WebImage
    {
        /// <summary>
        /// Set only by the constructor, since no setter exists.
        /// </summary>
        private string imageURL = "";
        /// <summary>
        /// Null until setImage is called, so getImage returns null before then.
        /// </summary>
        private System.Drawing.Image image = null;
        private System.Drawing.Bitmap thumbBitmap = null;
        /// <summary>
        /// Starts false. Calling toggleSavePic twice restores the prior value.
        /// </summary>
        private bool bSavePic = false;


        public WebImage(string imageURL)
        {
            this.imageURL = imageURL;
        }

        public string getImageURL()
        {
            return imageURL;
        }
        
        public void setImage(System.Drawing.Image img)
        {
            image = img;
        }
        
        public System.Drawing.Image getImage()
        {
            return image;
        }

        public void setThumbBitmap(System.Drawing.Bitmap bitmap)
        {
            thumbBitmap = bitmap;
        }

        public System.Drawing.Bitmap getThumbBitmap()
        {
            return thumbBitmap;
        }

        public void setSavePic(bool b)
        {
            bSavePic = b;
        }

        public bool isSavePic()
        {
            return bSavePic;
        }

        public void toggleSavePic()
        {
            bSavePic = !bSavePic;
        }
    }
}
