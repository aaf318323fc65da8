// Stands in for the theme library's LoadingIndicator (not served): a turning dashed ring in the
// theme's accent colour, shown and turning while IsActive is true, collapsed otherwise.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace libthemes.Controls.Loaders
{
    public class LoadingIndicator : UserControl
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool),
            typeof(LoadingIndicator), new PropertyMetadata(true, (d, e) => ((LoadingIndicator)d).Update()));

        private readonly RotateTransform _rotation = new RotateTransform();

        public LoadingIndicator()
        {
            var ring = new Ellipse
            {
                Width = 40,
                Height = 40,
                StrokeThickness = 4,
                StrokeDashArray = new DoubleCollection { 3, 2 },
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = _rotation
            };
            ring.SetResourceReference(Shape.StrokeProperty, "BDSolidColorBrush");
            Content = ring;
            Update();
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        private void Update()
        {
            Visibility = IsActive ? Visibility.Visible : Visibility.Collapsed;
            _rotation.BeginAnimation(RotateTransform.AngleProperty, IsActive
                ? new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever }
                : null);
        }
    }
}
