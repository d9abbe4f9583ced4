/*
 * Splits a string into centered lines that fit a width derived from the center point, then draws
 * them over a translucent rectangle while revealing characters over time. The constructor measures
 * and breaks the text, sums the line heights, and then sets HeightOffset, whose setter computes
 * the background rectangle. Each Draw first calls UpdateNumCharsShown, which starts the clock on
 * its first call and raises OnShowNewCharacter when the visible count grows. Draw then spends that
 * count line by line and stores the y just past the last line drawn in Y.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CastleWar
{
    /// <summary>
    /// Text tool for drawing sequentially revealed text, with a translucent background.
    /// </summary>
    class AutoText
    {
        /// <summary>
        /// One laid-out line and its measured size; Size.X is used to center the line horizontally.
        /// </summary>
        class MeasuredText
        {
            public string Text { get; set; }
            public Vector2 Size { get; set; }
        }

        private Texture2D background;
        private IList<MeasuredText> pieces;
        private Vector2 center;
        private float height;
        private Color color;
        private SpriteFont font;
        /// <summary>
        /// Total character count of the input, which equals the summed piece lengths because cuts
        /// keep every character.
        /// </summary>
        private int numChars;
        private int numCharsShown;

        const int CharsPerSecond = 50;
        /// <summary>
        /// A value of -1 means the reveal has not started; the first Draw replaces it with that
        /// frame's time.
        /// </summary>
        double startTime = -1;

        private Rectangle backgroundArea;

        private Color backgroundColor = new Color(0, 0, 0, 0.5f);
        private float maxWidth;
        private int heightOffset;

        public AutoText(string text, SpriteFont font, Vector2 center, Color color, Texture2D background)
        {
            this.background = background;
            this.numChars = text.Length;
            this.center = center;
            this.color = color;
            this.pieces = new List<MeasuredText>();
            // Width is twice the distance to the nearer of x=0 and x=480, so the block stays
            // centered and inside that range: center.X=240 gives 480, center.X=100 gives
            // min(380,100)*2=200.
            this.maxWidth = Math.Min(480 - center.X, center.X) * 2;

            // break up text into strings that are at most maxWidth wide when drawn to the screen
            while (true)
            {
                Vector2 size = font.MeasureString(text);
                if (size.X <= maxWidth)
                {
                    this.pieces.Add(new MeasuredText()
                    {
                        Text = text,
                        Size = font.MeasureString(text)
                    });
                    break;
                }
                // First guess at the cut is proportional to the overflow: 100 characters measuring
                // 960 with maxWidth 480 gives mid=50. Since size.X exceeds maxWidth, mid is below
                // text.Length.
                int mid = (int)(text.Length * (maxWidth / size.X));
                // Walk back to a space so lines break between words, stopping at index 1 if no
                // earlier space exists.
                while (mid > 1 && text[mid] != ' ') { mid--; }
                string shortenedText;
                Vector2 textSize;
                while (true)
                {
                    shortenedText = text.Substring(0, mid);
                    textSize = font.MeasureString(shortenedText);
                    // Keep shortening until the piece is strictly narrower than maxWidth; mid
                    // reaching 1 also ends the loop so it cannot run below one character.
                    if (textSize.X < maxWidth || mid <= 1)
                    {
                        break; // width is okay
                    }
                    else
                    {
                        mid--; // error on the side of caution: try to shorten width more
                    }
                }
                this.pieces.Add(new MeasuredText()
                {
                    Text = shortenedText,
                    Size = textSize
                });
                // The remainder starts at the cut, so a space used as the break point leads the
                // next piece rather than being dropped.
                text = text.Substring(mid);
            }

            // calculate height of text
            foreach (MeasuredText measurement in this.pieces)
            {
                // Height is the line count times the font's LineSpacing, independent of each
                // piece's measured height.
                this.height += font.LineSpacing;
            }

            // Assigning through the property builds backgroundArea, so this must follow the height
            // calculation.
            this.HeightOffset = 0;
            
            this.font = font;
        }

        /// <summary>
        /// Gets or sets background height offset, which is sometimes needed when text contains characters that
        /// fall outside the normal spacing of the font.
        /// </summary>
        public int HeightOffset
        {
            get { return heightOffset; }
            set {
                heightOffset = value;
                // The rectangle is maxWidth wide, centered on center, and spans the text height
                // plus the offset, which can be negative.
                this.backgroundArea = new Rectangle((int)(center.X - maxWidth / 2), (int)(center.Y - height / 2), (int)maxWidth, (int)height + heightOffset);
            }
        }

        public event EventHandler OnShowNewCharacter;

        public void Draw(SpriteBatch spriteBatch, double currentTime)
        {
            this.UpdateNumCharsShown(currentTime);
            float y = center.Y - height / 2;
            // Budget of revealed characters still to spend across the lines.
            int numDrawn = numCharsShown;

            spriteBatch.Draw(background, backgroundArea, backgroundColor);
            foreach (MeasuredText measurement in this.pieces)
            {
                string text = measurement.Text;
                // A line longer than the remaining budget is drawn only partly, which produces the
                // typing effect.
                if (text.Length > numDrawn) text = text.Substring(0, numDrawn);
                TextControl.DrawShadowedText(text, new Vector2(center.X - (measurement.Size.X / 2) , y), color, SpriteEffects.None, spriteBatch, font, new Vector2(2, 2));
                y += font.LineSpacing;
                numDrawn -= text.Length;
                // Lines after the one that used up the budget are not drawn, so Y stays above
                // unrevealed lines.
                if (numDrawn <= 0) break;
            }
            // Y is the position just below the last line drawn on this frame.
            this.Y = (int)y;
        }

        public int Y
        {
            get;
            private set;
        }

        public bool IsDoneTyping
        {
            get { return numCharsShown >= numChars; }
            // Any assigned value, including false, reveals every character at once.
            set { numCharsShown = numChars; }
        }

        private void UpdateNumCharsShown(double currentTime)
        {
            // Once everything is shown, the clock and event no longer run.
            if (IsDoneTyping) return;

            if (startTime == -1) startTime = currentTime;
            double elapsed = currentTime - startTime;
            
            // slightly arbitrary: allow 50 characters per second
            int newNumCharsShown = (int)(elapsed * CharsPerSecond);
            if (newNumCharsShown > numCharsShown)
            {
                // The event fires at most once per call, even when several characters appear
                // between frames.
                if (OnShowNewCharacter != null) OnShowNewCharacter(this, null);
                numCharsShown = newNumCharsShown;
            }
        }
    }
}
