/*
 * Adds one stroke node to a page as an undoable command. Execute restores a childless node, hands
 * it to the page access and, when the command was built as recognized, reruns recognition. Undo
 * removes the same node with delete auto-reflow switched off for that removal only, then reruns
 * recognition the same way. Recognition sends the page's request list to the recognition
 * controller and rebuilds the layout from any results.
 */
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.recognition_controller;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Diagnostics;

namespace com.evritra.rallazo.pil.command_controller
{
    class AddStrokeCommand : IUndoableCommand
    {
        private StrokeNode mStrokeNode;
        private Stroke stemp;
        private bool  m_isRecognized;
        private TextRecognitionController m_recoController;

        public AddStrokeCommand(StrokeNode s, TextRecognitionController recocontroller, bool isRecognized)
        {
            mStrokeNode = s;
            stemp = s.GetStroke();
            m_recoController = recocontroller;
            m_isRecognized   = isRecognized; 
        }

        public override async Task Execute(PageAccess _pageAccess)
        {
            if (mStrokeNode != null)
            {
                // restore() runs only for a node with no children; a node that still has children
                // is added back as it stands.
                if (mStrokeNode.HasNoChildren())
                {
                    mStrokeNode.restore();
                }
                _pageAccess.AddNode(mStrokeNode);
                if (m_isRecognized)
                {
                    await RunRecognition(_pageAccess);
                }
            }

        }
        public override async Task Undo(PageAccess _pageAccess)
        {
            // The global flag is saved, cleared for the removal and then put back, so that undoing
            // an add does not trigger the reflow that an ordinary delete would.
            bool resetting = Settings.GetInstance().DeleteAutoReflow;
            Settings.GetInstance().DeleteAutoReflow = false;
            _pageAccess.RemoveStrokeNode(mStrokeNode);
            Settings.GetInstance().DeleteAutoReflow = resetting;
            if (m_isRecognized)
            {
                await RunRecognition(_pageAccess);
            }
        }

        /// <summary>
        /// Does nothing when recognition is turned off in Settings or the page has no pending
        /// request nodes.
        /// </summary>
        private async Task RunRecognition(PageAccess _pageAccess)
        {
            if (Settings.GetInstance().RecognitionEnalbed)
            {
                List<StrokeNode> requestNodes = _pageAccess.GenerateRecognitionRequest();
                if (requestNodes != null && requestNodes.Count>0)
                {
                    Stopwatch stopwatch = new Stopwatch();
                    stopwatch.Start();
                    List<com.evritra.rallazo.pil.results.RResult> rsl = await m_recoController.Recognize(requestNodes);
                    stopwatch.Stop();
                    var xx = stopwatch.ElapsedMilliseconds;
                    // A null or empty result list leaves the current layout untouched.
                    if (rsl != null && rsl.Count>0)
                    {
                        _pageAccess.BuildLayout(rsl);
                    }
                }
            }
        }
    }
}
