/*
 * Bit flags for the aspects of an XBRL fact, so several aspects can be combined and tested
 * together with bitwise operators.
 */
using System;

namespace XBRLKernel
{
    /// <summary>
    /// Defines available aspects.
    /// </summary>
    [Flags]
    public enum Aspect
    {
        None = 0x0,
        Concept = 0x1,
        EntityIdentifier = 0x2,
        Location = 0x4,
        Period = 0x8,
        Unit = 0x10,
        CompleteSegment = 0x20,
        CompleteScenario = 0x40,
        NonXDTSegment = 0x80,
        NonXDTScenario = 0x100,
        Dimensions = 0x200,
        /// <summary>
        /// All sets every one of the ten bits, which gives 0x3FF.
        /// </summary>
        All = Concept | EntityIdentifier | Location |
        Period | Unit | CompleteSegment | CompleteScenario |
        NonXDTSegment | NonXDTScenario | Dimensions,
    }
}
