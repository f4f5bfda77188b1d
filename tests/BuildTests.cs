/*
 * Checks that one assembly, found through the FlatBuffers Offset type, is named Assembly-CSharp
 * and also contains types from the namespace the test names.
 */
using System.Linq;
using Xunit;

namespace Tests
{
    public class BuildTests
    {
        [Fact]
        public void GameAssemblyBuildsBothParts()
        {
            var game = typeof(FlatBuffers.Offset<int>).Assembly;
            Assert.Equal("Assembly-CSharp", game.GetName().Name);
            Assert.NotEmpty(game.GetTypes().Where(t => t.Namespace == "Daldatec"));
        }
    }
}
