/*
 * Plays each tutorial scene for a set number of seconds and checks its scripted result through the
 * tutorial script's fields and the number of Fly objects left. Play builds the scene, finds the
 * script of the requested type, steps the frames and fails if the output mentions an error or an
 * exception.
 */
using System.Linq;
using FIO.Flies.Components;
using FIO.Frogs.Components;
using FIO.Tutorials;
using StandIn;
using Start;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Each tutorial's scripted outcome, its scene stepped to the end, with no error logged.</summary>
    public class TutorialTests : SceneTest
    {
        T Play<T>(string scene, float seconds) where T : Object
        {
            // Every tutorial except frogtest is built from the tutorial scene with the tutorial's
            // name passed as both arguments, and Build must report success.
            Assert.True(Scenes.Build(scene == "frogtest" ? scene : "tutorial", new[] { scene, scene }));
            // The script is found before stepping, so its fields can still be checked later;
            // Unity's == null reports true for objects destroyed meanwhile.
            var script = Object.FindObjectOfType<T>();
            // Converts seconds to frames at 60 per second, rounded up: 7.5 seconds gives 450
            // frames, and 0 gives none.
            Engine.Step(Mathf.CeilToInt(seconds * 60));
            Assert.DoesNotContain("Error", Output);
            Assert.DoesNotContain("Exception", Output);
            return script;
        }

        /// <summary>
        /// Counts the Fly objects still in the scene.
        /// </summary>
        static int Flies => Object.FindObjectsOfType<Fly>().Length;

        [Fact]
        public void JumpingTakesTheFrogToSixty()
        {
            var tutorial = Play<Jumping>("Jumping", 10);
            // Compared to two decimal places.
            Assert.Equal(60, tutorial.frog.transform.position.x, 2);
        }

        [Fact]
        public void CollectingEatsTheFly()
        {
            var tutorial = Play<Collecting>("Collecting", 9);
            Assert.True(tutorial.fly == null);
        }

        [Fact]
        public void CollectingFailLandsShortAndLeavesTheFly()
        {
            var tutorial = Play<CollectingFail>("CollectingFail", 10);
            Assert.Equal(59, tutorial.frog.transform.position.x, 2);
            Assert.True(tutorial.fly != null);
        }

        [Fact]
        public void AutoRotationEatsAllThreeFlies()
        {
            Play<AutoRotation>("AutoRotation", 12);
            Assert.Equal(0, Flies);
        }

        [Fact]
        public void RotatingTurnsTheFrogBothWaysThenReleasesTheTap()
        {
            var tutorial = Play<Rotating>("Rotating", 7.5f);
            short left = tutorial.frog.frogData.rotY;
            // 360 more frames, six seconds at the same rate, must change the rotation, and the
            // camera's mouse override must end off.
            Engine.Step(360);
            Assert.NotEqual(left, tutorial.frog.frogData.rotY);
            Assert.False(tutorial.cam.mouseButtonOverride);
        }

        [Fact]
        public void KillLargerSplatsTheBigFrogIntoFlies()
        {
            var tutorial = Play<KillLarger>("KillLarger", 14);
            Assert.True(tutorial.frog2 == null);
            Assert.True(tutorial.frog != null);
            // Besides the surviving frog, 150 flies must remain in the scene.
            Assert.Equal(150, Flies);
        }

        [Fact]
        public void KillLargerFailSplatsBothFrogs()
        {
            var tutorial = Play<KillLargerFail>("KillLargerFail", 14);
            Assert.True(tutorial.frog == null && tutorial.frog2 == null);
            Assert.Equal(210, Flies);
        }

        [Fact]
        public void KilledByCollisionSplatsThePlayersFrog()
        {
            var tutorial = Play<KilledByCollision>("KilledByCollision", 8);
            Assert.True(tutorial.frog == null);
            Assert.True(tutorial.frog2 != null);
            Assert.Equal(10, Flies);
        }

        [Fact]
        public void KilledByLandingRemovesTheSecondFrogOverItsSplat()
        {
            var tutorial = Play<KilledByLanding>("KilledByLanding", 8);
            Assert.True(tutorial.frog2 == null);
            // The second frog's object must also be gone from the scene by name, not only the
            // script's reference to it.
            Assert.Null(GameObject.Find("Frog2"));
            Assert.Equal(10, Flies);
        }

        [Fact]
        public void FrogTestJumpsToSixtyAndBack()
        {
            // With zero seconds, Play builds and checks the output without stepping. The frog must
            // then pass x 59.99 within 600 frames and -59.99 within 900 more.
            var frog = Play<TestFrog>("frogtest", 0);
            Assert.True(Engine.StepUntil(() => frog.transform.position.x > 59.99f, 600));
            Assert.True(Engine.StepUntil(() => frog.transform.position.x < -59.99f, 900));
        }
    }
}
