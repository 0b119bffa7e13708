// Stand-in for the drag-and-drop package GongSolutions.Wpf.DragDrop (gong-wpf-dragdrop), which is not served
// here. It has only the surface the program calls: IDropTarget, IDropInfo and the attached properties
// DragDrop.IsDropTarget and DragDrop.DropHandler. It handles drops from outside the program only.
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);

        void Drop(IDropInfo dropInfo);
    }

    public interface IDropInfo
    {
        /// <summary>The dragged data (the WPF data object of the drag).</summary>
        object Data { get; }

        /// <summary>What the drop target allows; the handler sets it in DragOver.</summary>
        DragDropEffects Effects { get; set; }
    }

    public sealed class DropInfo : IDropInfo
    {
        public DropInfo(DragEventArgs e)
        {
            Data = e.Data;
            Effects = DragDropEffects.None;
        }

        public object Data { get; private set; }

        public DragDropEffects Effects { get; set; }
    }

    public static class DragDrop
    {
        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static bool GetIsDropTarget(UIElement target)
        {
            return (bool)target.GetValue(IsDropTargetProperty);
        }

        public static void SetIsDropTarget(UIElement target, bool value)
        {
            target.SetValue(IsDropTargetProperty, value);
        }

        public static IDropTarget GetDropHandler(UIElement target)
        {
            return (IDropTarget)target.GetValue(DropHandlerProperty);
        }

        public static void SetDropHandler(UIElement target, IDropTarget value)
        {
            target.SetValue(DropHandlerProperty, value);
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.AllowDrop = (bool)e.NewValue;
            element.DragEnter -= OnDragOver;
            element.DragOver -= OnDragOver;
            element.Drop -= OnDrop;
            if ((bool)e.NewValue)
            {
                element.DragEnter += OnDragOver;
                element.DragOver += OnDragOver;
                element.Drop += OnDrop;
            }
        }

        private static void OnDragOver(object sender, DragEventArgs e)
        {
            var handler = GetDropHandler((UIElement)sender);
            if (handler == null)
                return;
            var info = new DropInfo(e);
            handler.DragOver(info);
            e.Effects = info.Effects;
            e.Handled = true;
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            var handler = GetDropHandler((UIElement)sender);
            if (handler == null)
                return;
            var info = new DropInfo(e);
            handler.Drop(info);
            e.Effects = info.Effects;
            e.Handled = true;
        }
    }
}
