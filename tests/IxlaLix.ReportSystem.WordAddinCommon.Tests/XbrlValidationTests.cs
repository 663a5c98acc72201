using System.IO;
using System.Linq;
using XBRLKernel;
using Xunit;

namespace IxlaLix.ReportSystem.WordAddinCommon.Tests
{
    public class XbrlValidationTests
    {
        private const string Rules =
            "<CKRule:CheckRules xmlns:CKRule=\"http://www.stats.gov.cn/XBRLCheckRules\">" +
            "<existence element=\"Revenue\" context=\"c1\"/>" +
            "<expression>[Assets];[c1]=[CurrentAssets];[c1]+[NonCurrentAssets];[c1]</expression>" +
            "</CKRule:CheckRules>";

        private static Report CreateUnbalancedReport(string folder)
        {
            Report.PrepareProgramFolder(folder);
            // The report's own rules are read from Check2.xml in the report's ext folder.
            File.WriteAllText(Path.Combine(Report.ExtDir(folder), "Check2.xml"), Rules);
            return Report.Create(
                Report.Item("Assets", Report.C1, "CNY", "300"),
                Report.Item("CurrentAssets", Report.C1, "CNY", "100"),
                Report.Item("NonCurrentAssets", Report.C1, "CNY", "150"));
        }

        /// <summary>XbrlValidationFunc's checks: the calculation linkbase and the report's own rules (XbrlCheck, equations).</summary>
        [Fact]
        public void Validation_ReportsTheFailingEquationAndTheCalculationError()
        {
            Sandbox.Run(folder =>
            {
                var report = CreateUnbalancedReport(folder);

                XbrlValidationFunc.ExportAndValidate(report.Doc, out var instance, out var result);

                Assert.False(result.IsPerfect);
                // The same imbalance shows up as exactly one summation error, and it is on Assets.
                var summation = Assert.Single(result.AllErrors.OfType<SummationError>());
                Assert.Equal("Assets", summation.SumConcept.Name);
                Assert.Equal("Revenue", Assert.Single(result.AllExtErrors.OfType<ExistenceError>()).Existence.Element);
                // The report's own equations are checked for members only; nobody is signed in here.
                Assert.Empty(result.AllExtErrors.OfType<EquationError>());

                var check = new XbrlCheck(report.Doc);
                // Run directly on the XbrlCheck, the equation is checked and reports left 300 and
                // right 250.
                var equation = Assert.Single(ExtXbrlValidation.VerifyAllExt(instance, check).OfType<EquationError>()).Equation;
                Assert.Equal(300, equation.LeftValue());
                Assert.Equal(250, equation.RightValue());
                Assert.Equal("Revenue", Assert.Single(XbrlChecker.GetUnAssignedItem(check, instance)).Existence.Element);
            });
        }
    }
}
