using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Common.UI.Helpers
{
    public static class TransformHelper
    {
        /// <summary>
        /// Returns the element's render transform of type T, adding one (in a group with the present one) if it has none.
        /// </summary>
        public static T FindOrAddRenderTransform<T>(this UIElement element) where T : Transform, new()
        {
            var current = element.RenderTransform;
            var found = current as T;
            if (found != null)
                return found;
            var group = current as TransformGroup;
            if (group != null && !group.IsFrozen)
            {
                found = group.Children.OfType<T>().FirstOrDefault();
                if (found == null)
                    group.Children.Add(found = new T());
                return found;
            }
            found = new T();
            if (current == null || current.Value.IsIdentity)
            {
                element.RenderTransform = found;
            }
            else
            {
                group = new TransformGroup();
                group.Children.Add(current);
                group.Children.Add(found);
                element.RenderTransform = group;
            }
            return found;
        }
    }
}
