using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Gsi.Framework.Shapes;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;

namespace ZalmeFen.Controls.ControlCanvas.Events
{
    /// <summary>
    /// Shapes added, deleted, selected or changed; the list is a copy taken when the event is made.
    /// </summary>
    public class ShapeEventArgs : EventArgs
    {
        public ShapeEventArgs() : this(new GsiShape[0])
        {
        }

        public ShapeEventArgs(GsiShape shape) : this(new[] { shape })
        {
        }

        public ShapeEventArgs(IEnumerable<GsiShape> shapes)
        {
            Shapes = new List<GsiShape>(shapes).AsReadOnly();
        }

        public IList<GsiShape> Shapes { get; private set; }
        /// <summary>The layer the shapes were added to.</summary>
        public GsiLayer Layer { get; set; }
    }

    /// <summary>
    /// Raised before the context menu shows; a handler may replace Menus or set Handled to show its own.
    /// </summary>
    public class ContextMenuRequestedEventArgs : EventArgs
    {
        public ContextMenuRequestedEventArgs(IList<ContextMenuItemInfo> menus, Control control, Point point)
        {
            Menus = menus;
            Control = control;
            Point = point;
        }

        public IList<ContextMenuItemInfo> Menus { get; set; }
        public Control Control { get; private set; }
        /// <summary>Pixel position on Control.</summary>
        public Point Point { get; private set; }
        public bool Handled { get; set; }
    }

    public class ViewportChangeEventArgs : EventArgs
    {
        public ViewportChangeEventArgs(float zoomFactor, float viewOriginX, float viewOriginY)
        {
            ZoomFactor = zoomFactor;
            ViewOriginX = viewOriginX;
            ViewOriginY = viewOriginY;
        }

        public float ZoomFactor { get; private set; }
        public float ViewOriginX { get; private set; }
        public float ViewOriginY { get; private set; }
    }

    /// <summary>
    /// Asks for the text of a resource key; a handler may replace LocalizedString.
    /// </summary>
    public class LocalizeStringEventArgs : EventArgs
    {
        public LocalizeStringEventArgs(string key, string localizedString)
        {
            Key = key;
            LocalizedString = localizedString;
        }

        public string Key { get; private set; }
        public string LocalizedString { get; set; }
    }

    public class CustomShapeEventArgs : EventArgs
    {
        public CustomShapeEventArgs(ICustomShape customShape)
        {
            CustomShape = customShape;
        }

        public ICustomShape CustomShape { get; private set; }
    }
}
