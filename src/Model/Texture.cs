/*
 * Links a texture id to the image id it is tied to, along with that image's width, height and
 * change sequence number. All five values are set only by the constructor and can be read but not
 * written afterwards.
 */
using System.Threading;

namespace ZalmeFen.Controls.ControlCanvas.Model
{
    internal class Texture
	{
		uint textureId;
		int associatedImageId;
		int imageDataChangeSequenceId;
		int imageWidth;
		int imageHeight;

        public uint TextureId { get => textureId; }
        public int AssociatedImageId { get => associatedImageId; }
        public int ImageDataChangeSequenceId { get => imageDataChangeSequenceId; }
        public int ImageWidth { get => imageWidth; }
        public int ImageHeight { get => imageHeight; }

        public Texture(uint textureId, int associatedImageId, int imageDataChangeSequenceId, int imageWidth, int imageHeight)
		{
			this.associatedImageId = associatedImageId;
			this.textureId = textureId;
			this.imageDataChangeSequenceId = imageDataChangeSequenceId;
			this.imageWidth = imageWidth;
			this.imageHeight = imageHeight;
		}
        #region public override 虚方法重写
        public override string ToString()
		{
			// The numbers are formatted with the current thread's culture. For image 3 and texture
			// 7 this gives "Image Id = 3, Texture Id = 7".
			return ("Image Id = " + associatedImageId.ToString(Thread.CurrentThread.CurrentCulture)) + ", Texture Id = " + textureId.ToString(Thread.CurrentThread.CurrentCulture);
		}
        #endregion
    }
}
