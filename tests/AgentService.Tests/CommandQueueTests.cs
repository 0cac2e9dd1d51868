using AgentService.Platform;
using AgentService.Platform.Commands;
using Xunit;

namespace AgentService.Tests
{
    public class CommandQueueTests
    {
        class Numbered : PlatformCommand
        {
            public readonly int N;
            public Numbered(int n) { N = n; }
            public override void Execute(ICommandContext cmdCtx) { }
            public override bool ParseArguments(string args) { return true; }
        }

        /// <summary>
        /// Enqueues 0 to count−1, checks Size, then expects the same order back, an empty queue,
        /// and null rather than an exception when dequeuing from empty.
        /// </summary>
        static void AssertFifo(CommandQueue queue, int count)
        {
            for (int i = 0; i < count; i++) queue.EnQueue(new Numbered(i));
            Assert.Equal(count, queue.Size);
            for (int i = 0; i < count; i++) Assert.Equal(i, ((Numbered)queue.DeQueue()).N);
            Assert.True(queue.IsEmpty);
            Assert.Null(queue.DeQueue());
        }

        [Fact]
        public void LinkedQueueKeepsOrder()
        {
            LinkedCommandQueue queue = new LinkedCommandQueue();
            // the shell posts no command once its input has ended: the router is given none
            queue.EnQueue(null);
            AssertFifo(queue, 5);
        }

        [Fact]
        public void CircularQueueGrowsPastItsDimensionAndShrinksKeepingOrder()
        {
            CircularCommandQueue queue = new CircularCommandQueue();
            // wrap the circular array before it grows
            for (int i = 0; i < 7; i++) queue.EnQueue(new Numbered(-1));
            for (int i = 0; i < 7; i++) queue.DeQueue();
            AssertFifo(queue, 40);
            // after shrinking, it still takes and gives commands in order
            AssertFifo(queue, 12);
        }
    }
}
