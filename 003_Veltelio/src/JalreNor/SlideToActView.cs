using System;
using Xamarin.Forms;

namespace JalreNor
{
    /// <summary>
    /// A slide-to-confirm bar: TrackBar fills the view, FillBar grows from the left behind Thumb,
    /// and a horizontal pan over the view moves Thumb. Letting go with Thumb at the right end
    /// raises SlideCompleted; either way Thumb then goes back to the start.
    /// </summary>
    public class SlideToActView : ContentView
    {
        public static readonly BindableProperty ThumbProperty = BindableProperty.Create(nameof(Thumb), typeof(View), typeof(SlideToActView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((SlideToActView)bindable).ReplacePart((View)oldValue, (View)newValue, 2));

        public static readonly BindableProperty TrackBarProperty = BindableProperty.Create(nameof(TrackBar), typeof(View), typeof(SlideToActView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((SlideToActView)bindable).ReplacePart((View)oldValue, (View)newValue, 0));

        public static readonly BindableProperty FillBarProperty = BindableProperty.Create(nameof(FillBar), typeof(View), typeof(SlideToActView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((SlideToActView)bindable).ReplacePart((View)oldValue, (View)newValue, 1));

        readonly Grid layout;
        readonly View[] parts = new View[3];

        /// <summary>
        /// Thumb offset reached by the running pan; Android reports no distance when a pan ends.
        /// </summary>
        double panX;

        public event EventHandler SlideCompleted;

        /// <summary>
        /// The part that is dragged; it is drawn on top.
        /// </summary>
        public View Thumb
        {
            get => (View)GetValue(ThumbProperty);
            set => SetValue(ThumbProperty, value);
        }

        /// <summary>
        /// The background of the whole bar.
        /// </summary>
        public View TrackBar
        {
            get => (View)GetValue(TrackBarProperty);
            set => SetValue(TrackBarProperty, value);
        }

        /// <summary>
        /// Drawn from the left edge up to the right side of Thumb.
        /// </summary>
        public View FillBar
        {
            get => (View)GetValue(FillBarProperty);
            set => SetValue(FillBarProperty, value);
        }

        public SlideToActView()
        {
            layout = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            Content = layout;

            var pan = new PanGestureRecognizer();
            pan.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(pan);

            SizeChanged += OnPartSizeChanged;
        }

        /// <summary>
        /// Keeps the three parts in the grid's single cell in the order track, fill, thumb.
        /// </summary>
        void ReplacePart(View oldView, View newView, int index)
        {
            if (oldView != null)
            {
                oldView.SizeChanged -= OnPartSizeChanged;
                layout.Children.Remove(oldView);
            }

            parts[index] = newView;

            if (newView != null)
            {
                if (index == 1)
                {
                    newView.HorizontalOptions = LayoutOptions.Start;
                    newView.WidthRequest = 0;
                }
                newView.SizeChanged += OnPartSizeChanged;

                var position = 0;
                for (int i = 0; i < index; i++)
                {
                    if (parts[i] != null)
                    {
                        position++;
                    }
                }
                layout.Children.Insert(position, newView);
            }

            MoveThumb(0);
        }

        void OnPartSizeChanged(object sender, EventArgs e)
        {
            MoveThumb(panX);
        }

        /// <summary>
        /// The furthest the thumb can move to the right.
        /// </summary>
        double MaxThumbX()
        {
            var thumb = Thumb;
            if (thumb == null || Width <= 0)
            {
                return 0;
            }

            return Math.Max(0, Width - Padding.HorizontalThickness - thumb.Width - thumb.Margin.HorizontalThickness);
        }

        void MoveThumb(double x)
        {
            var thumb = Thumb;
            if (thumb == null)
            {
                return;
            }

            thumb.TranslationX = x;
            if (FillBar != null && thumb.Width > 0)
            {
                FillBar.WidthRequest = x + thumb.Width + thumb.Margin.HorizontalThickness;
            }
        }

        void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (Thumb == null)
            {
                return;
            }

            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    panX = 0;
                    MoveThumb(0);
                    break;

                case GestureStatus.Running:
                    panX = Math.Min(Math.Max(e.TotalX, 0), MaxThumbX());
                    MoveThumb(panX);
                    break;

                case GestureStatus.Completed:
                    var completed = panX > 0 && panX >= MaxThumbX();
                    ReturnThumb();
                    if (completed)
                    {
                        SlideCompleted?.Invoke(this, EventArgs.Empty);
                    }
                    break;

                case GestureStatus.Canceled:
                    ReturnThumb();
                    break;
            }
        }

        void ReturnThumb()
        {
            panX = 0;
            MoveThumb(0);
        }
    }
}
