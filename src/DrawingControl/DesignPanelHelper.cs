/*
 * Provides two attached properties and two breadth-first visual-tree searches. Setting
 * IsCenterScaling on a Control registers a Loaded handler. When the control loads, the handler
 * searches its visual tree for the first DesignPanel and copies the new flag value onto that
 * panel's own IsCenterScaling. WidthRatio is a plain attached double that defaults to 1 and has no
 * change handler. Both search methods return the shallowest match, and they check the starting
 * node itself before its children.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ZalmeFen.Controls.ControlCanvas.DrawingControl
{
    public class DesignPanelHelper
    {
        public static readonly DependencyProperty WidthRatioProperty = DependencyProperty.RegisterAttached(
            "WidthRatio", typeof(double), typeof(DesignPanelHelper), new FrameworkPropertyMetadata(1D));

        public static double GetWidthRatio(DependencyObject dpo)
        {
            return (double)dpo.GetValue(WidthRatioProperty);
        }

        public static void SetWidthRatio(DependencyObject dpo, double value)
        {
            dpo.SetValue(WidthRatioProperty, value);
        }

        /// <summary>
        /// The default is true, and WPF does not raise the change callback for a default value, so
        /// a DesignPanel only receives the flag from this helper once the flag is explicitly set.
        /// </summary>
        public static readonly DependencyProperty IsCenterScalingProperty = DependencyProperty.RegisterAttached(
            "IsCenterScaling", typeof(bool), typeof(DesignPanelHelper), new PropertyMetadata(true, OnIsCenterScalingChanged));

        public static bool GetIsCenterScaling(DependencyObject dpo)
        {
            return (bool)dpo.GetValue(IsCenterScalingProperty);
        }
        public static void SetIsCenterScaling(DependencyObject dpo, bool value)
        {
            dpo.SetValue(IsCenterScalingProperty, value);
        }

        /// <summary>
        /// The flag is not pushed right away but inside the control's Loaded event, by which point
        /// its visual tree can be searched. The lambda captures this change's NewValue, so the
        /// value it copies is the one from the change that registered it.
        /// </summary>
        private static void OnIsCenterScalingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var dpo = d as Control;

            RoutedEventHandler sizeChangedEventHandler = (sender, e1) =>
            {
                DesignPanel advanceCanvas = FindVisualChild<DesignPanel>(d);
                if (advanceCanvas != null)
                {
                    advanceCanvas.IsCenterScaling = (bool)(e.NewValue);
                }
            };
            dpo.Loaded -= sizeChangedEventHandler;
            dpo.Loaded += sizeChangedEventHandler;
        }

        /// <summary>
        /// This is a queue-based breadth-first walk. For a tree Border &gt; Grid &gt; [DesignPanel,
        /// StackPanel &gt; DesignPanel], the DesignPanel at depth 2 is returned before the nested
        /// one. It returns null for a null parent or when no node matches.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            Queue<DependencyObject> nodes = new Queue<DependencyObject>();
            nodes.Enqueue(parent);

            while (nodes.Count > 0)
            {
                DependencyObject current = nodes.Dequeue();
                if (current is T)
                {
                    return (T)current;
                }

                int childDependencyObjectNums = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < childDependencyObjectNums; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    nodes.Enqueue(child);
                }
            }
            return null;
        }

        /// <summary>
        /// Gives the same result as FindVisualChild, but uses an as-cast instead of an is-check.
        /// </summary>
        public static T FindControl<T>(DependencyObject root) where T : DependencyObject
        {
            if (root == null) return null;
            // 广度优先
            Queue<DependencyObject> visualTreeNodes = new Queue<DependencyObject>();
            visualTreeNodes.Enqueue(root);
            while (visualTreeNodes.Count > 0)
            {
                var visualTreeNode = visualTreeNodes.Dequeue();
                var element = visualTreeNode as T;
                if (element != null)
                {
                    return element;
                }

                int childNums = VisualTreeHelper.GetChildrenCount(visualTreeNode);
                for (int i = 0; i < childNums; i++)
                {
                    visualTreeNodes.Enqueue(VisualTreeHelper.GetChild(visualTreeNode, i));
                }
            }
            return null;
        }
    }
}
