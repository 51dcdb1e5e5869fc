using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZalmeFen.Controls.ControlCanvas;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.Interface;
using ZalmeFen.Controls.ControlCanvas.Model;

namespace CanvasExample
{
    /// <summary>
    /// A host form that puts a BraleMex canvas on a Form and offers the host's calls in a menu.
    /// </summary>
    public class MainForm : Form
    {
        private readonly BraleMex canvas = new BraleMex { Dock = DockStyle.Fill };
        private readonly StatusStrip statusStrip = new StatusStrip();
        private readonly ToolStripStatusLabel status = new ToolStripStatusLabel();
        private readonly MenuStrip menu = new MenuStrip();

        public MainForm(string fileName)
        {
            Text = "Canvas example";
            Width = 900;
            Height = 700;
            statusStrip.Items.Add(status);
            Controls.Add(canvas);
            Controls.Add(statusStrip);
            Controls.Add(menu);
            MainMenuStrip = menu;
            canvas.SetParentForm(this);
            canvas.ShapesSelected += (s, e) => Show("Selected: " + e.Shapes.Count + " shape(s)");
            canvas.ViewportChanged += (s, e) => Show(string.Format("Zoom {0:0.###}, origin {1:0.#}, {2:0.#}", e.ZoomFactor, e.ViewOriginX, e.ViewOriginY));

            AddMenu("File", Item("Open...", OpenDocument), Item("Save...", SaveDocument), Item("Exit", Close));
            AddMenu("Insert", Insert("Dot", InsertingAction.Dot), Insert("Line", InsertingAction.Line2Pt),
                Insert("Circle", InsertingAction.Circle2Pt), Insert("Rectangle", InsertingAction.Rectangle2Pt),
                Insert("Polyline", InsertingAction.PolylinePoints), Insert("Delay", InsertingAction.Delay));
            AddMenu("Edit", Item("Undo", () => canvas.UndoRedoStack.Undo()), Item("Redo", () => canvas.UndoRedoStack.Redo()),
                Item("Copy", canvas.Copy), Item("Cut", canvas.Cut), Item("Paste", canvas.Paste), Item("Delete", canvas.Delete),
                Item("Rotate", () => canvas.StartOperation(CanvasOperation.Rotate)),
                Item("Explode", () => canvas.StartOperation(CanvasOperation.Explode)));
            AddMenu("View", Item("Zoom in", canvas.ZoomIn), Item("Zoom out", canvas.ZoomOut), Item("Zoom all", canvas.ZoomAll),
                Item("Zoom window", canvas.ZoomWindow), Item("Pan", canvas.Pan));
            AddMenu("Get", Item("Point", () => Get(canvas.CreatePointGettingAction(), a => "Point: " + a.AcquiredPoint.X + ", " + a.AcquiredPoint.Y)),
                Item("Length", () => Get(canvas.CreateLengthGettingAction(), a => "Length: " + a.AcquiredLength)),
                Item("Angle", () => Get(canvas.CreateAngleGettingAction(), a => "Angle: " + (a.AcquiredAngle * 180 / Math.PI) + " deg")));
            if (fileName != null)
            {
                Shown += (s, e) => canvas.OpenDocument(fileName);
            }
        }

        private void AddMenu(string text, params ToolStripItem[] items)
        {
            var top = new ToolStripMenuItem(text);
            top.DropDownItems.AddRange(items);
            menu.Items.Add(top);
        }

        private ToolStripItem Item(string text, Action onClick)
        {
            return new ToolStripMenuItem(text, null, (s, e) => onClick());
        }

        private ToolStripItem Insert(string text, InsertingAction insertType)
        {
            return Item(text, () => canvas.StartInsertingNewShape(insertType));
        }

        /// <summary>
        /// Runs a getting action on the canvas and shows its result in the status line.
        /// </summary>
        private void Get<T>(T action, Func<T, string> result) where T : IAction
        {
            var owner = new GetOwner(action);
            canvas.PushAction(owner);
            canvas.PushAction(action);
            action.ActionCompleted += (s, e) =>
            {
                canvas.RemoveAction(action);
                canvas.RemoveAction(owner);
                Show(e.TerminationOccurred ? "Cancelled" : result(action));
            };
            action.Initialize(canvas);
        }

        /// <summary>
        /// The host's action under a getting action, as an inserting action is under its getters: it takes the
        /// left clicks, so that they do not reach the canvas's selection, and Esc cancels the getter.
        /// </summary>
        private class GetOwner : IAction
        {
            private readonly IAction getter;

            public GetOwner(IAction getter)
            {
                this.getter = getter;
            }

            public event EventHandler<ActionResultEventArgs> ActionCompleted;

            public void Draw(IShapeDraw graphics) { }

            public void AppendToContextMenu(IList<ContextMenuItemInfo> menus) { }

            public void Initialize(IActionReceiver actReceiver) { }

            public void KeyDown(CanvasKeyEventArgs keyEventArgs)
            {
                if (keyEventArgs.KeyCode == Keys.Escape)
                {
                    getter.Terminate();
                    keyEventArgs.Handled = true;
                }
            }

            public void KeyUp(CanvasKeyEventArgs keyEventArgs) { }

            public void MouseDown(CanvasMouseEventArgs mouseEventArgs)
            {
                mouseEventArgs.Handled |= mouseEventArgs.Button == MouseButtons.Left;
            }

            public void MouseMove(CanvasMouseEventArgs mouseEventArgs) { }

            public void MouseUp(CanvasMouseEventArgs mouseEventArgs)
            {
                mouseEventArgs.Handled |= mouseEventArgs.Button == MouseButtons.Left;
            }

            public void MouseWheel(CanvasMouseEventArgs mouseEventArgs) { }

            public void Terminate()
            {
                getter.Terminate();
            }
        }

        private void Show(string text)
        {
            status.Text = text;
        }

        private void OpenDocument()
        {
            using (var dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    canvas.OpenDocument(dialog.FileName);
                }
            }
        }

        private void SaveDocument()
        {
            using (var dialog = new SaveFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    canvas.SaveDocument(dialog.FileName);
                }
            }
        }

        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm(args.Length > 0 ? args[0] : null));
        }
    }
}
