using System.Linq;
using System.Reflection;
using Teigha.DatabaseServices;
using Teigha.Runtime;
using Xunit;

namespace ixsato.Tests
{
    public class StartTests
    {
        [Fact]
        public void WithoutAValidLicenceNoCommandRuns()
        {
            TestHost.NewDrawing();
            bool ran = false;
            Assert.Contains("No valid licence was found.", TestHost.Output(() => Commands.RunLicensed(() => ran = true)));
            Assert.False(ran);

            // Each command of the start goes through the check and draws nothing.
            foreach (MethodInfo command in typeof(Commands).GetMethods().Where(m => m.GetCustomAttribute<CommandMethodAttribute>() != null))
            {
                var doc = TestHost.NewDrawing();
                Assert.Contains("No valid licence was found.", TestHost.Output(() => command.Invoke(new Commands(), null)));
                Assert.Empty(TestHost.All<Entity>(doc));
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                    Assert.Equal(2, ((BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead)).Cast<ObjectId>().Count());
            }
        }
    }
}
