/*
 * Renders QuickPollChart on Android by following two things: the element's Context property and,
 * inside that context, its Results. Either change calls Invalidate, so OnDraw repaints from
 * whatever data is current. OnDraw splits the view's height evenly among the choices and draws
 * each row from its vote count.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Android.Graphics;
using Fentadex.Controls;
using Fentadex.Model.News;
using Fentadex.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(QuickPollChart), typeof(Fentadex.Droid.Renderers.QuickPollChartRenderer))]

namespace Fentadex.Droid.Renderers
{
    /// <summary>
    /// Android-side renderer for QuickPollChart; draws one bar per choice, in the poll's order,
    /// filled to the choice's share of the votes and labelled with its text, count and percentage.
    /// </summary>
    public class QuickPollChartRenderer : ViewRenderer<QuickPollChart, Android.Views.View>
    {
        readonly Paint trackPaint = new Paint { Color = Colors.Color_383838.ToAndroid() };
        readonly Paint barPaint = new Paint { Color = Colors.Color_6C6C6C.ToAndroid() };
        readonly Paint textPaint = new Paint { Color = Colors.Color_E2E2E2.ToAndroid(), TextSize = (float)(14 * Device.Info.ScalingFactor) };
        /// <summary>
        /// This is the vertical space left below each row, and also the unit for the text's left
        /// indent; it is scaled to the device so it looks the same across densities.
        /// </summary>
        readonly float gap = (float)(2 * Device.Info.ScalingFactor);
        QuickPollContext context;

        public QuickPollChartRenderer()
        {
            // Android view groups skip OnDraw by default, and without this call the chart would
            // never be painted.
            SetWillNotDraw(false);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<QuickPollChart> e)
        {
            base.OnElementChanged(e);
            UpdateContext();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == QuickPollChart.ContextProperty.PropertyName)
            {
                UpdateContext();
            }
        }

        /// <summary>
        /// A vote replaces the results of the context shown, a refresh the whole context; either
        /// draws the chart again.
        /// </summary>
        void UpdateContext()
        {
            // Detaching from the old context stops its later result changes from redrawing a chart
            // that no longer shows it.
            if (context != null)
                context.PropertyChanged -= OnContextPropertyChanged;

            context = Element?.Context;

            if (context != null)
                context.PropertyChanged += OnContextPropertyChanged;

            Invalidate();
        }

        void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to Results redraws the chart; other changes to the context, such as
            // HasUserResponded, leave it as drawn.
            if (e.PropertyName == nameof(QuickPollContext.Results))
                Invalidate();
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);

            var choices = context?.Definition?.Choices;
            if (choices == null || choices.Count == 0)
                return;

            var counts = context.Results?.CountsByChoiceId;
            // With no results, total is 0 and every bar is drawn empty at 0%, but the tracks and
            // labels still appear.
            var total = counts?.Values.Sum() ?? 0;
            var rowHeight = (float)Height / choices.Count;

            for (var i = 0; i < choices.Count; i++)
            {
                var count = 0;
                // A choice missing from the counts keeps a count of 0.
                counts?.TryGetValue(choices[i].Id, out count);
                // For example, a count of 3 out of 12 votes gives a share of 0.25: the bar fills a
                // quarter of the width and the label reads 25%.
                var share = total == 0 ? 0 : (float)count / total;
                var top = i * rowHeight;

                // The text sits inside its bar, about its middle.
                canvas.DrawRect(0, top, Width, top + rowHeight - gap, trackPaint);
                canvas.DrawRect(0, top, Width * share, top + rowHeight - gap, barPaint);
                // The baseline sits a third of the text size below the row's middle, which roughly
                // centres the glyphs vertically; the text starts five gaps in from the left.
                canvas.DrawText(choices[i].Text + ": " + count + " (" + (int)Math.Round(share * 100) + "%)", 5 * gap, top + rowHeight / 2 + textPaint.TextSize / 3, textPaint);
            }
        }
    }
}
