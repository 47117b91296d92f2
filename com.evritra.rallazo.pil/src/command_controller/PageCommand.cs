using com.evritra.rallazo.pil.model;

namespace com.evritra.rallazo.pil.command_controller
{
    /// <summary>
    /// PageCommand is the interface to implement a Command object based on
    /// the Command pattern.
    /// 
    /// </summary>
    internal interface PageCommand
    {
        /// <summary>
        /// The command acts on the page access it is given rather than on stored state.
        /// </summary>
        void Execute(PageAccess _pageAccess);
    }
}
