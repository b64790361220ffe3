/*
 * Shared dispose pattern for tree nodes: Dispose runs the subclass's Dispose(true) and suppresses
 * finalization.
 */
using System;

namespace CyteNix.Data.Shared.StructureViewModels
{
    /// <summary>
    /// Desceription of TreeView Nodes
    /// </summary>
    public abstract class TreeBaseViewModel:IDisposable
    {
        protected bool isDisposed;

        protected abstract void Dispose(bool isDispose);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
