using System.Windows.Media;
using System.Windows;

namespace Priveria.WPF
{
    public static class Extensions
    {
        /// <summary>
        /// Transforms a Rect
        /// </summary>
        /// <param name="transform">the transform to apply</param>
        /// <param name="rect">The rectangle to transform</param>
        /// <returns>bounds describing rect as transformed by <paramref name="transform"/></returns>
        public static Rect Transform(this RotateTransform transform, Rect rect)
        {
            var topLeft = transform.Transform(rect.TopLeft);
            var bottomRight = transform.Transform(rect.BottomRight);
            // A rotation that is not a multiple of 90 degrees moves the other two corners outside
            // these two, so the bounds take in all four.
            var bounds = new Rect(topLeft, bottomRight);
            bounds.Union(transform.Transform(rect.TopRight));
            bounds.Union(transform.Transform(rect.BottomLeft));
            return bounds;
        }

        /// <summary>
        /// Returns the hit element or its nearest visual ancestor of type T, or null when nothing
        /// is hit. The point is relative to reference.
        /// </summary>
        public static T TryFindFromPoint<T>(UIElement reference, Point point) where T : DependencyObject
        {
            var element = reference.InputHitTest(point) as DependencyObject;
            if (element == null)
            {
                return default(T);
            }
            if (element is T)
            {
                return (T)element;
            }
            return element.TryFindVisualParent<T>();
        }

        /// <summary>
        /// Looks for the name below each logical ancestor in turn, from the nearest upward. The
        /// child's own subtree is only searched through its parent.
        /// </summary>
        public static DependencyObject FindDependencyObjectUpLogicalTree(this DependencyObject child, string name)
        {
            var parent = LogicalTreeHelper.GetParent(child);
            if (parent == null)
            {
                //no further tree
                return null;
            }
            var match = LogicalTreeHelper.FindLogicalNode(parent, name);
            if (match != null)
            {
                return match;
            }
            else
            {
                //recurse upwards
                return FindDependencyObjectUpLogicalTree(parent, name);
            }
        }
    }
}
