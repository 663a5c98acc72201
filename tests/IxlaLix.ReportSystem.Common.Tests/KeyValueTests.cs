using Xunit;

namespace IxlaLix.ReportSystem.Common.Tests
{
    public class KeyValueTests
    {
        [Fact]
        public void SetValue_InsertsThenOverwritesTheSameKey()
        {
            Sandbox.Run(folder =>
            {
                var repository = new KeyValueRepository();
                // A key that was never set reads back as null.
                Assert.Null(repository.GetValue("theme"));

                repository.SetValue("theme", "dark");
                repository.SetValue("lang", "zh-CN");
                // Setting an existing key overwrites it and adds no second row.
                repository.SetValue("theme", "light");

                Assert.Equal("light", repository.GetValue("theme"));
                Assert.Equal("zh-CN", repository.GetValue("lang"));
                // The values live in Plugins\local.sqlite under the sandbox folder.
                Assert.True(System.IO.File.Exists(System.IO.Path.Combine(folder, "Plugins", "local.sqlite")));
            });
        }
    }
}
