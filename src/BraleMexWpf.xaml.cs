/*
 * Hosts a BraleMex drawing canvas inside a WPF user control and exposes commands that add shapes,
 * clear the drawing, load an image and draw text or marks. InitControls creates the canvas once,
 * stores it in the Canvas dependency property and routes its mouse-down, selection and
 * context-menu events to handlers here. Mouse-down records the clicked point in canvas
 * coordinates. ShowCircel, ShowLine and ShowRectangle1 then place fixed-size shapes at that point,
 * each inside one undo token. A context-menu request builds a fresh WinForms menu from Items plus
 * the menus the canvas supplies, and a click on a leaf entry runs that entry's action and disposes
 * the menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Drawing;
using Gsi.Framework;
using System.Windows.Forms;
using Gsi.Framework.Shapes.Manipulator;
using Gsi.Framework.Factory;
using Gsi.Framework.Shapes;
using System.Collections;
using ZalmeFen.Controls.ControlCanvas.Model;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Events;
using DPoint = System.Drawing.Point;
using System.Collections.ObjectModel;

namespace ZalmeFen.Controls.ControlCanvas
{
    /// <summary>
    ///  Wpf 캔버스 컨트롤
    /// </summary>
    public partial class BraleMexWpf : System.Windows.Controls.UserControl, IShapeDrawGraphic
    {
        /// <summary>
        /// Menu currently shown for the canvas. It is replaced on each context-menu request and
        /// disposed after a leaf entry is clicked.
        /// </summary>
        private ContextMenuStrip canvasContextMenuStrip;
        public BraleMexWpf()
        {
            InitializeComponent();
            InitControls();
        }
        private void InitControls()
        {
            // Returns early when Canvas is already set, so a second call neither creates another
            // canvas nor subscribes the handlers twice.
            if (Canvas != null)
                return;

            // 캔버스 초기화
            Canvas = new BraleMex();
            winhost.Child = Canvas as BraleMex;

            // Kept in CustomShape so that OpenImage can later set its image.
            CustomShape = new CameraCustomShape();
            Canvas.AddCustomShape(CustomShape); // 커스텀 도형 추가
            var mcanvas  = Canvas as BraleMex;
            mcanvas.MouseDown += MCanvas_MouseDown;
            mcanvas.ShapesSelected += CameraVision_ShapesSelected;

            mcanvas.ContextMenuRequested += Canvas_ContextMenuRequested;

            // Assigning a non-null collection runs OnItemsChanged, which appends the Clear entry,
            // so the default menu already holds Clear.
            Items = new ObservableCollection<ContextMenuItemInfo>();

        }

        public object Shapes
        {
            get { return (object)GetValue(ShapesProperty); }
            set { SetValue(ShapesProperty, value); }
        }
        /// <summary>
        /// The Inherits option lets elements below this control in the tree read the same value.
        /// </summary>
        public static readonly DependencyProperty ShapesProperty =
DependencyProperty.Register("Shapes", typeof(object), typeof(BraleMexWpf),
new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));


        /// <summary>
        /// Raised with the PrimShape matched in CameraVision_ShapesSelected.
        /// </summary>
        public event SelectedShapeChange OnSelectedShape;
        /// <summary>
        /// Reacts only when Shapes is an ObservableCollection&lt;PrimShape&gt; and something is
        /// selected. It forwards the PrimShape whose Region.Id equals the first selected shape's
        /// Id. Nothing is forwarded if no entry matches.
        /// </summary>
        private void CameraVision_ShapesSelected(object sender, ShapeEventArgs e)
        {
            if (Shapes != null && Shapes is ObservableCollection<PrimShape> && e.Shapes.Count > 0)
            {
                var parent = Shapes as ObservableCollection<PrimShape>;
                var shape = e.Shapes[0];
                var item = parent.FirstOrDefault(w => w.Region.Id == shape.Id);
                if (item != null)
                    OnSelectedShape?.Invoke(item);
            }
        }


        /// <summary>
        /// Action of the Clear entry that OnItemsChanged adds to Items.
        /// </summary>
        private void ClearDrawing(object sender, EventArgs e)
        {
            Clear();
        }

        public ObservableCollection<ContextMenuItemInfo> Items
        {
            get { return (ObservableCollection<ContextMenuItemInfo>)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        public static readonly DependencyProperty ItemsProperty =
    DependencyProperty.Register("Items", typeof(ObservableCollection<ContextMenuItemInfo>), typeof(BraleMexWpf), new PropertyMetadata(null, OnItemsChanged));

        /// <summary>
        /// Static callback required by PropertyMetadata. It forwards to the instance overload of
        /// the control whose property changed.
        /// </summary>
        static void OnItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BraleMexWpf).OnItemsChanged(e);
        }

        private void Canvas_ContextMenuRequested(object sender, ContextMenuRequestedEventArgs e)
        {
            // A previous menu still exists when it was closed without clicking a leaf entry, so it
            // is emptied and disposed before a new one is built.
            if (canvasContextMenuStrip != null)
            {
                canvasContextMenuStrip.Items.Clear();
                canvasContextMenuStrip.Dispose();
            }

            // Control-level Items come first and the canvas's menus from the event follow, so
            // Clear appears above the canvas's own entries.
            List<ContextMenuItemInfo> itemList = new List<ContextMenuItemInfo>();
            itemList.AddRange(Items);

            if (e.Menus.Count > 0)
                itemList.AddRange(e.Menus);


            canvasContextMenuStrip = new ContextMenuStrip();
            canvasContextMenuStrip.Items.AddRange(CreateMenu(itemList).ToArray());
            canvasContextMenuStrip.Show(e.Control, e.Point);

            e.Handled = true;
        }


        /// <summary>
        /// Builds ToolStrip items in list order and recurses into SubMenuItems for nested
        /// dropdowns.
        /// </summary>
        private List<ToolStripItem> CreateMenu(IList<ContextMenuItemInfo> menus)
        {
            List<ToolStripItem> ret = new List<ToolStripItem>();
            for (int i = 0; i < menus.Count; i++)
            {
                var item = menus[i];
                // An entry whose text is exactly "-" becomes a separator, with no click handler
                // and no tag.
                if (string.Compare(item.Text, "-", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    ret.Add(new ToolStripSeparator());
                    continue;
                }
                ToolStripMenuItem menu = new ToolStripMenuItem();
                string localValue = "";
                if (!string.IsNullOrEmpty(localValue))
                {
                    menu.Text = localValue;
                }
                else
                {
                    menu.Text = item.Text;
                }
                if (item.Image != null)
                {
                    menu.Image = item.Image;
                }
                // Inserts " - " before the first tab, so "Copy\tKey" becomes "Copy - \tKey".
                if (menu.Text.Contains("\t"))
                {
                    int ind = menu.Text.IndexOf("\t", StringComparison.OrdinalIgnoreCase);
                    menu.Text = menu.Text.Insert(ind, " - ");
                }
                menu.Enabled = item.Enabled;
                menu.Visible = item.Visible;
                // Only leaf entries get the click handler. An entry with a non-null but empty
                // SubMenuItems gets both the handler and an empty dropdown.
                if (item.SubMenuItems == null || item.SubMenuItems.Count == 0)
                    menu.Click += ContextMenuItem_Click;

                if (item.SubMenuItems != null)
                {
                    List<ToolStripItem> subMenus = CreateMenu(item.SubMenuItems);
                    menu.DropDownItems.AddRange(subMenus.ToArray());
                }

                // The tag carries the source entry back to ContextMenuItem_Click, which calls its
                // PerformClick.
                menu.Tag = item;
                ret.Add(menu);
            }
            return ret;
        }
        private void ContextMenuItem_Click(object sender, EventArgs e)
        {
            var item = sender as ToolStripMenuItem;
            if (item != null)
            {
                (item.Tag as ContextMenuItemInfo).PerformClick();
            }
            // After a leaf click the menu is disposed and the field is set to null, so the next
            // request does not dispose it again.
            canvasContextMenuStrip.Items.Clear();
            canvasContextMenuStrip.Dispose();
            canvasContextMenuStrip = null;
        }

        /// <summary>
        /// Last mouse-down position in canvas coordinates. It is (0,0) until the first click.
        /// </summary>
        private float imagePointX = 0;
        private float imagePointY = 0;
        void MCanvas_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // ToReal converts the control's pixel position into the canvas coordinates that the
            // shape methods use.
            var p = (Canvas as BraleMex).ToReal(e.X, e.Y);
            imagePointX = p.X;
            imagePointY = p.Y;
        }

        private void OnItemsChanged(DependencyPropertyChangedEventArgs e)
        {
            // A null value adds nothing.
            if (e.NewValue != null)
            {
                Items = e.NewValue as ObservableCollection<ContextMenuItemInfo>;

                // Appends a Clear entry that runs ClearDrawing to the end of whichever collection
                // was assigned.
                ContextMenuItemInfo item1 = new ContextMenuItemInfo(string.Empty, "Clear", ClearDrawing);
                Items.Add(item1);

                // Items 에 ClearDrawing 메뉴 추가

            }
        }

        public CameraCustomShape CustomShape
        {
            get { return (CameraCustomShape)GetValue(CustomShapeProperty); }
            set { SetValue(CustomShapeProperty, value); }
        }

        public static readonly DependencyProperty CustomShapeProperty =
            DependencyProperty.Register("CustomShape", typeof(CameraCustomShape), typeof(BraleMexWpf));

        public ICanvas Canvas
        {
            get { return (ICanvas)GetValue(CanvasProperty); }
            set { SetValue(CanvasProperty, value); }
        }

        public static readonly DependencyProperty CanvasProperty =
            DependencyProperty.Register("Canvas", typeof(ICanvas), typeof(BraleMexWpf));
        public void ShowCircel()
        {
            var mcanvas = Canvas as BraleMex;
            // The add is bracketed by IssueNewToken and ReturnToken, so the insertion forms one
            // undo step labelled "Add".
            var newAct = mcanvas.UndoRedoStack.IssueNewToken(mcanvas.CanvasId, "Add");

            GsiEllipticalArc ellipticalArc = (GsiEllipticalArc)ShapeFactory.CreateShape(GsiShapeType.ELLIPTICALARC);
            ellipticalArc.CenterPoint = new GsiPoint(imagePointX, imagePointY);
            ellipticalArc.MajorLength = 200;
            ellipticalArc.RatioMinorMajor = 1;
            // MajorLength 200 with ratio 1 makes both axes equal, and a sweep of 2π closes the arc
            // into a full circle centred on the last click.
            ellipticalArc.SweepAngle = (float)(Math.PI * 2);
            ellipticalArc.AxisAngle = 0;
            ellipticalArc.StartAngle = 0;
            ellipticalArc.Manipulator = ShapeFactory.GetManipulator(GsiManipulatorType.ELLIPTICALARC);
            mcanvas.AddNewShapes(ellipticalArc);

            mcanvas.UndoRedoStack.ReturnToken(newAct);
            // Redraws the shape layers so that the new shape appears.
            mcanvas.InvalidateView(Model.InvalidateViewLevels.ShapeLayers);

        }
        public void ShowLine()
        {
            var mcanvas = Canvas as BraleMex;
            var newAct = mcanvas.UndoRedoStack.IssueNewToken(mcanvas.CanvasId, "Add");

            // Vertical segment 200 units long from the last click along +Y. For example, a click
            // at (10,20) gives a line from (10,20) to (10,220).
            GsiLine line1 = (GsiLine)ShapeFactory.CreateShape(GsiShapeType.LINE);
            line1.StartPoint = new GsiPoint(imagePointX, imagePointY);
            line1.EndPoint = new GsiPoint(imagePointX, imagePointY + 200);
            line1.Manipulator = ShapeFactory.GetManipulator(GsiManipulatorType.LINE);

            mcanvas.AddNewShapes(line1);
            mcanvas.UndoRedoStack.ReturnToken(newAct);
            mcanvas.InvalidateView(Model.InvalidateViewLevels.ShapeLayers);

        }

        public void Clear()
        {
            // Shapes are first copied into a separate list, so DeleteShapes receives a fixed list
            // instead of the document that is being enumerated.
            var doc = Canvas.Document;
            var enumerator = doc.GetEnumerator();
            List<GsiShape> list = new List<GsiShape>();
            while (enumerator.MoveNext())
            {
                list.Add(enumerator.Current);
            }
            var mcanvas = Canvas as BraleMex;
            // Ends any action in progress before the "Clear" token is opened.
            mcanvas.TerminateCurrentActions();
            var newAct = mcanvas.UndoRedoStack.IssueNewToken(mcanvas.CanvasId, "Clear");

            Canvas.DeleteShapes(list);
           
            mcanvas.ClearSelectedShapes();
            mcanvas.UndoRedoStack.ReturnToken(newAct);

            // Runs after the token is returned, so it lies outside the "Clear" undo step.
            mcanvas.DeleteOtherShapes();

            mcanvas.InvalidateView(Model.InvalidateViewLevels.ShapeLayers);
        }


        /// <summary>
        /// Puts the canvas into two-point insert mode. The circle is defined by later mouse input,
        /// not by the stored click point.
        /// </summary>
        public void ShowCircel1()
        {
            var mcanvas = Canvas as BraleMex;
            mcanvas.StartInsertingNewShape(Model.InsertingAction.Circle2Pt);
        }
        public void ShowLine1()
        {
            var mcanvas = Canvas as BraleMex;
            mcanvas.StartInsertingNewShape(Model.InsertingAction.Line2Pt);
        }

        public void ShowRectangle()
        {
            var mcanvas = Canvas as BraleMex;
            mcanvas.StartInsertingNewShape(Model.InsertingAction.Rectangle2Pt);
        }

        /// <summary>
        /// Adds a closed 200 by 200 square polyline. A click at (10,20) gives the vertices (10,20),
        /// (210,20), (210,220) and (10,220).
        /// </summary>
        public void ShowRectangle1()
        {
            var mcanvas = Canvas as BraleMex;
            var newAct = mcanvas.UndoRedoStack.IssueNewToken(mcanvas.CanvasId, "Add");

            var polyline = (GsiPolyline)ShapeFactory.CreateShape(GsiShapeType.POLYLINE);
            polyline.Vertices.Add(new GsiPoint(imagePointX, imagePointY));
            polyline.Vertices.Add(new GsiPoint(imagePointX+ 200, imagePointY));
            polyline.Vertices.Add(new GsiPoint(imagePointX + 200, imagePointY+ 200));
            polyline.Vertices.Add(new GsiPoint(imagePointX , imagePointY + 200));
            polyline.Closed = true;
            polyline.Manipulator = ShapeFactory.GetManipulator(GsiManipulatorType.POLYGON);
            mcanvas.AddNewShapes(polyline);

            mcanvas.UndoRedoStack.ReturnToken(newAct);
            mcanvas.InvalidateView(Model.InvalidateViewLevels.ShapeLayers);
        }

        /// <summary>
        /// Replaces the image on the custom shape. ImageProcess.GetBitmap receives the path and
        /// CustomShape.MaxSize.
        /// </summary>
        public void OpenImage(string path)
        {
            CustomShape.Image = ImageProcess.GetBitmap(path, CustomShape.MaxSize);
        }
        public void ShowString(float x, float y, string text)
        {
            // Text is always drawn in Arial, regular style, size 12.
            Canvas.DrawString(x, y, text, "Arial", System.Drawing.FontStyle.Regular , 12);
        }

        public void ShowMark(float x, float y)
        {
            Canvas.DrawMark(x, y, 10, 2);
        }
    }
}
