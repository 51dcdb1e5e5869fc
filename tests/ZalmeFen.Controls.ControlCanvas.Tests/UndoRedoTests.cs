/*
 * Exercises the undo/redo stack against one shape document registered as its target. Each test
 * changes the document's first-layer shapes or associations itself, then records matching commands
 * through Step, one token per undoable step. Undo and Redo replay those steps backward and
 * forward. xUnit builds a new instance per test, so each test starts with a fresh document and
 * stack.
 */
using System.Linq;
using Gsi.Framework.Shapes;
using Gsi.Framework.Shapes.Associations;
using Gsi.Framework.UndoRedo;
using Xunit;

namespace ZalmeFen.Controls.ControlCanvas.Tests
{
    public class UndoRedoTests
    {
        private readonly ShapeDocument document = new ShapeDocument();
        private readonly UndoRedoStack stack = new UndoRedoStack();
        private readonly int id;

        public UndoRedoTests()
        {
            // Every command is built with this id, which ties it to the registered document.
            id = stack.RegisterTarget(document);
        }

        private PagedList<GsiShape> Shapes
        {
            get { return document.LayerList[0].ShapeList; }
        }

        private static GsiLine NewLine()
        {
            return new GsiLine { StartPoint = new GsiPoint(0, 0), EndPoint = new GsiPoint(1, 0) };
        }

        /// <summary>
        /// Each call becomes one undoable step holding all the given commands. An empty token
        /// leaves no step, as EmptyTokenLeavesNoStep shows.
        /// </summary>
        private void Step(params ICommand[] commands)
        {
            ActionToken token = stack.IssueNewToken(1, "test");
            token.AddCommand(commands.ToList());
            stack.ReturnToken(token);
        }

        /// <summary>
        /// The shape is inserted before the command is recorded, because recording does not apply
        /// the change; Count - 1 is the index it just took.
        /// </summary>
        private GsiShape Add(GsiShape shape)
        {
            Shapes.Add(shape);
            Step(new ShapeAddCmd(id, shape, document.LayerList[0], Shapes.Count - 1, 0));
            return shape;
        }

        [Fact]
        public void AddPropertyChangeAndDeleteAreUndoneAndRedoneInOrder()
        {
            var line = (GsiLine)Add(NewLine());
            // The clone keeps the pre-move state that undoing the property change restores.
            GsiShape before = line.Clone();
            line.Move(5, 0);
            Step(new ShapePropertyChangeCmd(id, line, before, 0, 0));
            Step(new ShapeDeleteCmd(id, line, document.LayerList[0], 0, 0));
            // As with adding, the removal is done by hand after the delete is recorded.
            Shapes.RemoveAt(0);

            // Undo runs newest first: the delete is undone first (X is still 5), then the move (X
            // is back to 0, same Id), then the add (the list is empty).
            stack.Undo();
            Assert.Equal(5f, ((GsiLine)Shapes.Single()).StartPoint.X);
            stack.Undo();
            Assert.Equal(0f, ((GsiLine)Shapes.Single()).StartPoint.X);
            Assert.Equal(line.Id, Shapes[0].Id);
            stack.Undo();
            Assert.Empty(Shapes);
            Assert.False(stack.CanUndo);

            stack.Redo();
            Assert.Equal(0f, ((GsiLine)Shapes.Single()).StartPoint.X);
            stack.Redo();
            Assert.Equal(5f, ((GsiLine)Shapes.Single()).StartPoint.X);
            stack.Redo();
            Assert.Empty(Shapes);
        }

        [Fact]
        public void StepOfSeveralCommandsIsUndoneInReverseOrderWithEvents()
        {
            // Each handler appends one letter, so the string records the order: issue, return,
            // before-undo, after-undo.
            string events = "";
            stack.ActionTokenIssued += (s, e) => events += "I";
            stack.ActionTokenReturned += (s, e) => events += "R";
            stack.BeforeUndoAction += (s, e) => events += "b";
            stack.AfterUndoAction += (s, e) => events += "a";
            GsiLine first = NewLine(), second = NewLine();
            Shapes.Add(first);
            Shapes.Add(second);
            Step(new ShapeAddCmd(id, first, document.LayerList[0], 0, 0), new ShapeAddCmd(id, second, document.LayerList[0], 1, 0));

            // Both add commands share one step, so a single Undo removes both shapes.
            stack.Undo();
            Assert.Empty(Shapes);
            Assert.Equal("IRba", events);
            stack.Redo();
            Assert.Equal(new GsiShape[] { first, second }, Shapes);
        }

        [Fact]
        public void EmptyTokenLeavesNoStep()
        {
            stack.ReturnToken(stack.IssueNewToken(1, "nothing"));
            Assert.False(stack.CanUndo);
        }

        [Fact]
        public void NewStepDropsRedoSteps()
        {
            Add(NewLine());
            stack.Undo();
            Add(NewLine());
            Assert.False(stack.CanRedo);
        }

        private class Handler : IShapeAssociationHandler
        {
            public GsiShape AssociatedShape { get; set; }
        }

        [Fact]
        public void UnregisteringAnAssociatedShapeIsUndoneByItsCommands()
        {
            GsiLine boundary = NewLine();
            var handler = new Handler { AssociatedShape = NewLine() };
            document.ShapeAssociations.Register(boundary, handler);

            // UnregisterAssociatedShape removes the handler at once and returns commands
            // describing that, which Step records as one step.
            Step(document.ShapeAssociations.UnregisterAssociatedShape(handler.AssociatedShape, id).ToArray());
            Assert.Empty(document.ShapeAssociations.GetHandlers(boundary));
            stack.Undo();
            Assert.Same(handler, document.ShapeAssociations.GetHandlers(boundary).Single());
            stack.Redo();
            Assert.Empty(document.ShapeAssociations.GetHandlers(boundary));
        }
    }
}
