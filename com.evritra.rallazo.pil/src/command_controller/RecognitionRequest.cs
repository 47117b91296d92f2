/*
 * Static form of the recognition step: it builds a request from the page, sends it to the given
 * controller and rebuilds the page layout from the results. It does nothing when recognition is
 * disabled in Settings, when the request is null or empty, or when no results come back.
 */
using com.evritra.rallazo.pil.model;
using System.Threading.Tasks;
using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.recognition_controller;
using com.evritra.rallazo.pil.results;
using System.Collections.Generic;

namespace com.evritra.rallazo.pil.command_controller
{
    //run recognition by request
    class RecognitionRequest
    {
        public static async Task RunRecognition(PageAccess _pageAccess, TextRecognitionController recoController)
        {
            if (Settings.GetInstance().RecognitionEnalbed)
            {
                List<StrokeNode> requestBody = _pageAccess.GenerateRecognitionRequest();
                if (requestBody != null && requestBody.Count > 0)
                {
                    var results = await recoController.Recognize(requestBody);
                    if (results != null && results.Count > 0)
                    {
                        { _pageAccess.BuildLayout(results); }
                    }
                }
            }
        }
    }
}
