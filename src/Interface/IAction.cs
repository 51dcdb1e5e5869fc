/*
 * Defines an interactive canvas action. It gets its IActionReceiver through Initialize, then
 * receives key and mouse input, can draw itself and add context menu entries, reports its outcome
 * through ActionCompleted, and is ended by Terminate.
 */
using System;
using System.Collections.Generic;
using ZalmeFen.Controls.ControlCanvas.Events;
using ZalmeFen.Controls.ControlCanvas.Model;

namespace ZalmeFen.Controls.ControlCanvas.Interface
{
    public interface IAction
    {
        event EventHandler<ActionResultEventArgs> ActionCompleted;

        void Draw(IShapeDraw graphics);
        void AppendToContextMenu(IList<ContextMenuItemInfo> menus);
        void Initialize(IActionReceiver actReceiver);

        void KeyDown(CanvasKeyEventArgs keyEventArgs);
        void KeyUp(CanvasKeyEventArgs keyEventArgs);

        void MouseDown(CanvasMouseEventArgs mouseEventArgs);
        void MouseMove(CanvasMouseEventArgs mouseEventArgs);
        void MouseUp(CanvasMouseEventArgs mouseEventArgs);
        void MouseWheel(CanvasMouseEventArgs mouseEventArgs);

        void Terminate();
    }
}
