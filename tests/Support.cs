/*
 * Gives each scene test a freshly reset engine and a captured console, read through Output;
 * Dispose resets again and restores the old writer. Parallel tests are off because both are
 * process-wide.
 */
using System;
using System.IO;
using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Each test starts from an empty scene and sees what the scene printed.</summary>
    public abstract class SceneTest : IDisposable
    {
        readonly TextWriter original = Console.Out;
        readonly StringWriter output = new StringWriter();

        protected SceneTest()
        {
            Engine.Reset();
            Console.SetOut(TextWriter.Synchronized(output));
        }

        protected string Output => output.ToString();

        public virtual void Dispose()
        {
            Engine.Reset();
            Console.SetOut(original);
        }
    }
}
