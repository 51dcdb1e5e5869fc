using System;
using System.Collections.Generic;
using Gsi.Framework.Shapes;
using Gsi.Framework.Shapes.Manipulator;
using ZalmeFen.Controls.ControlCanvas.Editor;
using ZalmeFen.Controls.ControlCanvas.Interface;

namespace ZalmeFen.Controls.ControlCanvas.Factory
{
    /// <summary>
    /// Creates the editing action for the selected shapes; override to supply other ones.
    /// </summary>
    public class EditingActionFactory
    {
        /// <summary>
        /// No shape: null; one shape: its own editor; several: a MultipleEditingAction over them.
        /// </summary>
        public virtual IAction CreateEditingAction(IList<GsiShape> shapes)
        {
            if (shapes.Count == 0)
            {
                return null;
            }
            if (shapes.Count == 1)
            {
                return CreateEditingAction(shapes[0]);
            }
            MultipleEditingAction multiple = new MultipleEditingAction();
            multiple.EditingShapeList.AddRange(shapes);
            return multiple;
        }

        /// <summary>
        /// The editor of the shape's kind, or null when the shape cannot be edited.
        /// </summary>
        public virtual ShapeEditingAction CreateEditingAction(GsiShape shape)
        {
            GsiLine line = shape as GsiLine;
            if (line != null)
            {
                return new LineEditingAction { EditingLine = line };
            }
            GsiPolyline polyline = shape as GsiPolyline;
            if (polyline != null)
            {
                // The inserted rectangle carries the scalable manipulator until an edit breaks its shape.
                if (polyline.Closed && polyline.Vertices.Count == 4 && polyline.Manipulator != null && polyline.Manipulator.ManipulatorType == GsiManipulatorType.PolylineCimScalable)
                {
                    return new RectangleEditingAction { EditingRectangle = polyline };
                }
                return new PolylineEditingAction { EditingPolyline = polyline };
            }
            GsiEllipticalArc arc = shape as GsiEllipticalArc;
            if (arc == null)
            {
                return null;
            }
            bool full = Math.Abs(Math.Abs(arc.SweepAngle) - 2 * Math.PI) < 1e-5;
            if (arc.RatioMinorMajor == 1f)
            {
                return full ? (ShapeEditingAction)new CircleEditingAction { EditingCircle = arc } : new ArcEditingAction { EditingArc = arc };
            }
            return full ? (ShapeEditingAction)new EllipseEditingAction { EditingEllipse = arc } : new EllipticalArcEditingAction { EditingEllipticalArc = arc };
        }
    }
}
