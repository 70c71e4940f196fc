/*
 * Provides a custom-painted button whose caption is a LangText that is refreshed whenever the
 * application language changes. Normally it shows pressed while the mouse button or Return key is
 * down and raises its own Click event on release. With Hold set, each press instead toggles
 * HoldValue, and the button stays drawn pressed while HoldValue is true. The mouse, key, focus and
 * hover handlers only update the MyPressed, MyHoldValue and MyOver flags and invalidate, and
 * OnPaint reads those flags to pick the fill color.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Uninstall.Utilities;
using Uninstall.Languages;

namespace Uninstall.Controls
{
	public class PushButton:Control
	{
		public event VObject Click = null;
		private static Pen MyBorder = new Pen(Color.White, 2);

		public PushButton()
		{
			SetStyle(ControlStyles.Selectable, true);
			SetStyle(ControlStyles.UserMouse, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			BackColor = Color.Transparent;
			Cursor = Cursors.Hand;
            // The handler is attached to a static settings event, so it is detached again in
            // Dispose; otherwise the event would keep every button reachable.
            DrarevexSettings.OnLanguageChanged += new VEmpty(DrarevexSettings_OnLanguageChanged);
		}

		protected override void Dispose(bool disposing)
		{
			DrarevexSettings.OnLanguageChanged -= new VEmpty(DrarevexSettings_OnLanguageChanged);
			base.Dispose(disposing);
		}

		protected override void OnMouseEnter(EventArgs e)
		{
			MyOver = true;
			Invalidate();
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			MyOver = false;
			Invalidate();
			base.OnMouseLeave(e);
		}

		string MyTextValue = null;
		LangText MyText = new LangText(null);

		void DrarevexSettings_OnLanguageChanged()
		{
			MyText.Refresh();
			Invalidate();
		}

		private void Lang_OnChanged()
		{
		}

		public LangText Text
		{
			get { return MyText; }
			set 
			{
				if ((string)value != MyTextValue)
				{
					MyText = value;
					Invalidate();
				}
			}
		}

		bool MyPressed = false;
		string MyId = null;

		public string Id
		{
			get { return MyId; }
			set { MyId = value; }
		}

		bool MyHold = false;
		bool MyHoldValue = false;
		bool MyOver = false;

		/// <summary>
		/// Clearing HoldValue also drops the pressed look, while setting it true leaves Pressed as
		/// it was.
		/// </summary>
		public bool HoldValue
		{
			get { return MyHoldValue; }
			set
			{
				MyHoldValue = value;
				if (!value)
				{
					this.MyPressed = false;
				}
			}
		}

		public bool Hold
		{
			get { return MyHold; }
			set { MyHold = value; } 
		}

		protected override void OnGotFocus(EventArgs e)
		{
			Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			Invalidate();
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				Pressed = true;
				Invalidate();
			}
			base.OnKeyDown(e);
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
                if (!Hold)
                {
                    Pressed = false;
                }
                else
                {
                    // In hold mode the setter toggles the state. After the first Return press and
                    // release, HoldValue becomes true and Pressed stays true from OnKeyDown. After
                    // the second, HoldValue becomes false and the setter clears Pressed.
                    this.HoldValue = !this.HoldValue;
                }
                if (Click != null) Click(this);
				Invalidate();
			}
			base.OnKeyUp(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (!Hold)
			{
				Pressed = true;
			}
			else
			{
				// The field is toggled directly, so the HoldValue setter does not clear Pressed
				// here; when the toggle turns it off, OnMouseUp clears Pressed instead.
				this.MyHoldValue = !HoldValue;
				if (HoldValue) Pressed = true;
			}
			Focus();
			Invalidate();
			
			// Hold buttons fire on press and raise both Click and the base Control click, while
			// normal buttons raise only Click, from OnMouseUp.
			if (Hold)
			{
				if (Click != null) Click(this);
				OnClick (null);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (!Hold || !HoldValue)
			{
				Pressed = false;
			}
			Invalidate();

			if (!Hold) 
				if (Click != null) Click(this);
		}

		private bool Pressed
		{
			get { return MyPressed; }
			set { MyPressed = value; }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Art.Smooth(e.Graphics);

			Rectangle FullRect = new Rectangle(1, 1, Width - 3, Height - 3);

			int TextMargin = 2;
			// The text area is inset 2 pixels on each side and shifted 2 pixels down, with the
			// extra trimmed from the right and bottom.
			Rectangle TextRect = new Rectangle(TextMargin, TextMargin + 2, FullRect.Width - TextMargin - TextMargin - 2, FullRect.Height - TextMargin - TextMargin - 2);

            Brush TextBrush = Brushes.White;

            // The fill follows a fixed priority: disabled, then pressed, then focused, then hover,
            // then normal. The disabled state draws a shadow box and shadow-colored text with no
            // rounded fill.
            if (this.Enabled == false)
            {
                e.Graphics.FillRectangle(Art.ShadowBrush, FullRect);
                TextBrush = Art.ShadowBrush;
            }
            else if (Pressed)
                Art.FillRoundRectangle(e.Graphics, ArtColors.RedBrush, FullRect, 0.1f);
			else if (Focused)
                Art.FillRoundRectangle(e.Graphics, ArtColors.BlueBrush, FullRect, 0.1f);
			else if (MyOver)
                Art.FillRoundRectangle(e.Graphics, ArtColors.LightBlueBrush, FullRect, 0.1f);
			else
                Art.FillRoundRectangle(e.Graphics, ArtColors.GreenBrush, FullRect, 0.1f);


            if (!string.IsNullOrEmpty((string)this.Text))
            {
                Art.DrawBoldTextInCenter(e.Graphics, (string)this.Text, Art.TextHeight, TextBrush, TextRect);
            }
        }
    }
}
