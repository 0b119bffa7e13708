using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Common.UI.Helpers;

namespace Common.UI.Animations
{
    public static class AnimationExtensions
    {
        /// <summary>
        /// Starts a list of animations of the element; owner is the element that runs them (the element itself if null).
        /// </summary>
        public static AnimationList CreateAnimationList(this FrameworkElement element, FrameworkElement owner = null)
        {
            return new AnimationList(element, owner ?? element);
        }
    }

    /// <summary>
    /// Animation steps of one element, run together (<see cref="Begin"/>) or one after another
    /// (<see cref="BeginSequential"/>).
    /// </summary>
    public sealed class AnimationList
    {
        #region Fields
        private readonly FrameworkElement _element;
        private readonly FrameworkElement _owner;
        private readonly List<Timeline[]> _steps = new List<Timeline[]>();
        #endregion

        internal AnimationList(FrameworkElement element, FrameworkElement owner)
        {
            _element = element;
            _owner = owner;
        }

        public AnimationList EasingMarginSlideTo(int milliseconds, double left, double top, double right, double bottom,
            IEasingFunction easing = null, FillBehavior fillBehavior = FillBehavior.HoldEnd)
        {
            var animation = new ThicknessAnimation(new Thickness(left, top, right, bottom), Duration(milliseconds))
            {
                EasingFunction = easing,
                FillBehavior = fillBehavior
            };
            return AddStep(Target(animation, _element, FrameworkElement.MarginProperty));
        }

        public AnimationList EasingFadeIn(int milliseconds, IEasingFunction easing = null)
        {
            return AddStep(Target(new DoubleAnimation(1, Duration(milliseconds)) { EasingFunction = easing }, _element, UIElement.OpacityProperty));
        }

        public AnimationList EasingFadeOut(int milliseconds, IEasingFunction easing = null)
        {
            return AddStep(Target(new DoubleAnimation(0, Duration(milliseconds)) { EasingFunction = easing }, _element, UIElement.OpacityProperty));
        }

        public AnimationList EasingRenderTranslationSlideTo(int milliseconds, double? x, double? y = null, IEasingFunction easing = null)
        {
            var transform = _element.FindOrAddRenderTransform<TranslateTransform>();
            var step = new List<Timeline>();
            if (x.HasValue)
                step.Add(Target(new DoubleAnimation(x.Value, Duration(milliseconds)) { EasingFunction = easing }, transform, TranslateTransform.XProperty));
            if (y.HasValue)
                step.Add(Target(new DoubleAnimation(y.Value, Duration(milliseconds)) { EasingFunction = easing }, transform, TranslateTransform.YProperty));
            if (step.Count == 0)
                step.Add(new ParallelTimeline { Duration = Duration(milliseconds) });
            return AddStep(step.ToArray());
        }

        /// <summary>A pause of the given length.</summary>
        public AnimationList Wait(int milliseconds, FillBehavior fillBehavior)
        {
            return AddStep(new ParallelTimeline { Duration = Duration(milliseconds), FillBehavior = fillBehavior });
        }

        /// <summary>Runs all steps at once; done is called when the last one ends.</summary>
        public Storyboard Begin(EventHandler done = null)
        {
            return Run(false, done);
        }

        /// <summary>Runs the steps one after another; done is called when the last one ends.</summary>
        public Storyboard BeginSequential(EventHandler done = null)
        {
            return Run(true, done);
        }

        private Storyboard Run(bool sequential, EventHandler done)
        {
            var storyboard = new Storyboard();
            var start = TimeSpan.Zero;
            foreach (var step in _steps)
            {
                var length = TimeSpan.Zero;
                foreach (var timeline in step)
                {
                    timeline.BeginTime = start;
                    storyboard.Children.Add(timeline);
                    if (timeline.Duration.HasTimeSpan && timeline.Duration.TimeSpan > length)
                        length = timeline.Duration.TimeSpan;
                }
                if (sequential)
                    start += length;
            }
            if (done != null)
                storyboard.Completed += done;
            storyboard.Begin(_owner, true);
            return storyboard;
        }

        private AnimationList AddStep(params Timeline[] step)
        {
            _steps.Add(step);
            return this;
        }

        private static Timeline Target(Timeline animation, DependencyObject target, DependencyProperty property)
        {
            Storyboard.SetTarget(animation, target);
            Storyboard.SetTargetProperty(animation, new PropertyPath(property));
            return animation;
        }

        private static Duration Duration(int milliseconds)
        {
            return new Duration(TimeSpan.FromMilliseconds(milliseconds));
        }
    }
}
