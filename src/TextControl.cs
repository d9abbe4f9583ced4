/*
 * Draws a string centred on a point, with an optional black shadow, and reports whether a screen
 * point falls inside the text's bounds. Setting Text or Center re-measures the string with the
 * font and recomputes the top-left draw position and the hit rectangle, so both stay in step with
 * what is drawn.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace CastleWar
{
    class TextControl
    {
        private string text;

        private SpriteFont font;

        protected Color color;

        private Vector2 position;

        private Rectangle area;

        protected Vector2 center;

        private Vector2 shadowOffset;

        public TextControl(string text, SpriteFont font, Color color, Vector2 center, Vector2 shadowOffset)
        {
            this.shadowOffset = shadowOffset;
            this.color = color;
            // The font must be set before Text, whose setter measures with it; Center comes last,
            // so the final layout uses the real centre rather than the zero default.
            this.font = font;
            this.Text = text;
            this.Center = center;
        }

        public string Text
        {
            get
            {
                return this.text;
            }
            set
            {
                this.text = value;
                this.UpdateCenter();
            }
        }

        public virtual Vector2 Center
        {
            get
            {
                return this.center;
            }
            set
            {
                this.center = value;
                this.UpdateCenter();
            }
        }

        private void UpdateCenter()
        {
            var measure = this.font.MeasureString(this.Text);
            // Top-left is the centre minus half the size: a 100 by 20 string centred at (240, 400)
            // starts at (190, 390).
            this.position = new Vector2(this.center.X - measure.X / 2, this.center.Y - measure.Y / 2);
            this.area = new Rectangle((int)this.position.X, (int)this.position.Y, (int)measure.X, (int)measure.Y);
        }

        public virtual void Draw(SpriteBatch spriteBatch)
        {
            DrawShadowedText(this.Text, this.position, color, SpriteEffects.None, spriteBatch, font, this.shadowOffset);
        }

        public virtual bool IsClicked(Vector2 screenPosition)
        {
            return IsInLocation(screenPosition, area);
        }

        protected static bool IsInLocation(Vector2 position, Rectangle rectangle)
        {
            // Right and Bottom are X + Width and Y + Height, so points on those edges, one pixel
            // past the text, also count as hits.
            return 
                position.X >= rectangle.Left && 
                position.X <= rectangle.Right && 
                position.Y >= rectangle.Top && 
                position.Y <= rectangle.Bottom;

        }

        public static void DrawShadowedText(string message, Vector2 position, Color color, SpriteEffects effects, SpriteBatch spriteBatch, SpriteFont font, Vector2 shadowOffset)
        {
            // A zero offset skips the shadow; otherwise it is drawn first so the text covers it,
            // in black with the text's alpha scaled to 0 to 1, where an A of 255 gives 1.0.
            if (shadowOffset != Vector2.Zero)
            {
                // Shadow
                spriteBatch.DrawString(
                    font,
                    message,
                    position + shadowOffset,
                    new Color(0, 0, 0, color.A / (float)byte.MaxValue),
                    0.0f,
                    Vector2.Zero,
                    1.0f,
                    effects,
                    0.0f);
            }

            spriteBatch.DrawString(
                    font,
                    message,
                    position,
                    color,
                    0.0f,
                    Vector2.Zero,
                    1.0f,
                    effects,
                    0.0f);
        }
    }

}
