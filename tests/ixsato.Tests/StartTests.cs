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
            var commands = typeof(Commands).GetMethods()
                .Where(m => m.GetCustomAttribute<CommandMethodAttribute>() != null).ToList();
            foreach (MethodInfo command in commands)
            {
                var doc = TestHost.NewDrawing();
                string output = TestHost.Output(() => command.Invoke(new Commands(), null));
                Assert.Contains("No valid licence was found.", output);
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    var blocks = (BlockTable)tr.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                    Assert.Equal(2, blocks.Cast<ObjectId>().Count());
                    Assert.Empty(((BlockTableRecord)tr.GetObject(blocks[BlockTableRecord.ModelSpace], OpenMode.ForRead)).Cast<ObjectId>());
                }
            }
        }
    }
}
