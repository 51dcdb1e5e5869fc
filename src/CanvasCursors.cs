/*
 * Builds custom mouse cursors once, the first time the class is used, and hands them out by cursor
 * type. The static constructor runs each loader. Most loaders draw black lines on a 32x32 bitmap
 * centred on pixel (15,15), turn the bitmap into an icon handle, wrap that in a Cursor and store
 * it in a static field. The two hand cursors come from icon resources instead. GetCursor maps a
 * CanvasCursorType to one of these fields.
 */
using System.Drawing;
using System.Windows.Forms;
using ZalmeFen.Controls.ControlCanvas.Model;
namespace ZalmeFen.Controls.ControlCanvas
{
	public sealed class CanvasCursors
	{
		/// <summary>
		/// Draws a plus whose arms reach 10 pixels from the centre, spanning 5 to 25 on each axis,
		/// plus a 6x6 square from 12 to 18 that frames the crossing point.
		/// </summary>
		private static void LoadSelectingCursor()
		{
			Bitmap bitmap = new Bitmap(32, 32);
			Graphics graphics = Graphics.FromImage(bitmap);
			Pen pen = new Pen(Color.Black);
			int centerX = 15;
			int centerY = 15;
			int armLength = 10;
			graphics.DrawLine(pen, centerX, centerY + armLength, centerX, centerY - armLength);
			graphics.DrawLine(pen, centerX - armLength, centerY, centerX + armLength, centerY);
			graphics.DrawRectangle(pen, 12, 12, 6, 6);
			CanvasCursors.selectingCursor = new Cursor(bitmap.GetHicon());
			bitmap.Dispose();
			pen.Dispose();
		}

		private static void LoadInsertingCursor()
		{
			Bitmap bitmap = new Bitmap(32, 32);
			Graphics graphics = Graphics.FromImage(bitmap);
			Pen pen = new Pen(Color.Black);
			// Both lines run from 0 to 30 and cross at 15, so this cross nearly fills the bitmap
			// and has no centre box.
			graphics.DrawLine(pen, 15, 0, 15, 30);
			graphics.DrawLine(pen, 0, 15, 30, 15);
			CanvasCursors.insertingCursor = new Cursor(bitmap.GetHicon());
			bitmap.Dispose();
			pen.Dispose();
		}

		private static void LoadMovingCursor()
		{
			Bitmap bitmap = new Bitmap(32, 32);
			Graphics graphics = Graphics.FromImage(bitmap);
			Pen pen = new Pen(Color.Black);
			int centerX = 15;
			int centerY = 15;
			int armLength = 10;
			int arrowheadRows = 4;
			graphics.DrawLine(pen, centerX, centerY - armLength, centerX, centerY + armLength);
			graphics.DrawLine(pen, centerX - armLength, centerY, centerX + armLength, centerY);
			// Each pass draws one row of all four arrowheads, i pixels in from a tip and i pixels
			// wide on each side. For the top tip at y=5, row i=1 sits at y=6 and spans x 14 to 16,
			// and row 4 sits at y=9 and spans x 11 to 19. The rows form a triangle that widens
			// toward the centre.
			for (int i = 1; i <= arrowheadRows; i++)
			{
				graphics.DrawLine(pen, centerX - i, centerY - armLength + i, centerX + i, centerY - armLength + i);
				graphics.DrawLine(pen, centerX - i, centerY + armLength - i, centerX + i, centerY + armLength - i);
				graphics.DrawLine(pen, centerX - armLength + i, centerY - i, centerX - armLength + i, centerY + i);
				graphics.DrawLine(pen, centerX + armLength - i, centerY - i, centerX + armLength - i, centerY + i);
			}
			CanvasCursors.movingCursor = new Cursor(bitmap.GetHicon());
			bitmap.Dispose();
			pen.Dispose();
		}

		/// <summary>
		/// Vertical arm only, with the same four-row arrowheads at the top and bottom tips.
		/// </summary>
		private static void LoadSizeNSCursor()
		{
			Bitmap bitmap = new Bitmap(32, 32);
			Graphics graphics = Graphics.FromImage(bitmap);
			Pen pen = new Pen(Color.Black);
			int centerX = 15;
			int centerY = 15;
			int armLength = 10;
			int arrowheadRows = 4;
			graphics.DrawLine(pen, centerX, centerY - armLength, centerX, centerY + armLength);
			for (int i = 1; i <= arrowheadRows; i++)
			{
				graphics.DrawLine(pen, centerX - i, centerY - armLength + i, centerX + i, centerY - armLength + i);
				graphics.DrawLine(pen, centerX - i, centerY + armLength - i, centerX + i, centerY + armLength - i);
			}
			CanvasCursors.sizeNSCursor = new Cursor(bitmap.GetHicon());
			bitmap.Dispose();
			pen.Dispose();
		}

		/// <summary>
		/// Horizontal counterpart of the vertical cursor, with arrowheads at the left and right
		/// tips.
		/// </summary>
		private static void LoadSizeEWCursor()
		{
			Bitmap bitmap = new Bitmap(32, 32);
			Graphics graphics = Graphics.FromImage(bitmap);
			Pen pen = new Pen(Color.Black);
			int centerX = 15;
			int centerY = 15;
			int armLength = 10;
			int arrowheadRows = 4;
			graphics.DrawLine(pen, centerX - armLength, centerY, centerX + armLength, centerY);
			for (int i = 1; i <= arrowheadRows; i++)
			{
				graphics.DrawLine(pen, centerX - armLength + i, centerY - i, centerX - armLength + i, centerY + i);
				graphics.DrawLine(pen, centerX + armLength - i, centerY - i, centerX + armLength - i, centerY + i);
			}
			CanvasCursors.sizeEWCursor = new Cursor(bitmap.GetHicon());
			bitmap.Dispose();
			pen.Dispose();
		}

		/// <summary>
		/// The release and drag icons are converted to bitmaps so that GetHicon can supply the
		/// handles for the open-hand and closed-hand cursors.
		/// </summary>
		private static void LoadHandCursors()
		{
			Icon panCurRelease = CursorResources.panCurRelease;
			Icon panCurDrag = CursorResources.panCurDrag;
			Bitmap bitmap = panCurRelease.ToBitmap();
			Bitmap bitmap2 = panCurDrag.ToBitmap();
			CanvasCursors.openHandCursor = new Cursor(bitmap.GetHicon());
			CanvasCursors.closedHandCursor = new Cursor(bitmap2.GetHicon());
		}

		/// <summary>
		/// Selecting and any value not listed here return the standard system arrow. Every other
		/// listed type returns the cursor field its loader filled.
		/// </summary>
		public static Cursor GetCursor(CanvasCursorType canvasCursorType)
		{
			switch (canvasCursorType)
			{
			case CanvasCursorType.Selecting:
				return Cursors.Arrow;
			case CanvasCursorType.Moving:
				return CanvasCursors.movingCursor;
			case CanvasCursorType.Inserting:
				return CanvasCursors.insertingCursor;
			case CanvasCursorType.SizeNS:
				return CanvasCursors.sizeNSCursor;
			case CanvasCursorType.SizeEW:
				return CanvasCursors.sizeEWCursor;
			case CanvasCursorType.OpenHand:
				return CanvasCursors.openHandCursor;
			case CanvasCursorType.ClosedHand:
				return CanvasCursors.closedHandCursor;
			default:
				return Cursors.Arrow;
			}
		}

		/// <summary>
		/// Runs once, before the first call to GetCursor. Each loader writes only its own fields,
		/// so the order of the calls does not change the result.
		/// </summary>
		static CanvasCursors()
		{
			CanvasCursors.LoadSelectingCursor();
			CanvasCursors.LoadMovingCursor();
			CanvasCursors.LoadInsertingCursor();
			CanvasCursors.LoadSizeNSCursor();
			CanvasCursors.LoadSizeEWCursor();
			CanvasCursors.LoadHandCursors();
		}

		/// <summary>
		/// The private constructor prevents instances, so the class is used only through its static
		/// members.
		/// </summary>
		private CanvasCursors()
		{
		}

		private static Cursor selectingCursor;

		private static Cursor movingCursor;

		private static Cursor sizeNSCursor;

		private static Cursor sizeEWCursor;

		private static Cursor insertingCursor;

		private static System.Windows.Forms.Cursor openHandCursor;

		private static System.Windows.Forms.Cursor closedHandCursor;
	}
}
