using System;
using Xamarin.Forms;

namespace Fentadex.Controls
{
    /// <summary>
    /// Slider whose value snaps to whole steps of StepValue; TrackColor colours the track up to the
    /// thumb.
    /// </summary>
    public class ExtendedSlider : Slider
    {
        public ExtendedSlider()
        {
            ValueChanged += (sender, e) =>
            {
                if (StepValue > 0)
                {
                    Value = Math.Round(e.NewValue / StepValue) * StepValue;
                }
            };
        }

        public double StepValue { get; set; }

        public Color TrackColor
        {
            get { return MinimumTrackColor; }
            set { MinimumTrackColor = value; }
        }
    }
}
