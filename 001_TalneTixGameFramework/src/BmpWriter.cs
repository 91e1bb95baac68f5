/*
 * Saves a texture to a newly created file, scaled to the width and height given to the
 * constructor, which may differ from the texture's own size.
 */
using System.Drawing.Imaging;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace TalneTix.GameFramework
{
    /// <summary>
    /// Writes a texture's pixels to an image file: PNG when imageFormat is Png, JPEG otherwise.
    /// </summary>
    public class BmpWriter
    {
        public ImageFormat imageFormat;

        private int m_Width;
        private int m_Height;

        public BmpWriter(int width, int height)
        {
            m_Width = width;
            m_Height = height;
        }

        public void TextureToBmp(Texture2D texture, string filename)
        {
            // File.Create overwrites any existing file of that name.
            using (FileStream stream = File.Create(filename))
            {
                // A null imageFormat, the field's default, fails this check and gives JPEG.
                if (ImageFormat.Png.Equals(imageFormat))
                {
                    texture.SaveAsPng(stream, m_Width, m_Height);
                }
                else
                {
                    texture.SaveAsJpeg(stream, m_Width, m_Height);
                }
            }
        }
    }
}
