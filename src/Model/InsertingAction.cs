/*
 * Lists what can be inserted on the canvas, with most shape kinds split into several members for
 * different ways of constructing them; values count from zero in declaration order.
 */
namespace ZalmeFen.Controls.ControlCanvas.Model
{
    public enum InsertingAction
    {
        Dot,
        Line2Pt,
        LineContinues2Pt,
        LineSLA,
        LineContinuesSLA,
        Circle2Pt,
        Circle3Pt,
        CircleCR,
        CircleCD,
        CircleTTR,
        ArcSCEA,
        ArcCSEA,
        ArcSEC,
        ArcCRSAEA,
        ArcSET,
        Arc3Pt,
        EllipseCAB,
        EllipseAB,
        EllipticalArcABSAEA,
        EllipticalArcCABSAEA,
        Rectangle2Pt,
        PolylinePoints,
        PolylineLA,
        InscribeSymmetricPolygon,
        CircumscribeSymmetricPolygon,
        BezierPath,
        TextHorizontal,
        Image,
        Logo,
        SimpleText,
        FreehandPath,
        Path,
        PathText,
        Barcode,
        Spiral,
        /// <summary>
        /// Delay, WaitForIO and WriteDigital are not geometric figures, yet they are inserted
        /// through the same enum as the shapes.
        /// </summary>
        Delay,
        WaitForIO,
        WriteDigital,
    }
}
