using System.Collections.Generic;
using com.evritra.rallazo.pil.nodes;

/**
 * Stores information about a recognition result - either a shape or a word.  
 * Shapes are further categorized - but this is in the API to make conversion between 
 * the two implementations more straightforward, as well as to give applications a common
 * method for hinting tables as not matching a user's x,y position in a note.
 */

namespace com.evritra.rallazo.pil.results
{
    /// <summary>
    /// Shared view of every recognition result: the strokes it covers and how closely they matched.
    /// </summary>
    public interface RResult
    {
        List<StrokeNode> GetStrokeNodes();

        /// <summary>
        /// Shapes and words set their own scores; some types always return 1.
        /// </summary>
        double GetResemblanceScore();
    }
}
