using System;

namespace Gsi.Framework.UndoRedo
{
    public class UndoRedoEventArgs : EventArgs
    {
    }
}
