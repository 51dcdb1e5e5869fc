using System.Collections.Generic;

namespace ZalmeFen.Controls.ControlCanvas.Model
{
    /// <summary>
    /// LayerMaskedShapes 클래스는 Layer별 형상을 분류해 Light weight clone에서의 shape를 인덱스의 집합으로 가진다.
    /// </summary>
    public class LayerMaskedShapes
    {
        private int layerIndex;
        /// <summary>
        /// The sorted list is created once in the constructor and exposed without a setter, so
        /// callers fill it in place.
        /// </summary>
        private SortedList<int, int> shapeIndices;

        /// <summary> 본 형상이 속한 Layer index </summary>
        internal int LayerIndex { set { layerIndex = value; } get { return layerIndex; } }

        /// <summary> shape의 Index List </summary>
        internal SortedList<int, int> ShapeIndices
        {
            get { return shapeIndices; }
        }

        /// <summary>
        /// 생성자
        /// </summary>
        public LayerMaskedShapes()
        {
            shapeIndices = new SortedList<int, int>();
        }
    }
}
