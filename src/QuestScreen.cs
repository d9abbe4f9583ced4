/*
 * Level-selection screen showing one page of 12 by 8 numbered checkboxes, that is 96 levels, over
 * board background textures. Levels above the cleared count are drawn locked. A press through
 * Select either marks a page arrow or picks an unlocked level and sets IsConfigured. The release
 * through Unselect then turns the page for a marked arrow. UpdatePage rebuilds the checkbox list
 * whenever the page changes, and Draw paints the checked box last so it sits on top.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CastleWar
{
  class QuestScreen
  {
    const int CheckboxPadding = 2;
    const int Rows = 12;
    const int Cols = 8;
    const int Left = 7;
    const int LevelSelectorX = 95;
    const int LevelSelectorY = 126;
    const string Title = "select level";
    readonly Color BackgroundColor = new Color(93, 110, 146);
    readonly Color TextColor = new Color(93, 110, 146);
    readonly Color BackgroundHighlightColor = new Color(255, 234, 26);
    List<CheckboxControl> checkBoxes;
    Texture2D board7x9;
    Texture2D board8x10;
    Texture2D board9x11;
    Texture2D checkbox;
    Texture2D locked;
    SpriteFont menuFont;
    SpriteFont levelFont;
    GameController controller;
    CheckboxControl pageLeft;
    CheckboxControl pageRight;
    int page;

    public QuestScreen(Microsoft.Xna.Framework.Content.ContentManager content, GameController controller)
    {
      this.controller = controller;
      this.menuFont = content.Load<SpriteFont>("menu");
      this.levelFont = content.Load<SpriteFont>("levelnumbers");
      this.board7x9 = content.Load<Texture2D>("7x9tall");
      this.board8x10 = content.Load<Texture2D>("8x10tall");
      this.board9x11 = content.Load<Texture2D>("9x11tall");
      this.checkbox = content.Load<Texture2D>("smallcheckbox");
      this.locked = content.Load<Texture2D>("locked");
      // The left arrow sits at the left edge, 26 pixels above the grid, and its lock delegate
      // always returns false, so it never shows locked.
      this.pageLeft = new CheckboxControl("<", menuFont, BackgroundColor, BackgroundHighlightColor, TextColor,
        new Vector2(Left + checkbox.Width / 2, LevelSelectorY - 26), checkbox, locked, new Vector2(1, 1),
        () => { return false; });
      // The center starts at zero because UpdatePage places the right arrow.
      this.pageRight = new CheckboxControl(">", menuFont, BackgroundColor, BackgroundHighlightColor, TextColor,
        Vector2.Zero, checkbox, locked, new Vector2(1, 1),
        () => { return false; });
      // Opens on the page that holds the next unplayed level. For example, 100 levels cleared
      // gives 100/96 = page 1.
      this.page = controller.LevelsCleared / (Rows * Cols);
      UpdatePage();
    }

    void UpdatePage()
    {
      // On page 0 the left arrow is hidden and the title starts at Left. On later pages the title
      // shifts right past the arrow, so the right arrow also moves by one checkbox width.
      float leftMargin = menuFont.MeasureString(Title).X + 4;
      if (this.page == 0)
        this.pageRight.Center = this.pageLeft.Center + new Vector2(leftMargin, 0);
      else
        this.pageRight.Center = this.pageLeft.Center + new Vector2(leftMargin + checkbox.Width, 0);

      this.checkBoxes = new List<CheckboxControl>();
      const int levelsPerPage = Rows * Cols;
      int y = LevelSelectorY;
      // Stepping one pixel less than the texture size makes neighbouring boxes share a border
      // line.
      int xStep = checkbox.Width - 1;
      int yStep = checkbox.Height - 1;
      Vector2 shadowOffset = new Vector2(1, 1);
      int firstLevel = page * levelsPerPage;
      for (int row = 0; row < Rows; row++)
      {
        int x = LevelSelectorX;
        for (int col = 0; col < Cols; col++)
        {
          int level = (row * Cols) + col + firstLevel;
          CheckboxControl chkbox = new CheckboxControl((level + 1).ToString(), levelFont,
            BackgroundColor, BackgroundHighlightColor, TextColor, new Vector2(x + checkbox.Width /2, y + checkbox.Width / 2),
            checkbox, locked, shadowOffset, () => { return level > controller.LevelsCleared; });
          this.checkBoxes.Add(chkbox);
          x += xStep;
        }
        y += yStep;
      }
    }

    public void Select(Vector2 screenPosition)
    {
      // An arrow press only marks the arrow and leaves the level selection alone. The page changes
      // on release in Unselect.
      if (PageLeftEnabled && pageLeft.IsClicked(screenPosition))
      {
        pageLeft.IsChecked = true;
        return;
      }
      if (PageRightEnabled && pageRight.IsClicked(screenPosition))
      {
        pageRight.IsChecked = true;
        return;
      }
      int row, col;
      bool success;
      int levelsPerPage = Rows * Cols;
      int firstLevel = page * levelsPerPage;
      // Clears the previous highlight before mapping the new touch, so a touch outside the grid or
      // on a locked level leaves nothing selected.
      this.checkBoxes[this.Level % levelsPerPage].IsChecked = false;
      this.IsConfigured = false;
      TouchPosition.MapScreenCoordinates(screenPosition.X, screenPosition.Y, LevelSelectorX, LevelSelectorY, Cols, Rows, checkbox.Width, out col, out row, out success);
      if (success)
      {
        // must be bottom up
        int level = ((Rows - 1) - row) * Cols + col + firstLevel;
        // The same bound as the checkbox lock rule, so locked levels cannot be chosen.
        if (level >= 0 && level <= controller.LevelsCleared)
        {
          this.Level = level;
          this.checkBoxes[this.Level % levelsPerPage].IsChecked = true;
          this.IsConfigured = true;
        }
      }
    }

    // user has released the press
    public void Unselect()
    {
      // The page moves only if the arrow is still enabled at release, and the mark is cleared
      // either way.
      if (pageLeft.IsChecked)
      {
        if (PageLeftEnabled)
        {
          this.page--;
          UpdatePage();
        }
        pageLeft.IsChecked = false;
      }
      if (pageRight.IsChecked)
      {
        if (PageRightEnabled)
        {
          this.page++;
          UpdatePage();
        }
        pageRight.IsChecked = false;
      }
    }

    public bool IsConfigured { get; private set; }

    public void Reset()
    {
      foreach (var control in this.checkBoxes)
        control.IsChecked = false;
      this.IsConfigured = false;
    }

    bool PageLeftEnabled
    {
      get
      {
        return this.page > 0;
      }
    }

    bool PageRightEnabled
    {
      get
      {
        int levelsPerPage = Rows * Cols;
        int nextPageFirstLevel = (page + 1) * levelsPerPage;
        // For example, on page 0 the next page starts at level 96, so the right arrow needs at
        // least 96 levels cleared.
        return nextPageFirstLevel <= controller.LevelsCleared;
      }
    }

    public void Draw(SpriteBatch spriteBatch)
    {
      // Immediate mode draws in call order, which the highlight-last ordering below depends on.
      spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
      int leftTitle = Left;
      if (PageLeftEnabled)
      {
        leftTitle += checkbox.Width + CheckboxPadding;
        this.pageLeft.Draw(spriteBatch);
      }
      if (PageRightEnabled)
        this.pageRight.Draw(spriteBatch);
      TextControl.DrawShadowedText(Title, new Vector2(leftTitle, LevelSelectorY - 41),
        TextColor, SpriteEffects.None, spriteBatch, menuFont, new Vector2(2, 2));
      // Page 0 stacks the 7x9 and 8x10 boards, and later pages stack two 9x11 boards. Each band
      // overlaps the one above by one pixel.
      if (this.page == 0)
      {
        spriteBatch.Draw(this.board7x9, new Rectangle(Left, LevelSelectorY, board7x9.Width, board7x9.Height), BackgroundColor);
        spriteBatch.Draw(this.board8x10, new Rectangle(Left, LevelSelectorY + (board7x9.Height - 1),
          board8x10.Width, board8x10.Height), BackgroundColor);
      }
      else
      {
        spriteBatch.Draw(this.board9x11, new Rectangle(Left, LevelSelectorY, board9x11.Width, board9x11.Height), BackgroundColor);
        spriteBatch.Draw(this.board9x11, new Rectangle(Left, LevelSelectorY + (board9x11.Height - 1), board9x11.Width, board9x11.Height), BackgroundColor);
      }
      spriteBatch.Draw(this.board9x11, new Rectangle(Left, LevelSelectorY + (board7x9.Height - 1) * 2,
          board9x11.Width, board9x11.Height), BackgroundColor);
      CheckboxControl highlightChk = null;
      // Inside this loop, checkbox names the control and hides the texture field of the same name.
      foreach (CheckboxControl checkbox in checkBoxes)
      {
        if (checkbox.IsChecked)
          highlightChk = checkbox;
        else
          checkbox.Draw(spriteBatch);
      }
      if (highlightChk != null)
        highlightChk.Draw(spriteBatch);
      spriteBatch.End();
    }

    public int Level { get; private set; }
  }
}
