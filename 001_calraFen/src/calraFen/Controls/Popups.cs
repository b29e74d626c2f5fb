using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

/// <summary>
/// Art, wie ein Popup auf- oder zugeht
/// </summary>
[Flags]
public enum PopupAnimation
{
	/// <summary>
	/// This is a flags enum, but SuggestionPopup only tests the Slide bit.
	/// </summary>
	None = 0,
	Slide = 1,
	TopToBottom = 2,
	BottomToTop = 4
}

/// <summary>
/// Aufklappfenster, das ein Steuerelement unter einem anderen Steuerelement anzeigt
/// (Vorschlagsliste der Tags)
/// </summary>
public sealed class SuggestionPopup : ToolStripDropDown
{
	/// <summary>
	/// A slide runs in Steps parts at 15 ms a tick, opening in four ticks of about 60 ms.
	/// </summary>
	private const int Steps = 5;

	private readonly Control content;
	private readonly ToolStripControlHost host;
	private readonly Timer timer = new Timer();
	private PopupAnimation showing = PopupAnimation.None;
	private PopupAnimation hiding = PopupAnimation.None;
	private bool focusOnOpen = true;
	private int targetHeight;
	private int step;
	private bool closing;

	public SuggestionPopup(Control control)
	{
		content = control;
		AutoSize = false;
		DoubleBuffered = true;
		Padding = Padding.Empty;
		Margin = Padding.Empty;
		host = new ToolStripControlHost(control);
		host.AutoSize = false;
		host.Margin = Padding.Empty;
		host.Padding = Padding.Empty;
		Items.Add(host);
		Size = control.Size;
		timer.Interval = 15;
		timer.Tick += OnTimerTick;
	}

	public void SetShowingAnimation(PopupAnimation animation)
	{
		showing = animation;
	}

	public void SetHidingAnimation(PopupAnimation animation)
	{
		hiding = animation;
	}

	public void SetFocusOnOpen(bool focus)
	{
		focusOnOpen = focus;
	}

	protected override void OnSizeChanged(EventArgs e)
	{
		base.OnSizeChanged(e);
		// While sliding, the host and content keep their full size and are resized only when the
		// animation ends.
		if (host != null && !timer.Enabled)
		{
			host.Size = Size;
			content.Size = Size;
		}
	}

	/// <summary>
	/// Zeigt das Popup direkt unter dem Steuerelement, so breit und hoch wie vorher gesetzt
	/// </summary>
	public void ShowBelow(Control control)
	{
		// Reopening during a closing slide keeps the saved targetHeight instead of taking the
		// shrunken Height.
		if (Visible && !closing)
			return;
		if (!closing)
			targetHeight = Height;
		closing = false;
		timer.Stop();
		Show(control, new Point(0, control.Height));
		if ((showing & PopupAnimation.Slide) == PopupAnimation.Slide)
		{
			step = 1;
			// The first step shows a fifth of the height, at least 1 pixel; for a target of 200
			// that is 40.
			Height = Math.Max(1, targetHeight / Steps);
			timer.Start();
		}
		else
			Height = targetHeight;
		if (focusOnOpen)
			content.Focus();
		else
		{
			// Mono leitet nach Show alle Tasten an das Popup (und verwirft sie): ohne Fokus bekommt es keine
			PropertyInfo keyboardActive = typeof(ToolStrip).GetProperty("KeyboardActive", BindingFlags.Instance | BindingFlags.NonPublic);
			// If the property does not exist, it is skipped.
			if (keyboardActive != null)
				keyboardActive.SetValue(this, false);
			control.Focus();
		}
	}

	/// <summary>
	/// Schließt das Popup, mit Animation, wenn eine gesetzt ist
	/// </summary>
	public new void Close()
	{
		// This hides ToolStripDropDown.Close, so calls made through a base-class reference close
		// at once without the animation.
		if (!Visible || closing)
			return;
		if ((hiding & PopupAnimation.Slide) == PopupAnimation.Slide)
		{
			closing = true;
			targetHeight = Height;
			// Closing from a height of 200 gives 160, 120, 80 and 40, and then the popup closes.
			step = Steps - 1;
			timer.Start();
			return;
		}
		base.Close();
	}

	private void OnTimerTick(object sender, EventArgs e)
	{
		if (closing)
		{
			if (step <= 0)
			{
				timer.Stop();
				closing = false;
				base.Close();
				// The full height is restored after closing, so the next ShowBelow reads it as its
				// target.
				Height = targetHeight;
				return;
			}
			Height = Math.Max(1, targetHeight * step-- / Steps);
			return;
		}
		if (++step >= Steps)
		{
			timer.Stop();
			Height = targetHeight;
			host.Size = Size;
			content.Size = Size;
			return;
		}
		Height = Math.Max(1, targetHeight * step / Steps);
	}

	protected override void Dispose(bool disposing)
	{
		// The timer belongs to the popup and is disposed with it.
		if (disposing)
			timer.Dispose();
		base.Dispose(disposing);
	}
}

/// <summary>
/// Aufklappfenster mit der Liste der Favoriten
/// </summary>
public sealed class EntryPopup : ToolStripDropDown
{
	public EntryPopup(EntryListPanel entryList)
	{
		// the list's own font: the drop-down's larger one would scale the hosted list past the drop-down
		Font = entryList.Font;
		AutoSize = false;
		Padding = Padding.Empty;
		ToolStripControlHost host = new ToolStripControlHost(entryList);
		host.AutoSize = false;
		host.Margin = Padding.Empty;
		host.Padding = Padding.Empty;
		host.Size = entryList.Size;
		Items.Add(host);
		Size = entryList.Size;
	}

	/// <summary>
	/// Zeigt die Favoriten unter dem Steuerelement
	/// </summary>
	public void ShowNear(Control control)
	{
		Show(control, new Point(0, control.Height));
	}
}
