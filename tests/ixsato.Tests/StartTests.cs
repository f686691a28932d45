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
        public void EveryCommandGoesThroughTheLicenceCheck()
        {
            // Reflection finds every public method marked as a command, so a new command is
            // covered without editing this test.
            var commands = typeof(Commands).GetMethods()
                .Where(m => m.GetCustomAttribute<CommandMethodAttribute>() != null).ToList();
            foreach (MethodInfo command in commands)
            {
                // A fresh drawing for each command keeps one command's leftovers from being
                // counted against another.
                var doc = TestHost.NewDrawing();
                Assert.Contains("No valid licence was found.", TestHost.Output(() => command.Invoke(new Commands(), null)));
                Assert.Empty(TestHost.All<Entity>(doc));
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                    Assert.Equal(2, ((BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead)).Cast<ObjectId>().Count());
            }
        }
    }
}
