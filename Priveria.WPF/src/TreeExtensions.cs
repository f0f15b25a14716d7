/*
 * Extension methods for walking WPF element trees up and down. Going up, GetParentObject takes one
 * step: first the content-element parent, then the framework Parent, then a VisualTreeHelper or
 * LogicalTreeHelper fallback chosen by the requested tree. TryFindParent repeats that step until
 * it reaches a T or null. GetLogicalParentsByAllRoutes lazily yields ancestors and tries several
 * routes at each level, ending with a non-public property read by reflection. Going down,
 * FindChildren walks depth-first through GetChildObjects, which picks logical or visual children
 * by element kind.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Media;

namespace Priveria.WPF
{
    public static class TreeExtensions
    {
        /// <summary>
        /// The value only selects the fallback helper in the switch of GetParentObject; the earlier
        /// steps ignore it.
        /// </summary>
        private enum WpfTreeType { VisualTree = 1, LogicalTree = 2 }

        public static DependencyObject GetVisualParentObject(this DependencyObject child) { return GetParentObject(child, WpfTreeType.VisualTree); }

        public static DependencyObject GetLogicalParentObject(this DependencyObject child) { return GetParentObject(child, WpfTreeType.LogicalTree); }

        private static DependencyObject GetParentObject(DependencyObject child, WpfTreeType treeType)
        {
            if (child == null) return null;

            // Walk up the tree of ContentElements, and then try again with 
            // the parent element when the tree transitions from logical to 
            // visual.
            ContentElement ce = child as ContentElement;
            // Content elements always return from this block, so they never reach the
            // VisualTreeHelper fallback below.
            if (ce != null)
            {
                DependencyObject parent = ContentOperations.GetParent(ce);
                if (parent != null) return parent;

                FrameworkContentElement fce = ce as FrameworkContentElement;
                return fce != null ? fce.Parent : null;
            }

            // Walk up the tree of FrameworkElements, and then try again with 
            // the parent element when the tree transitions from visual to 
            // logical.
            FrameworkElement fe = child as FrameworkElement;
            if (fe != null)
            {
                // A framework element's logical Parent is returned even when the visual tree was
                // requested; the helper switch runs only when Parent is null.
                DependencyObject parent = fe.Parent;
                if (parent != null) return parent;
            }

            // Reached by framework elements without a logical Parent and by every object that is
            // neither a content nor a framework element.
            switch (treeType)
            {
                case WpfTreeType.VisualTree: return VisualTreeHelper.GetParent(child);
                case WpfTreeType.LogicalTree: return LogicalTreeHelper.GetParent(child);
                default: throw new ArgumentOutOfRangeException("treeType");
            }
        }

        public static T TryFindVisualParent<T>(this DependencyObject child) where T : DependencyObject
        {
            return TryFindParent<T>(child, WpfTreeType.VisualTree);
        }

        public static T TryFindLogicalParent<T>(this DependencyObject child) where T : DependencyObject
        {
            return TryFindParent<T>(child, WpfTreeType.LogicalTree);
        }

        private static T TryFindParent<T>(DependencyObject child, WpfTreeType treeType) where T : DependencyObject
        {
            DependencyObject parent = GetParentObject(child, treeType);
            if (parent == null) return null;

            T typedParent = parent as T;
            // Each non-matching ancestor adds one recursion level, and the search ends at the
            // first T or when no parent remains.
            return typedParent != null ? typedParent : TryFindParent<T>(parent, treeType);
        }

        public static T TryFindLogicalParentByAllRoutes<T>(this DependencyObject child) where T : DependencyObject
        {
            foreach (DependencyObject parent in GetLogicalParentsByAllRoutes(child))
            {
                // The enumerator yields one trailing null when every route fails, so this ends the
                // search at the root.
                if (parent == null) return null;
                if (parent is T) return (T)parent;
            }
            return null;
        }

        public static IEnumerable<DependencyObject> GetLogicalParentsByAllRoutes(this DependencyObject child)
        {
            while (child != null)
            {
                DependencyObject parent = LogicalTreeHelper.GetParent(child);

                if (parent == null)
                {
                    // check other options
                    if (child is FrameworkElement) parent = VisualTreeHelper.GetParent(child);
                    if (parent == null && child is ContentElement) parent = ContentOperations.GetParent((ContentElement)child);
                    // Last resort: reads the non-public InheritanceContext through the cached
                    // reflection property.
                    if (parent == null) parent = InheritanceContextProp.GetValue(child, null) as DependencyObject;
                }
                // Advancing before the yield makes the next iteration start from this parent; a
                // null parent is yielded once, and then the loop stops.
                child = parent;
                yield return parent;
            }
        }

        /// <summary>
        /// Looked up once when the type is initialised and shared by all calls.
        /// </summary>
        private static readonly PropertyInfo InheritanceContextProp = typeof(DependencyObject).GetProperty("InheritanceContext", BindingFlags.Instance | BindingFlags.NonPublic);

        //gets the whole visual tree deep-down (not just the immediate children)
        public static IEnumerable<T> FindChildren<T>(this DependencyObject source) where T : DependencyObject
        {
            if (source != null)
            {
                // Pre-order traversal: each match is yielded before its descendants, and every
                // level adds a nested iterator.
                foreach (DependencyObject child in source.GetChildObjects())
                {
                    // Return the child as T (might be null using the as command)
                    if (child != null && child is T) yield return (T)child;

                    // Continue the recursive search, through all levels, on this child object
                    foreach (T childOfChild in FindChildren<T>(child)) yield return childOfChild;
                }

            }
        }

        public static IEnumerable<DependencyObject> GetChildObjects(this DependencyObject parent)
        {
            if (parent == null) yield break;

            // Content and framework elements are walked through logical children only, so their
            // visual-only parts are not visited.
            if (parent is ContentElement || parent is FrameworkElement)
            {
                //use the logical tree for content / framework elements
                foreach (object obj in LogicalTreeHelper.GetChildren(parent))
                {
                    var childDepObj = obj as DependencyObject;
                    // Logical children that are not DependencyObjects, such as plain content
                    // strings, are skipped.
                    if (childDepObj != null) yield return childDepObj;
                }
            }
            else
            {
                //use the visual tree per default
                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                {
                    yield return VisualTreeHelper.GetChild(parent, i);
                }
            }
        }
    }
}
