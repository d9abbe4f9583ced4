/*
 * A text control drawn over a background texture that is tinted with the highlight color while
 * checked, with a lock texture drawn on top whenever the lock delegate reports true. The
 * background and lock rectangles are centered on the control's center and recomputed each time
 * Center is set through this type. Clicks are tested against the background rectangle only, and
 * they are ignored while the control is disabled or locked.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace CastleWar
{
  class CheckboxControl : TextControl
  {
    Texture2D background;
    Texture2D locked;
    Color backgroundColor;
    Color backgroundHighlightColor;
    Rectangle backgroundArea;
    Rectangle lockArea;
    IsLockedDelegate isLocked;

    public CheckboxControl(string text, SpriteFont font, 
      Color backgroundColor, Color backgroundHighlightColor,
      Color textColor, Vector2 center, Texture2D background, Texture2D locked, 
      Vector2 shadowOffset, IsLockedDelegate isLocked)
      : base(text, font, textColor, center, shadowOffset)
    {
      this.isLocked = isLocked;
      this.locked = locked;
      this.backgroundColor = backgroundColor;
      this.background = background;
      this.backgroundHighlightColor = backgroundHighlightColor;
      this.Enabled = true;
      SetCenter();
    }

    /// <summary>
    /// This hides the base property rather than overriding it, so setting Center through a
    /// TextControl reference moves the text but leaves the background and lock rectangles where
    /// they were.
    /// </summary>
    public new Vector2 Center
    {
      get
      {
        return base.Center;
      }
      set
      {
        base.Center = value;
        SetCenter();
      }
    }

    /// <summary>
    /// Each rectangle's top-left corner is the center minus half the texture size, using integer
    /// division. For example, a center of (50,40) with a 21x21 texture gives left 40, top 30.
    /// </summary>
    void SetCenter()
    {
      this.backgroundArea = new Rectangle((int)(center.X - this.background.Width / 2),
        (int)(center.Y - background.Height / 2), background.Width, background.Height);
      // When no lock texture is supplied, the lock rectangle keeps its default empty value.
      if (this.locked != null)
      {
        this.lockArea = new Rectangle((int)(center.X - this.locked.Width / 2),
          (int)(center.Y - this.locked.Height / 2), this.locked.Width, this.locked.Height);
      }
    }

    public override void Draw(SpriteBatch spriteBatch)
    {
      if (!Enabled)
        return;
      Color color;
      if (this.IsChecked)
        color = backgroundHighlightColor;
      else
        color = backgroundColor;
      spriteBatch.Draw(this.background, this.backgroundArea, color);
      base.Draw(spriteBatch);
      // The delegate is called on every draw, so the lock overlay follows outside state without
      // any notification.
      if (this.isLocked())
      {
        spriteBatch.Draw(this.locked, this.lockArea, Color.White);
      }
    }

    public override bool IsClicked(Vector2 screenPosition)
    {
      if (!Enabled || this.isLocked())
        return false;
      return TextControl.IsInLocation(screenPosition, this.backgroundArea);
    }
    
    public bool IsChecked { get; set; }
    public bool Enabled { get; set; }
  }
}
