/*
 * Rescales every image in an ImageList when the display ratio exceeds 1.25, padding each image
 * with an empty border. AdjustImageList copies the images out, clears the list, enlarges
 * ImageSize, and re-adds copies made by GetImageStretched. Both methods take the border as 15% of
 * the unscaled height, so the new ImageSize and the bitmaps agree.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace LogViewPro
{
    public static class HighDpiHelper
    {
        const float borderRel = 0.15f;

        public static void AdjustImageList(ImageList list, float ratio)
        {
            if (ratio > 1.25) // using default values, we do not have to stretch these great images by 1.2 ;-)
            {
                var imgList = new List<Image>();
                foreach (Image img in list.Images)
                    imgList.Add(img);
                // The images are copied out first so they can be re-added after ImageSize changes.
                list.Images.Clear();

                int border = (int)(list.ImageSize.Height * borderRel);

                // For 16x16 at ratio 1.5, the border is 2 and the new size is 24+4 = 28 pixels
                // square.
                list.ImageSize = new Size((int)(list.ImageSize.Width * ratio) + 2 * border, (int)(list.ImageSize.Height * ratio) + 2 * border);
                foreach (var img in imgList)
                    list.Images.Add(GetImageStretched(img, ratio));
            }
        }

        static Image GetImageStretched(Image imageIn, float ratio)
        {
            var width = (int)(imageIn.Width * ratio);
            var height = (int)(imageIn.Height * ratio);
            var border = (int)(imageIn.Height * borderRel);

            Bitmap b = new Bitmap(width + 2 * border, height + 2 * border, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(b))
            {
                var interMode = InterpolationMode.HighQualityBicubic;
                // At ratio 1.8 and above, nearest-neighbour scaling keeps pixel edges hard instead
                // of blurring them.
                if (ratio >= 1.8f)
                    interMode = InterpolationMode.NearestNeighbor;
                g.InterpolationMode = interMode;
                // The scaled image is drawn offset by the border, which leaves a margin of
                // untouched pixels on every side.
                g.DrawImage(imageIn, new Rectangle(border, border, width, height),
                    new Rectangle(0, 0, imageIn.Width, imageIn.Height), GraphicsUnit.Pixel);
            }

            return b;
        }
    }
}
