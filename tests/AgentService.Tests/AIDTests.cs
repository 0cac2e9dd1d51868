/*
 * Checks that AIDs compare and hash on name and platform alone, so a fresh copy built from those
 * two strings finds the stored instance.
 */
using System.Collections;
using AgentService.Platform.AMS;
using Xunit;

namespace AgentService.Tests
{
    public class AIDTests
    {
        [Fact]
        public void AidsEqualOnNameAndPlatformOnly()
        {
            AID typed = new AID("bob", "plat");
            // The extra arguments differ from the two-string form, yet equality and the hash code
            // must still match.
            AID created = new AID("bob", "plat", true, "bob", "tcp");
            Assert.Equal(typed, created);
            Assert.Equal(typed.GetHashCode(), created.GetHashCode());
            Assert.NotEqual(typed, new AID("bob", "other"));
            Assert.NotEqual(typed, new AID("alice", "plat"));
        }

        [Fact]
        public void CollectionsFindFreshCopies()
        {
            AIDCollection aids = new AIDCollection();
            aids.Add(new AID("a", "p"));
            aids.Add(new AID("b", "p"));
            Assert.Equal(1, aids.IndexOf(new AID("b", "p")));
            aids.Remove(new AID("a", "p"));
            Assert.False(aids.Contains(new AID("a", "p")));

            // Contains is given a bare AID here and must find the description holding an equal
            // one.
            AgentDescriptionCollection descriptions = new AgentDescriptionCollection();
            descriptions.Add(new AgentDescription(new AID("b", "p"), "", AgentState.Unknown, true, 0));
            Assert.True(descriptions.Contains(new AID("b", "p")));

            // The lookup key is a new instance, so the hit relies on Equals and GetHashCode
            // agreeing.
            Hashtable queues = new Hashtable();
            queues[new AID("b", "p")] = "queue";
            Assert.Equal("queue", queues[new AID("b", "p")]);
        }
    }
}
