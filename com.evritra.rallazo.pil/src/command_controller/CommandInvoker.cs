/*
 * Routes detected gestures to undoable commands and keeps the undo and redo history. A gesture
 * type maps to a list of Commands, and each Command maps to a list of factories.
 * OnInkGestureDetected walks both maps, has each factory build a handler from the packet, and runs
 * it through Invoke. Invoke executes the handler against the shared PageAccess, records it on the
 * undo stack and empties the redo stack. Undo pops a command, reverses it and moves it to the redo
 * stack. Redo pops a command and re-executes it through the same path, without clearing the redo
 * stack.
 */
namespace com.evritra.rallazo.pil.command_controller
{
    using System;
    using System.Collections.Generic;
    using com.evritra.rallazo.pil.gesture;
    using System.Threading.Tasks;
    using com.evritra.rallazo.pil.model;

    class CommandInvoker
    {
        /// <summary>
        /// Commands that ran and can be reversed, newest on top; undoOperation pops from here.
        /// </summary>
        private Stack<IUndoableCommand> m_undoStack;
        /// <summary>
        /// Commands undone since the last Invoke; Invoke empties it and redoOperation pops from it.
        /// </summary>
        private Stack<IUndoableCommand> m_redoStack;
        /// <summary>
        /// One gesture type can trigger several commands, which run in the order they were added.
        /// </summary>
        private Dictionary<GestureType, List<Command>> m_commandMap;
        /// <summary>
        /// One command can have several factories, and each factory builds its own handler per
        /// gesture.
        /// </summary>
        private Dictionary<Command, List<InkCommandFactory>> m_handlerMap;
        /// <summary>
        /// The one page that every command executes and undoes against.
        /// </summary>
        private PageAccess m_pageAccess;

        public CommandInvoker(PageAccess _pageAccess)
        {
            this.m_undoStack = new Stack<IUndoableCommand>();
            this.m_redoStack = new Stack<IUndoableCommand>();
            this.m_commandMap = new Dictionary<GestureType, List<Command>>();
            this.m_handlerMap = new Dictionary<Command, List<InkCommandFactory>>();
            this.m_pageAccess = _pageAccess;
        }

        #region setters
        /// <summary>
        /// The list for a gesture is created on first use. Adding the same command twice makes it
        /// run twice for each such gesture.
        /// </summary>
        public void AddCommand(GestureType g, Command c)
        {
            List<Command> clist;
            m_commandMap.TryGetValue(g, out clist);
            if (clist == null)
            {
                clist = new List<Command>();
                m_commandMap.Add(g, clist);
            }
            clist.Add(c);
        }

        /// <summary>
        /// An unknown gesture is ignored. List.Remove drops only the first matching entry, and a
        /// list left empty stays in the map.
        /// </summary>
        public void RemoveCommand(GestureType g, Command c)
        {
            List<Command> clist;
            m_commandMap.TryGetValue(g, out clist);
            if (clist != null)
            {
                clist.Remove(c);
            }
        }

        /// <summary>
        /// Works like AddCommand, but for the factories bound to a command; duplicates also run
        /// twice.
        /// </summary>
        public void AddHandler(Command c, InkCommandFactory f)
        {
            List<InkCommandFactory> flist;
            m_handlerMap.TryGetValue(c, out flist);
            if (flist == null)
            {
                flist = new List<InkCommandFactory>();
                m_handlerMap.Add(c, flist);
            }
            flist.Add(f);
        }

        public void RemoveHandler(Command c, InkCommandFactory f)
        {
            List<InkCommandFactory> flist;
            m_handlerMap.TryGetValue(c, out flist);
            if (flist != null)
            {
                flist.Remove(f);
            }
        }

        #endregion

        #region execute commands
        public async Task Undo()
        {
            await this.undoOperation();
        }

        public async Task Redo()
        {
            await this.redoOperation();
        }

        /// <summary>
        /// Does nothing when the undo stack is empty. The command moves to the redo stack only
        /// after its Undo has completed.
        /// </summary>
        private async Task undoOperation()
        {
            IUndoableCommand op;
            if (m_undoStack.Count > 0)
            {
                op = m_undoStack.Pop();
                await op.Undo(this.m_pageAccess);
                m_redoStack.Push(op);
            }
        }

        /// <summary>
        /// The command goes back through executeOperation, so it lands on the undo stack again. The
        /// rest of the redo stack is kept, so further redos stay possible.
        /// </summary>
        private async Task redoOperation()
        {
            IUndoableCommand op;
            if (m_redoStack.Count > 0)
            {
                op = m_redoStack.Pop();
                await this.executeOperation(op);
            }
        }

        //execute operation and then add to undo stack              
        private async Task executeOperation(IUndoableCommand op)
        {
            // A null op is ignored and nothing is recorded.
            if (op != null)
            {
                await op.Execute(this.m_pageAccess);

                // An eraser command whose status is false after running is never pushed, so Undo
                // cannot reach it.
                if (op is EraserStrokesCommand)
                {
                    bool status = ((EraserStrokesCommand)op).GetEraserStatus();
                    if (!status)
                    {                        
                        return;
                    }
                }

                m_undoStack.Push(op);
            }
        }

        /// <summary>
        /// Any newly invoked command clears the redo history after it runs, even an eraser command
        /// that was kept off the undo stack.
        /// </summary>
        public async Task Invoke(IUndoableCommand op)
        {
            await this.executeOperation(op);
            m_redoStack.Clear();
        }

        /// <summary>
        /// Handlers for one gesture run one at a time, each awaited before the next. For example,
        /// one command with two factories gives two handlers and two undo entries.
        /// </summary>
        public async void OnInkGestureDetected(GesturePacket p)
        {
            List<Command> clist;
            m_commandMap.TryGetValue(p.m_type, out clist);
            if (clist != null)
            {
                List<InkCommandFactory> flist;
                foreach (Command c in clist)
                {
                    m_handlerMap.TryGetValue(c, out flist);
                    if (flist != null)
                    {
                        foreach (InkCommandFactory f in flist)
                            await this.Invoke(f.GetHandler(p));
                    }
                }
            }
        }

        /// <summary>
        /// Drops all history without reverting anything on the page.
        /// </summary>
        public void Clear()
        {
            m_undoStack.Clear();
            m_redoStack.Clear();
        }

        #endregion

    }
}
