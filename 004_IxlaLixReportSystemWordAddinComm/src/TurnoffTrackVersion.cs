/*
 * Turns off revision tracking on a Word document for the lifetime of a using block and restores it
 * on disposal.
 */
using System;
using NetOffice.WordApi;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class TurnoffTrackVersion : IDisposable
    {
        private Document wordDoc;
        private bool trackRevisionsChanged = false;
        public TurnoffTrackVersion(Document wordDoc)
        {
            this.wordDoc = wordDoc;
            if (this.wordDoc.TrackRevisions) {
                wordDoc.TrackRevisions = false;
                // Recorded so Dispose re-enables tracking only when this object disabled it,
                // leaving documents that never tracked untouched.
                trackRevisionsChanged = true;
            }

        }

        public void Dispose()
        {
            try
            {
                if (trackRevisionsChanged) {
                    wordDoc.TrackRevisions = true;    
                }
            }
            catch
            {
               
            }
        }
    }
}
