/*
 * Renderable text: a color, font, alignment, shadow flag, position, size and a StringBuilder
 * holding the text. Alpha reads and rewrites the color's fourth channel. Clone copies every
 * setting into a new component with its own builder, and WrapText rewrites the builder's contents
 * with line breaks.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TalneTix.GameFramework
{
    public class TextComponent : RenderableComponent
    {
        public Color Color;
        public SpriteFont Font;
        public TextHorizontalAlignment HorizontalAlignment;
        public bool IsShadowed;
        public Vector2 Position;
        public float Size;
        public StringBuilder TextBuilder;

        public float Alpha
        {
            get
            {
                return Color.ToVector4().W;
            }

            set
            {
                var color = Color.ToVector4();
                Color = new Color(color.X, color.Y, color.Z, value);
            }
        }

        public TextComponent()
        {
            InitializeDefaults();
            // Both constructors set the same defaults; they differ only in the builder's starting
            // capacity.
            TextBuilder = new StringBuilder(10);
        }

        public TextComponent(int stringCapacity)
        {
            InitializeDefaults();
            TextBuilder = new StringBuilder(stringCapacity);
        }

        public TextComponent Clone()
        {
            var clone = new TextComponent();
            clone.Alpha = Alpha;
            clone.Color = Color;
            clone.Font = Font;
            clone.HorizontalAlignment = HorizontalAlignment;
            clone.IsShadowed = IsShadowed;
            clone.Position = Position;
            clone.Size = Size;
            // A new builder with the same text and capacity keeps the clone's text independent of
            // this one.
            clone.TextBuilder = new StringBuilder(TextBuilder.ToString(), TextBuilder.Capacity);

            clone.Visible = Visible;
            return clone;
        }

        public void WrapText(int lineLength)
        {
            var text = TextBuilder.ToString();
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            var result = "";
            // Existing line breaks are dropped first, so any earlier wrapping is undone before the
            // text is wrapped again.
            text = text.Replace("\n", "");
            while (text.Length > 0)
            {
                if (text.Length <= lineLength)
                {
                    result += text;
                    text = "";
                }
                else
                {
                    // Searches back from the last character that fits for a space, stopping before
                    // index 0; with length 10, "hello big world" breaks at the space at index 9,
                    // giving "hello big \nworld" with the space kept at the end of the line.
                    var i = lineLength - 1;
                    for (; i > 0; --i)
                    {
                        if (text[i] == ' ')
                        {
                            break;
                        }
                    }
                    if (i == 0)
                    {
                        // No space found means a hard split after exactly lineLength characters.
                        i = lineLength - 1;
                    }
                    result += text.Substring(0, i + 1) + "\n";
                    text = text.Substring(i + 1);
                }
            }

            TextBuilder.Length = 0;
            TextBuilder.Append(result);
        }

        private void InitializeDefaults()
        {
            Color = Color.White;
            HorizontalAlignment = TextHorizontalAlignment.Left;
            IsShadowed = false;
            Position = Vector2.Zero;
            Size = 0.1f;
        }
    }
}
