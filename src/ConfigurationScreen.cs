/*
 * Shows two rows of mutually exclusive checkboxes: three board sizes and five speed levels. Each
 * box receives a condition on the controller's LevelsCleared. Reset clears every box and sets the
 * caption for the second row. Select applies a tap to each row separately, then derives
 * BoardWidth, Speed and IsConfigured from the checked boxes. Draw opens and closes its own sprite
 * batch, so it must not be called inside another Begin/End pair.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CastleWar
{
    class ConfigurationScreen
    {
        CheckboxControl board7x9Checkbox;
        CheckboxControl board8x10Checkbox;
        CheckboxControl board9x11Checkbox;
        CheckboxControl speed1Checkbox;
        CheckboxControl speed2Checkbox;
        CheckboxControl speed3Checkbox;
        CheckboxControl speed4Checkbox;
        CheckboxControl speed5Checkbox;
        Texture2D board7x9;
        Texture2D board8x10;
        Texture2D board9x11;
        Texture2D checkbox;
        Texture2D locked;
        SpriteFont menuFont;

        readonly Color BackgroundColor;
        readonly Color TextColor;
        readonly Color BackgroundHighlightColor;
        /// <summary>
        /// Appended to "select " as the heading of the second row; Reset sets it.
        /// </summary>
        string selectionMode = String.Empty;

        public ConfigurationScreen(ContentManager content, GameController controller)
        {
            BackgroundColor = new Color(93, 110, 146);
            TextColor = new Color(255, 234, 26);
            BackgroundHighlightColor = new Color(255, 234, 26);

            menuFont = content.Load<SpriteFont>("menu");
            board7x9 = content.Load<Texture2D>("7x9");
            board8x10 = content.Load<Texture2D>("8x10");
            board9x11 = content.Load<Texture2D>("9x11");
            checkbox = content.Load<Texture2D>("checkbox");
            locked = content.Load<Texture2D>("locked");

            // Board columns fall at x=70, 240 and 410; speed columns at x=60, 150, 240, 330 and
            // 420.
            int col1X = 70;
            int col2X = col1X + 170;
            int speedCol1X = 60;
            int row1Y = 250;
            int row2Y = 600;
            int speedColWidth = 90;
            Vector2 shadowOffset = new Vector2(2, 2);
            // The final lambda captures controller, so the control reads LevelsCleared live on
            // each call rather than once here; 7x9 gets a condition that is always false.
            board7x9Checkbox = new CheckboxControl("7x9", menuFont, BackgroundColor, BackgroundHighlightColor, TextColor,
                new Vector2(col1X, row1Y), board7x9, locked, shadowOffset, () => false);
            // This condition is true while fewer than 32 levels are cleared; 9x11 uses 64, and
            // speeds 2 to 5 use 20, 40, 60 and 80.
            board8x10Checkbox = new CheckboxControl("8x10", menuFont, BackgroundColor, BackgroundHighlightColor, TextColor,
                new Vector2(col2X, row1Y), board8x10, locked, shadowOffset, () => controller.LevelsCleared < 32);
            board9x11Checkbox = new CheckboxControl("9x11", menuFont, BackgroundColor, BackgroundHighlightColor, TextColor,
                new Vector2(col1X + 2 * 170, row1Y), board9x11, locked, shadowOffset, () => controller.LevelsCleared < 64);

            speed1Checkbox = new CheckboxControl("1", menuFont, BackgroundColor, BackgroundHighlightColor, TextColor,
                new Vector2(speedCol1X, row2Y), checkbox, locked, shadowOffset, () => false);
            speed2Checkbox = new CheckboxControl("2", menuFont, BackgroundColor, BackgroundHighlightColor, TextColor,
                new Vector2(speedCol1X + speedColWidth, row2Y), checkbox, locked, shadowOffset, () => controller.LevelsCleared < 20);
            speed3Checkbox = new CheckboxControl("3", menuFont, BackgroundColor, BackgroundHighlightColor, TextColor,
                new Vector2(speedCol1X + 2 * speedColWidth, row2Y), checkbox, locked, shadowOffset, () => controller.LevelsCleared < 40);
            speed4Checkbox = new CheckboxControl("4", menuFont, BackgroundColor, BackgroundHighlightColor, TextColor,
                new Vector2(speedCol1X + 3 * speedColWidth, row2Y), checkbox, locked, shadowOffset, () => controller.LevelsCleared < 60);
            speed5Checkbox = new CheckboxControl("5", menuFont, BackgroundColor, BackgroundHighlightColor, TextColor,
                new Vector2(speedCol1X + 4 * speedColWidth, row2Y), checkbox, locked, shadowOffset, () => controller.LevelsCleared < 80);
        }

        public void Select(Vector2 screenPosition)
        {
            // Each row is processed on its own, so one tap can change at most one box per row.
            ProcessMutuallyExclusiveCheckboxes(screenPosition, board7x9Checkbox, board8x10Checkbox, board9x11Checkbox);
            ProcessMutuallyExclusiveCheckboxes(screenPosition, speed1Checkbox, speed2Checkbox, speed3Checkbox, speed4Checkbox, speed5Checkbox);
            
            // The first checked box in order wins. If none is checked, BoardWidth keeps its
            // previous value and IsConfigured becomes false.
            bool BoardSizeSelected = false;
            if (board7x9Checkbox.IsChecked)
            {
                // Only the width is recorded here; values are 7, 8 or 9.
                BoardWidth = 7;
                BoardSizeSelected = true;
            } 
            else if (board8x10Checkbox.IsChecked)
            {
                BoardWidth = 8;
                BoardSizeSelected = true;
            }
            else if (board9x11Checkbox.IsChecked)
            {
                BoardWidth = 9;
                BoardSizeSelected = true;
            }

            bool SpeedSelected = false;
            if (speed1Checkbox.IsChecked)
            {
                Speed = 1;
                SpeedSelected = true;
            } else if (speed2Checkbox.IsChecked)
            {
                Speed = 2;
                SpeedSelected = true;
            } else if (speed3Checkbox.IsChecked)
            {
                Speed = 3;
                SpeedSelected = true;
            } else if (speed4Checkbox.IsChecked)
            {
                Speed = 4;
                SpeedSelected = true;
            } else if (speed5Checkbox.IsChecked)
            {
                Speed = 5;
                SpeedSelected = true;
            }

            // Configuration is complete only when both rows have a checked box.
            this.IsConfigured = BoardSizeSelected && SpeedSelected;
        }

        /// <summary>
        /// Finds the first control in the given order that reports a click at the position, checks
        /// it, and unchecks every other control in the group. A tap that hits none leaves the group
        /// unchanged, and tapping an already checked box keeps it checked.
        /// </summary>
        private void ProcessMutuallyExclusiveCheckboxes(Vector2 screenPosition, params CheckboxControl[] controls)
        {
            for (int i = 0; i < controls.Length; i++)
            {
                CheckboxControl control = controls[i];
                if (control.IsClicked(screenPosition))
                {
                    control.IsChecked = true;
                    // IsChecked is read back after assignment; the other boxes are cleared only if
                    // the control reports itself checked.
                    if (control.IsChecked)
                    {
                        for (int j = 0; j < controls.Length; j++)
                        {
                            if (j != i) controls[j].IsChecked = false;
                        }
                    }
                    // Only the first hit is handled, so overlapping controls cannot both become
                    // checked.
                    break;
                }
            }
        }

        /// <summary>
        /// Unchecks all eight boxes, so the caller must call Select again before IsConfigured can
        /// become true. Speed and BoardWidth keep their old values.
        /// </summary>
        public void Reset(string selectionMode)
        {
            this.selectionMode = selectionMode;
            this.board7x9Checkbox.IsChecked = false;
            this.board8x10Checkbox.IsChecked = false;
            this.board9x11Checkbox.IsChecked = false;
            this.speed1Checkbox.IsChecked = false;
            this.speed2Checkbox.IsChecked = false;
            this.speed3Checkbox.IsChecked = false;
            this.speed4Checkbox.IsChecked = false;
            this.speed5Checkbox.IsChecked = false;
            this.IsConfigured = false;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Immediate mode with non-premultiplied blending draws the text and controls in call
            // order.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
            TextControl.DrawShadowedText("select board size", new Vector2(20, 150), TextColor, SpriteEffects.None, spriteBatch, menuFont, new Vector2(2, 2));
            TextControl.DrawShadowedText("select " + selectionMode, new Vector2(20, 520), TextColor, SpriteEffects.None, spriteBatch, menuFont, new Vector2(2, 2));
            board7x9Checkbox.Draw(spriteBatch);
            board8x10Checkbox.Draw(spriteBatch);
            board9x11Checkbox.Draw(spriteBatch);
            speed1Checkbox.Draw(spriteBatch);
            speed2Checkbox.Draw(spriteBatch);
            speed3Checkbox.Draw(spriteBatch);
            speed4Checkbox.Draw(spriteBatch);
            speed5Checkbox.Draw(spriteBatch);
            spriteBatch.End();
        }

        public bool IsConfigured { get; private set; }

        public int Speed { get; private set; }

        public int BoardWidth { get; private set; }
    }
}
