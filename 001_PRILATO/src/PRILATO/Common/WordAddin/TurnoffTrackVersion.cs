/*
 * Turns revision tracking off for a using block's lifetime. Dispose turns it back on only if it
 * was on at construction, and ignores any failure while restoring.
 */
using System;
using NetOffice.WordApi;

namespace PRILATO.Common.WordAddin
{
    public class TurnoffTrackVersion : IDisposable
    {
        private Document wordDoc = null;

        private bool trackRevisionsChanged = false;

        public TurnoffTrackVersion(Document wordDoc)
        {
            this.wordDoc = wordDoc;

            if (this.wordDoc.TrackRevisions)
            {
                wordDoc.TrackRevisions = false;
                trackRevisionsChanged = true;
            }
        }

        public void Dispose()
        {
            try
            {
                if (trackRevisionsChanged)
                    wordDoc.TrackRevisions = true;
            }
            catch { }
        }
    }
}
