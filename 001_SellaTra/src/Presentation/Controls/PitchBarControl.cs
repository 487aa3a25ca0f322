using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using System.Globalization;

namespace SellaTra.Presentation.Controls
{
    /// <summary>
    /// Control that displays a pitch bar with warning and value indicators.
    /// </summary>
    public class PitchBarControl : Control
    {
        /// <summary>
        /// Property for rotation.
        /// </summary>
        public static readonly StyledProperty<double> RotationProperty =
            AvaloniaProperty.Register<PitchBarControl, double>(nameof(Rotation), 0);
        /// <summary>
        /// Gets or sets the rotation angle.
        /// </summary>
        public double Rotation
        {
            get => GetValue(RotationProperty);
            set => SetValue(RotationProperty, value);
        }

        /// <summary>
        /// Property for minimum value.
        /// </summary>
        public static readonly StyledProperty<double> MinProperty =
            AvaloniaProperty.Register<PitchBarControl, double>(nameof(Min), 0);

        /// <summary>
        /// Property for maximum value.
        /// </summary>
        public static readonly StyledProperty<double> MaxProperty =
            AvaloniaProperty.Register<PitchBarControl, double>(nameof(Max), 2000);

        /// <summary>
        /// Property for current value.
        /// </summary>
        public static readonly StyledProperty<double> ValueProperty =
            AvaloniaProperty.Register<PitchBarControl, double>(nameof(Value), 0);

        /// <summary>
        /// Property for warning value.
        /// </summary>
        public static readonly StyledProperty<double> WarningValueProperty =
            AvaloniaProperty.Register<PitchBarControl, double>(nameof(WarningValue), 0);

        /// <summary>
        /// Property for primary color brush.
        /// </summary>
        public static readonly StyledProperty<IBrush> PrimaryColorProperty =
            AvaloniaProperty.Register<PitchBarControl, IBrush>(nameof(PrimaryColor), Brushes.Gray);

        /// <summary>
        /// Property for value color brush.
        /// </summary>
        public static readonly StyledProperty<IBrush> ValueColorProperty =
            AvaloniaProperty.Register<PitchBarControl, IBrush>(nameof(ValueColor), Brushes.Yellow);

        /// <summary>
        /// Property for text to display.
        /// </summary>
        public static readonly StyledProperty<string> TextProperty =
            AvaloniaProperty.Register<PitchBarControl, string>(nameof(Text), string.Empty);

        /// <summary>
        /// Property for warning state.
        /// </summary>
        public static readonly StyledProperty<bool> WarningActiveProperty =
            AvaloniaProperty.Register<PitchBarControl, bool>(nameof(WarningActive), false);

        /// <summary>
        /// Property for stroke size.
        /// </summary>
        public static readonly StyledProperty<double> StrokeSizeProperty =
            AvaloniaProperty.Register<PitchBarControl, double>(nameof(StrokeSize), 30);

        /// <summary>
        /// Property for text color.
        /// </summary>
        public static readonly StyledProperty<IBrush> TextColorProperty =
            AvaloniaProperty.Register<PitchBarControl, IBrush>(nameof(TextColor), Brushes.WhiteSmoke);

        /// <summary>
        /// Property for text size.
        /// </summary>
        public static readonly StyledProperty<double> TextSizeProperty =
            AvaloniaProperty.Register<PitchBarControl, double>(nameof(TextSize));

        /// <summary>
        /// Gets or sets the unit displayed in the text.
        /// </summary>
        public string TextUnit { get; set; } = "mm/m";

        /// <summary>
        /// Gets or sets the format string for text.
        /// </summary>
        public string TextFormat { get; set; } = "N0";

        /// <summary>
        /// Gets or sets the minimum value.
        /// </summary>
        public double Min
        {
            get => GetValue(MinProperty);
            set => SetValue(MinProperty, value);
        }

        /// <summary>
        /// Gets or sets the maximum value.
        /// </summary>
        public double Max
        {
            get => GetValue(MaxProperty);
            set => SetValue(MaxProperty, value);
        }

        /// <summary>
        /// Gets or sets the current value.
        /// </summary>
        public double Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Gets or sets the warning value.
        /// </summary>
        public double WarningValue
        {
            get => GetValue(WarningValueProperty);
            set => SetValue(WarningValueProperty, value);
        }

        /// <summary>
        /// Gets or sets the primary color brush.
        /// </summary>
        public IBrush PrimaryColor
        {
            get => GetValue(PrimaryColorProperty);
            set => SetValue(PrimaryColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the value color brush.
        /// </summary>
        public IBrush ValueColor
        {
            get => GetValue(ValueColorProperty);
            set => SetValue(ValueColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the text to display.
        /// </summary>
        public string Text
        {
            get => GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>
        /// Gets or sets the warning state.
        /// </summary>
        public bool WarningActive
        {
            get => GetValue(WarningActiveProperty);
            set => SetValue(WarningActiveProperty, value);
        }

        /// <summary>
        /// Gets or sets the stroke size.
        /// </summary>
        public double StrokeSize
        {
            get => GetValue(StrokeSizeProperty);
            set => SetValue(StrokeSizeProperty, value);
        }

        /// <summary>
        /// Gets or sets the text color.
        /// </summary>
        public IBrush TextColor
        {
            get => GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        /// <summary>
        /// Gets or sets the text size.
        /// </summary>
        public double TextSize
        {
            get => GetValue(TextSizeProperty);
            set => SetValue(TextSizeProperty, value);
        }

        /// <summary>
        /// Changing any of these properties requests a redraw.
        /// </summary>
        static PitchBarControl()
        {
            AffectsRender<PitchBarControl>(
                RotationProperty,
                ValueProperty,
                MinProperty,
                MaxProperty,
                WarningValueProperty,
                PrimaryColorProperty,
                ValueColorProperty,
                TextProperty,
                WarningActiveProperty,
                StrokeSizeProperty,
                TextColorProperty,
                TextSizeProperty);
        }

        /// <summary>
        /// Renders the pitch bar control.
        /// </summary>
        /// <param name="context">The drawing context.</param>
        public override void Render(DrawingContext context)
        {
            var bounds = Bounds;
            double stroke = StrokeSize;
            double centerY = bounds.Height / 2;

            // When TextSize is left at 0 and the stroke is under 50, the text size follows the
            // stroke: stroke 30 gives 22. With a stroke of 50 or more and TextSize 0, the size
            // stays 0.
            double textSize = TextSize == 0 && stroke < 50 ? stroke - 8 : TextSize;
            var typeface = new Typeface("Arial", FontStyle.Normal, FontWeight.Normal, FontStretch.Normal);

            var center = bounds.Center;
            // Degrees are converted to radians for Matrix.CreateRotation, so 90 becomes about
            // 1.5708.
            double angle = Rotation * Math.PI / 180.0;

            // Create a transform: translate to center, rotate, translate back
            var transform = Matrix.CreateTranslation(-center.X, -center.Y) *
                            Matrix.CreateRotation(angle) *
                            Matrix.CreateTranslation(center.X, center.Y);

            // The rotation applies only inside this block, so the bar turns while the value text
            // drawn afterwards stays level.
            using (context.PushTransform(transform))
            {
                // The bar turns red only when the warning is enabled and Value is strictly above
                // WarningValue; a value equal to the limit keeps ValueColor. The bar runs from 1/8
                // to 7/8 of the width. For width 200 that is 25 to 175, and the round caps add
                // half the stroke at each end, so stroke 30 reaches 10 to 190.
                var pen = new Pen(WarningActive && Value > WarningValue ? new SolidColorBrush(Color.Parse("#d44a2b")) : ValueColor, stroke, lineCap: PenLineCap.Round);

                // Adjust line size to fit exactly within the control bounds
                context.DrawLine(pen, new Point(bounds.Width / 8, centerY), new Point(bounds.Width * 0.875, centerY));
            }

            // Draw text/value
            var text = new FormattedText(
                $"{Value:F2} {TextUnit}",
                CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight,
                typeface,
                textSize,
                TextColor)
            {
                TextAlignment = TextAlignment.Center,
            };
            // The text shows Value with two decimals and TextUnit; the decimal separator follows
            // the current culture. It is centred by shifting left half its measured width and
            // always sits 30 units above the bar's centre line, whatever the stroke size.
            context.DrawText(text, new Point((bounds.Width / 2) - text.Width / 2, centerY - 30));
        }
    }
}
