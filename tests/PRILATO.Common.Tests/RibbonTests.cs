using System.Collections.Generic;
using System.Drawing;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using PRILATO.Common.WordAddin;
using Xunit;

namespace PRILATO.Common.Tests
{
    public class RibbonTests
    {
        /// <summary>
        /// The add-in's ribbon handlers live in the add-in's own assembly, not in PRILATO.Common.
        /// </summary>
        [Fact]
        public void RibbonCallbacks_ReachTheHandlersOfTheAddinAssembly()
        {
            Sandbox.Run(folder =>
            {
                var app = new Application();
                var addin = new TestAddin();
                addin.Connect(app);
                Assert.Null(addin.ConnectionError);

                // TestButtonHandler is declared in this test assembly, so a label coming back here
                // shows the handlers are looked up there.
                Assert.Equal("导出", addin.InvokeRibbonCallback("GetLabel", "TestButton"));
                Assert.Equal(true, addin.InvokeRibbonCallback("GetEnabled", "TestButton"));
                // An id that no handler lists in RibbonIds gives null rather than an exception.
                Assert.Null(addin.InvokeRibbonCallback("GetLabel", "NoSuchButton"));
                addin.InvokeRibbonCallback("OnRibbonAction", "TestButton");
                addin.InvokeRibbonCallback("OnToggleRibbonAction", "TestButton", true);
                Assert.Equal(new[] { "TestButton:", "TestButton:True" }, TestButtonHandler.Actions);
                app.Quit();
            });
        }
    }

    public class TestAddin : WordAddinBase
    {
        public override string ProgId => "PRILATO.Common.Tests.TestAddin";
    }

    internal class TestButtonHandler : RibbonHandlerBase
    {
        /// <summary>
        /// Static, so every call in the process adds to this one list; the exact-list assertion
        /// expects only the two calls made by the ribbon test.
        /// </summary>
        public static readonly List<string> Actions = new List<string>();

        public override string[] RibbonIds => new[] { "TestButton" };

        /// <summary>
        /// A null pressed value concatenates as empty, so a plain click records "TestButton:".
        /// </summary>
        public override void OnRibbonAction(IRibbonControl control, bool? pressed = null) => Actions.Add(control.Id + ":" + pressed);

        public override Bitmap GetImage(IRibbonControl control) => null;

        public override string GetLabel(IRibbonControl control) => "导出";
    }
}
