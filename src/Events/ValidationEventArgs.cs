using System;
using System.Collections.Generic;
using Gsi.Framework.Shapes;
using ZalmeFen.Controls.ControlCanvas.Model;

namespace ZalmeFen.Controls.ControlCanvas.Events
{
    /// <summary>
    /// Validation of an acquired point; valid unless a handler says otherwise.
    /// </summary>
    public class PointValidationEventArgs : EventArgs
    {
        public PointValidationEventArgs(float x, float y)
        {
            X = x;
            Y = y;
            PointIsValid = true;
        }

        public float X { get; private set; }
        public float Y { get; private set; }
        public bool PointIsValid { get; set; }
        public string ErrorString { get; set; }
    }

    public class LengthValidationEventArgs : EventArgs
    {
        public LengthValidationEventArgs(float length)
        {
            Length = length;
            LengthIsValid = true;
        }

        public float Length { get; private set; }
        public bool LengthIsValid { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class AngleValidationEventArgs : EventArgs
    {
        public AngleValidationEventArgs(float angle)
        {
            Angle = angle;
            AngleIsValid = true;
        }

        public float Angle { get; private set; }
        public bool AngleIsValid { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>
    /// Validation of picked shapes: a handler removes the unwanted ones from Shapes, which is the caller's own list.
    /// </summary>
    public class ShapeValidationEventArgs : EventArgs
    {
        public ShapeValidationEventArgs(IList<GsiShape> shapes, SelectionMethodInfo selectionInfo)
        {
            Shapes = shapes;
            SelectionInfo = selectionInfo;
        }

        public IList<GsiShape> Shapes { get; private set; }
        public SelectionMethodInfo SelectionInfo { get; private set; }
    }
}
