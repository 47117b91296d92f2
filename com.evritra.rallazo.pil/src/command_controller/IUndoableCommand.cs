/*
 * Base class for page commands that can be reversed: Execute and Undo are virtual and by default
 * only await a zero-length delay, doing no page work.
 */
using System;
using System.Threading.Tasks;

using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.controller_engine;

namespace com.evritra.rallazo.pil.command_controller
{
    class IUndoableCommand
    {

        public virtual async Task Execute(PageAccess _pageAccess)
        {
            await Task.Delay(0);
        }

        public virtual async Task Undo(PageAccess _pageAccess)
        {
            await Task.Delay(0);
        }
    }

}
