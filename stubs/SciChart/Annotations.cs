// Stand-in for SciChart WPF 3.x (commercial, not served here): line annotations keep their
// position; Show and Hide set their visibility.
using System;
using System.Windows;

namespace Abt.Controls.SciChart.Visuals.Annotations
{
    public abstract class AnnotationBase : FrameworkElement
    {
        public IComparable X1 { get; set; } = 0d;
        public IComparable Y1 { get; set; } = 0d;
        public string YAxisId { get; set; }
        public bool IsEditable { get; set; }
        public bool ShowLabel { get; set; }

        public void Show()
        {
            Visibility = Visibility.Visible;
        }

        public void Hide()
        {
            Visibility = Visibility.Collapsed;
        }
    }

    public class VerticalLineAnnotation : AnnotationBase
    {
    }

    public class HorizontalLineAnnotation : AnnotationBase
    {
    }
}
