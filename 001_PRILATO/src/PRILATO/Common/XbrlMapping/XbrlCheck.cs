/*
 * Groups the existence checks and expression checks of one validation set; both lists start empty
 * so items can be added directly.
 */
using System.Collections.Generic;

namespace PRILATO.Common.XbrlMapping
{
    class XbrlCheck
    {
        public XbrlCheck()
        {
            Existences = new List<Existence>();
            Expressions = new List<Expression>();
        }
        #region Property
        public List<Existence> Existences { get; set; }
        public List<Expression> Expressions { get; set; }
        #endregion
    }
}
