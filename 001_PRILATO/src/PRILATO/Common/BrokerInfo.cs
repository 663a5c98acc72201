/*
 * Carries a broker's names, code and ID as plain strings; ToString returns the short name, so
 * lists and text displays show that name.
 */
using GalaSoft.MvvmLight;

namespace PRILATO.Common
{
    public class BrokerInfo
    {
        public string BrokerSimpleName { get; set; }
        public string BrokerCode { get; set; }
        public string BrokerFullName { get; set; }
        public string BrokerId { get; set; }

        public override string ToString()
        {
            return BrokerSimpleName;
        }
    }
}
