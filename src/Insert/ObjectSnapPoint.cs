using System.Collections.Generic;
using Gsi.Framework.DataStructures;
using Gsi.Framework.Shapes;

namespace ZalmeFen.Controls.ControlCanvas.Insert
{
    /// <summary>
    /// ObjectSnappingPoint 클래스는 SnapDataBase에서 관리되는 점의 정보를 가진다.
    /// </summary>
    public class ObjectSnapPoint : ITwoDTreeElement
    {
        #region properties...

        private ObjectSnappingTypes objectSnapType;
        /// <summary>
        /// 해당 Point가 어떤 objectSnap의 결과로 얻어진 Point인가의 정보를 가진다.
        /// </summary>
        public ObjectSnappingTypes ObjectSnapType
        {
            get { return objectSnapType; }
        }

        private float xVal;
        /// <summary>
        /// Point의 X좌표 값을 가진다.
        /// </summary>
        public float X
        {
            get { return xVal; }
        }

        private float yVal;
        /// <summary>
        /// Point의 Y좌표 값을 가진다.
        /// </summary>
        public float Y
        {
            get { return yVal; }
        }

        private List<GsiShape> snapShapes;
        public List<GsiShape> SnapShapes
        {
            get { return snapShapes; }
            set { snapShapes = value; }
        }
        
        #endregion

        #region constructors...

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="x">Point의 X 좌표 값</param>
        /// <param name="y">Point의 Y 좌표 값</param>
        public ObjectSnapPoint(float x, float y)
        {
            // This constructor leaves SnapShapes null and the snap type at its default value.
            xVal = x;
            yVal = y;
        }

        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="point">도면에 표현될 수 있는 도형의 위치 정보로서 IActionReceiver에서 전달 받아 추출한 현재 Point</param>
        /// <param name="snappedShape">point에 위치한 도형이 속한 형상클래스(Point, Line, Arc 등)</param>
        /// <param name="objectSnapType">ObjectSnap 타입(Intersection, Perpendicular, EndPoint 등)</param>
        public ObjectSnapPoint(GsiPoint point, GsiShape snappedShape, ObjectSnappingTypes objectSnapType)
        {
            xVal = point.X;
            yVal = point.Y;
            this.SnapShapes = new List<GsiShape>();
            this.snapShapes.Add(snappedShape);
            this.objectSnapType = objectSnapType;
        }

        /// <summary>
        /// 해당 Point와 다른 Point의 X, Y좌표가 각각 같으면 true를 리턴하고 그렇지 않을 경우 false를 리턴한다.
        /// </summary>
        /// <param name="point">비교 대상</param>
        /// <returns>비교 대상의 값과 같으면 true</returns>
        public bool EqualXY(ObjectSnapPoint point)
        {
            // Exact float comparison is used here; for a tolerance use InsideThresholdBox.
            if (X == point.X && Y == point.Y) return true;
            return false;
        }

        /// <summary>
        /// 주어진 좌표가 본 Point를 중심으로 한 Threshold Box 내부에 있는지를 판단한다.
        /// </summary>
        public bool InsideThresholdBox(float x, float y, float threshold)
        {
            // The bounds are strict, so a point exactly on the box edge is outside. For example,
            // with X=10 and threshold 2, x=12 gives false.
            if (x > X - threshold && x < X + threshold &&
                y > Y - threshold && y < Y + threshold) return true;
            return false;
        }
        #endregion
    }
}
