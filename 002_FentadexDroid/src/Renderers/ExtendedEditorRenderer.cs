/*
 * Renders ExtendedEditor on Android, drawing its border as a GradientDrawable background and
 * toggling the vertical scrollbar. Both are applied when an element attaches and again when their
 * bindable properties change. The border is rebuilt only for border colour, thickness or corner
 * radius changes.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Fentadex.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(ExtendedEditor), typeof(Fentadex.Droid.Renderers.ExtendedEditorRenderer))]

namespace Fentadex.Droid.Renderers
{
    public class ExtendedEditorRenderer : EditorRenderer
    {
        public ExtendedEditorRenderer()
        {
        } 

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            if (Element != null)
            {
                // The cast relies on the ExportRenderer attribute, which registers this renderer
                // only for ExtendedEditor.
                UpdateBorder((ExtendedEditor)Element);
                UpdateScrollability((ExtendedEditor)Element);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
             
            if (e.PropertyName == ExtendedEditor.BorderColorProperty.PropertyName ||
                e.PropertyName == ExtendedEditor.BorderThicknessProperty.PropertyName || 
                e.PropertyName == ExtendedEditor.CornerRadiusProperty.PropertyName)
            {
                UpdateBorder((ExtendedEditor)Element);
            }

            if (e.PropertyName == ExtendedEditor.IsScrollEnabledProperty.PropertyName)
            {
                UpdateScrollability((ExtendedEditor)Element);
            }
        }

        void UpdateBorder(ExtendedEditor element)
        {
            // A new drawable on each call replaces the previous background. It is filled with the
            // element's BackgroundColor, so the editor keeps its colour behind the stroke.
            var border = new GradientDrawable();
            border.SetColor(element.BackgroundColor.ToAndroid());
            // Radius and thickness are doubled before use. For example, CornerRadius 5 gives a
            // 10-pixel radius, and BorderThickness 1 gives a 2-pixel stroke.
            border.SetCornerRadius((float)(element.CornerRadius * 2));
            border.SetStroke(element.BorderThickness * 2, element.BorderColor.ToAndroid());
            Control.Background = border;
        }

        void UpdateScrollability(ExtendedEditor element)
        {
            // This only controls whether the scrollbar is drawn. The text can still scroll when it
            // is disabled.
            Control.VerticalScrollBarEnabled = element.IsScrollEnabled;
        }
    }
}
