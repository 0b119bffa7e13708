using System.Windows;

namespace Common.UI.Animations.Easing
{
    // The programs' easings: WPF's own, under the names the screens use.

    public class CircleEase : System.Windows.Media.Animation.CircleEase
    {
        protected override Freezable CreateInstanceCore()
        {
            return new CircleEase();
        }
    }

    public class CubicEase : System.Windows.Media.Animation.CubicEase
    {
        protected override Freezable CreateInstanceCore()
        {
            return new CubicEase();
        }
    }

    public class SineEase : System.Windows.Media.Animation.SineEase
    {
        protected override Freezable CreateInstanceCore()
        {
            return new SineEase();
        }
    }
}
