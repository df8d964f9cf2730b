// Stands in for Mono.Android's Android.Graphics (.Drawables), Android.Views, Android.Widget and notification types
// (Android.App.Notification*, PendingIntent, Android.Support.V4/V7.App.NotificationCompat) the Droid head uses:
// plain objects that keep what was set on them; a canvas keeps what is drawn on it as text; a view dispatches the drag
// started on it, a ListView long presses on its rows.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Graphics
{
	public struct Color
	{
		readonly int argb;
		public Color(int argb) { this.argb = argb; }
		public static Color Transparent => new Color(0);
		public Color(int r, int g, int b, int a) { argb = (a << 24) | (r << 16) | (g << 8) | b; }
		public byte A => (byte)(argb >> 24);
		public byte R => (byte)(argb >> 16);
		public byte G => (byte)(argb >> 8);
		public byte B => (byte)argb;
		public int ToArgb() => argb;
		public override string ToString() => "#" + argb.ToString("X8");
	}

	public enum TypefaceStyle { Normal, Bold, Italic, BoldItalic }

	public class Typeface : Java.Lang.Object
	{
		public string Source { get; private set; }
		// Reads the font asset; a missing file fails as on the device.
		public static Typeface CreateFromAsset(AssetManager mgr, string path)
		{
			using (mgr.Open(path)) return new Typeface { Source = path };
		}
	}

	public class PorterDuff { public enum Mode { Clear, Src, Dst, SrcOver, DstOver, SrcIn, DstIn } }

	public class Bitmap : Java.Lang.Object { public string Source { get; internal set; } public byte[] Data { get; internal set; } }

	public class Paint : Java.Lang.Object
	{
		public Color Color { get; set; }
		public float TextSize { get; set; }
	}

	// Draws as text: one line a call, in the order drawn.
	public class Canvas : Java.Lang.Object
	{
		public List<string> Drawn { get; } = new List<string>();
		public void DrawRect(float left, float top, float right, float bottom, Paint paint) => Drawn.Add("rect " + left + "," + top + " " + right + "," + bottom + " " + paint.Color);
		public void DrawText(string text, float x, float y, Paint paint) => Drawn.Add("text " + x + "," + y + " " + text);
	}

	public static class BitmapFactory
	{
		public static Bitmap DecodeResource(Resources res, int id)
		{
			using (var s = res.OpenRawResource(id))
			using (var m = new MemoryStream()) { s.CopyTo(m); return new Bitmap { Source = res.GetResourceName(id), Data = m.ToArray() }; }
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		public Color? ColorFilter { get; private set; }
		public PorterDuff.Mode FilterMode { get; private set; }
		public void SetColorFilter(Color color, PorterDuff.Mode mode) { ColorFilter = color; FilterMode = mode; }
	}

	public class ColorDrawable : Drawable { public ColorDrawable(Color color) { Color = color; } public Color Color { get; } }

	public class GradientDrawable : Drawable
	{
		public Color Color { get; private set; }
		public float CornerRadius { get; private set; }
		public int StrokeWidth { get; private set; }
		public Color StrokeColor { get; private set; }
		public void SetColor(Color color) => Color = color;
		public void SetCornerRadius(float radius) => CornerRadius = radius;
		public void SetStroke(int width, Color color) { StrokeWidth = width; StrokeColor = color; }
	}
}

namespace Android.Views
{
	[Flags] public enum GravityFlags { NoGravity = 0, CenterHorizontal = 1, Left = 3, Right = 5, CenterVertical = 16, Top = 48, Bottom = 80, Center = 17 }
	[Flags] public enum SoftInput { AdjustResize = 16, AdjustPan = 32 }

	public class View : Java.Lang.Object
	{
		public string ContentDescription { get; set; }
		public Drawable Background { get; set; }
		public bool VerticalScrollBarEnabled { get; set; } = true;

		// A view draws only once it says it will; it draws again, at once, when laid out or invalidated.
		bool willNotDraw = true;
		public int Width { get; private set; }
		public int Height { get; private set; }
		// What the view drew last, if it draws.
		public Canvas Drawing { get; private set; }
		public void SetWillNotDraw(bool willNotDraw) => this.willNotDraw = willNotDraw;
		public void Layout(int l, int t, int r, int b) { Width = r - l; Height = b - t; Invalidate(); }
		protected virtual void OnDraw(Canvas canvas) { }
		public void Invalidate()
		{
			if (willNotDraw) return;
			var canvas = new Canvas();
			OnDraw(canvas);
			Drawing = canvas;
		}

		// Drag and drop: the view a drag starts on is the only one its events go to (the stand-in has no window of views).
		public event EventHandler<DragEventArgs> Drag;
		bool dragging;
		public bool StartDrag(Android.Content.ClipData data, DragShadowBuilder shadowBuilder, Java.Lang.Object myLocalState, int flags) => dragging = true;

		// Lets go of the drag at (x, y): a listener that takes it (Started) gets the drop there, then the end.
		internal void ReleaseDrag(float x, float y)
		{
			if (!dragging) return;
			dragging = false;
			if (SendDrag(DragAction.Started, x, y)) { SendDrag(DragAction.Drop, x, y); SendDrag(DragAction.Ended, x, y); }
		}

		bool SendDrag(DragAction action, float x, float y)
		{
			var e = new DragEventArgs { Event = new DragEvent { Action = action, X = x, Y = y } };
			Drag?.Invoke(this, e);
			return Drag != null && e.Handled;
		}

		public class DragShadowBuilder : Java.Lang.Object { public DragShadowBuilder(View view) { View = view; } public View View { get; } }
		public class DragEventArgs : EventArgs { public DragEvent Event { get; internal set; } public bool Handled { get; set; } = true; }
	}

	public enum DragAction { Started = 1, Drop = 3, Ended = 4 }

	public class DragEvent : Java.Lang.Object
	{
		internal float X, Y;
		public DragAction Action { get; internal set; }
		public float GetX() => X;
		public float GetY() => Y;
	}
}

namespace Android.Content { public class ClipData : Java.Lang.Object { } }

namespace Android.Widget
{
	public class TextView : Android.Views.View
	{
		public string Text { get; set; }
		public string Hint { get; set; }
		public Typeface Typeface { get; private set; }
		public TypefaceStyle TypefaceStyle { get; private set; }
		public Color? TextColor { get; private set; }
		public Color? HintTextColor { get; private set; }
		public Android.Views.GravityFlags Gravity { get; set; }
		public void SetTypeface(Typeface tf, TypefaceStyle style) { Typeface = tf; TypefaceStyle = style; }
		public void SetTextColor(Color color) => TextColor = color;
		public void SetHintTextColor(Color color) => HintTextColor = color;
	}

	// An EditText comes with its underline background, which renderers may tint or replace.
	public class EditText : TextView { public EditText() { Background = new Drawable(); } }

	public class Button : TextView { }

	public abstract class AdapterView : Android.Views.View
	{
		public class ItemLongClickEventArgs : EventArgs
		{
			public bool Handled { get; set; } = true;
			public Android.Views.View View { get; internal set; }
			public int Position { get; internal set; }
		}
	}

	// Rows lie one under another, RowHeight pixels each, after the header views (the stand-in adds none).
	public class ListView : AdapterView
	{
		const int RowHeight = 150;
		public event EventHandler<ItemLongClickEventArgs> ItemLongClick;
		public int HeaderViewsCount => 0;
		public int PointToPosition(int x, int y) => y < 0 ? -1 : y / RowHeight;

		// A long press on the row at position from; a drag it starts is let go on the place of the row at to.
		public void PerformDrag(int from, int to)
		{
			var e = new ItemLongClickEventArgs { View = new Android.Views.View(), Position = from };
			ItemLongClick?.Invoke(this, e);
			if (ItemLongClick != null && e.Handled) ReleaseDrag(0, to * RowHeight + RowHeight / 2);
		}
	}
}

namespace Android.App
{
	public class Notification : Java.Lang.Object
	{
		public int SmallIcon { get; internal set; }
		public Bitmap LargeIcon { get; internal set; }
		public string ContentTitle { get; internal set; }
		public string ContentText { get; internal set; }
		public string BigText { get; internal set; }
		public PendingIntent ContentIntent { get; internal set; }
	}

	// The status bar: posted notifications by id.
	public class NotificationManager : Java.Lang.Object
	{
		public IDictionary<int, Notification> Posted { get; } = new Dictionary<int, Notification>();
		public void Notify(int id, Notification notification) { lock (Posted) Posted[id] = notification; }
		public void Cancel(int id) { lock (Posted) Posted.Remove(id); }
	}

	[Flags] public enum PendingIntentFlags { UpdateCurrent = 134217728 }

	public class PendingIntent : Java.Lang.Object
	{
		public int RequestCode { get; private set; }
		public Intent Intent { get; private set; }
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent { RequestCode = requestCode, Intent = intent };
	}
}

namespace Android.Support.V4.App
{
	public class NotificationCompat
	{
		public abstract class Style { internal abstract void Apply(Android.App.Notification n); }

		public class BigTextStyle : Style
		{
			string text;
			public BigTextStyle BigText(string cs) { text = cs; return this; }
			internal override void Apply(Android.App.Notification n) => n.BigText = text;
		}

		public class Builder
		{
			readonly Android.App.Notification n = new Android.App.Notification();
			Style style;
			public Builder(Context context) { }
			public Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }
			public Builder SetLargeIcon(Bitmap icon) { n.LargeIcon = icon; return this; }
			public Builder SetContentTitle(string title) { n.ContentTitle = title; return this; }
			public Builder SetContentText(string text) { n.ContentText = text; return this; }
			public Builder SetStyle(Style s) { style = s; return this; }
			public Builder SetContentIntent(Android.App.PendingIntent intent) { n.ContentIntent = intent; return this; }
			public Android.App.Notification Build() { style?.Apply(n); return n; }
		}
	}
}

namespace Android.Support.V7.App
{
	public class NotificationCompat : Android.Support.V4.App.NotificationCompat
	{
		public new class Builder : Android.Support.V4.App.NotificationCompat.Builder { public Builder(Context context) : base(context) { } }
	}
}
