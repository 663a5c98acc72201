/*
 * Serializable wrapper that carries one HeaderModel as its payload.
 */
using System;

namespace GarteLix.Addin
{
    [Serializable]
    public class DragingData
    {
        public HeaderModel Header { get; set; }
    }
}
