/*
 * Holds one option's Value and EleValue strings, as Condition reads them from XML.
 */
namespace PRILATO.Common
{
    public class ConditionItem
    {
        public string Value { get; set; }
        public string EleValue { get; set; }
    }
}
