/*
 * Describes one captured frame: pointers to the raw buffer and to the distortion-corrected buffer,
 * plus the stride, the total byte length, the width, the height and the bit count needed to read
 * them. Each property only stores or returns its field, so nothing checks that these values agree
 * with each other or with the buffers.
 */
using System;

namespace ZalmeFen.Controls.ControlCanvas.Model
{
    /// <summary>
    /// 视频采集从摄像头获取的数据
    /// </summary>
    public class VideoFrameData
    {
        /// <summary>
        /// This is IntPtr.Zero until it is assigned, and the class never allocates or frees the
        /// memory it points to.
        /// </summary>
        private IntPtr frameData;
        /// <summary> 图像数据的地址 </summary>
        public IntPtr FrameData
        {
            set
            {
                frameData = value;
            }
            get { return frameData; }
        }
        private IntPtr dframeData;
        /// <summary> 畸变校正后图像数据的地址 </summary>
        public IntPtr DFrameData
        {
            set
            {
                dframeData = value;
            }
            get { return dframeData; }
        }

        private int stride;
        /// <summary>
        /// BMP图像的按4字节对齐后的步长
        /// </summary>
        public int Stride { get => stride; set => stride = value; }

        /// <summary>
        /// This is not worked out from Stride and Height, so the caller must set it to match them.
        /// </summary>
        private int frameDataLength;
        /// <summary> 图像总大小，单位是字节 </summary>
        public int FrameDataLength
        {
            set
            {
                frameDataLength = value;
            }
            get { return frameDataLength; }
        }

        private int width;
        /// <summary> 图像宽度 </summary>
        public int Width
        {
            set
            {
                width = value;
            }
            get { return width; }
        }

        private int height;
        /// <summary> 图像高度 </summary>
        public int Height
        {
            set
            {
                height = value;
            }
            get { return height; }
        }

        private int bitCount;
        /// <summary> 图像的编码位 </summary>
        public int BitCount
        {
            set
            {
                bitCount = value;
            }
            get { return bitCount; }
        }

    }
}
