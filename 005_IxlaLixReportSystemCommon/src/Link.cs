/*
 * Holds one role string, which Part's constructor reads from a Link element's role attribute.
 */
namespace IxlaLix.ReportSystem.Common
{
    public class Link
    {
        private string _Role;

        /// <summary>
        /// 模板中术语的角色
        /// </summary>
        public string Role
        {
            get { return _Role; }
            set { _Role = value; }
        }
    }
}
