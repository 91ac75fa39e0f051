/*
 * Builds the testing scene, steps two frames and expects exactly two lines of "1", whatever the
 * line endings.
 */
using Start;
using StandIn;
using Xunit;

namespace Tests
{
    public class TestingSceneTests : SceneTest
    {
        [Fact]
        public void TestingSceneLogsOneTwiceBecauseDestroyKeepsTheListEntry()
        {
            Scenes.Build("testing", new string[0]);
            Engine.Step(2);
            Assert.Equal("1\n1\n", Output.Replace("\r", ""));
        }
    }
}
