/*
 * Lists the editing, measuring, aligning, distributing and combining operations the canvas can
 * name, as plain values rather than flags.
 */
namespace ZalmeFen.Controls.ControlCanvas.Model
{
    public enum CanvasOperation
    {
        /// <summary>
        /// CurveFitting is pinned to 0 and every later member counts up by one, so inserting a
        /// member shifts the numbers of all members after it.
        /// </summary>
        CurveFitting = 0,
        Paste,
        Offset,
        Stroke,
        Skew,
        Trim,
        Fillet,
        Rotate,
        Scale,
        Mirror,
        /// <summary>
        /// Mirror and its three axis variants are separate values, not combinable flags, so only
        /// one of them can be held at a time.
        /// </summary>
        MirrorOnXAxis,
        MirrorOnYAxis,
        MirrorOnGivenAxis,
        Explode,
        Break,
        Join,
        Chamfer,
        Extend,
        RectangularArray,
        PolarArray,
        MakeSameSize,
        MakeSameHeight,
        MakeSameWidth,
        Group,
        /// <summary>
        /// Hatch and its four variants sit at consecutive values, so they stay adjacent in any
        /// numeric ordering.
        /// </summary>
        Hatch,
        HatchLine,
        HatchOffset,
        HatchOffsetInOut,
        HatchHelix,
        LinearLengthMeasurement,            // linear length
        AngularLengthMeasurement,           // angular length
        AngleMeasurement,                   // angle
        AreaMeasurement,                    // area
        Pan,
        LineParallelAssociation,            // line parallel association
        MoveToOrigin,                       // 移动形状使其相对于原点进行对齐
        AlignLeftEdge,                      // 左对齐
        AlignRightEdge,                     // 右对齐
        AlignTopEdge,                       // 上对齐
        AlignBottomEdge,                    // 下对齐
        AlignCentersHorizontal,             // 水平中心线对齐
        AlignCentersVertical,               // 垂直中心线对齐
        AlignCentersHorizontalAndVertical,   // 水平和垂直中心线对齐
        DistributeRightEdgesHorizontally,   //右边缘水平平均分布
        DistributeLeftEdgesHorizontally,    //左边缘水平平均分布
        DistributeCenterHorizontally,       //中心水平平均分布
        DistributeHorizontally,             //水平平均分布
        DistributeTopEdgesVertically,       //上边缘垂直平均分布
        DistributeBottomEdgesVertically,    //下边缘垂直平均分布
        DistributeCenterVertically,         //中心垂直平均分布
        DistributeVertically,               //垂直平均分布
        Divide,
        Move,
        RemoveOverlaps,                     //去除重叠
        SimplifyPolylines,                  //简化折线
        SequenceEdit,                       //序列编辑
        Clone,
        Bridge,
        Deform,
        /// <summary>
        /// Union, Difference and Intersection end the list as the combining operations between
        /// shapes.
        /// </summary>
        Union,
        Difference,
        Intersection
    }
}
