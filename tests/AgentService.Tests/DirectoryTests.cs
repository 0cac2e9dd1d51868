/*
 * Tests the directory facilitator, both through the controller's IServiceController and through
 * agents that register themselves. The tests cover search constraints, edit and deregister,
 * automatic removal when an agent ends or is killed, concurrent register and search, and
 * ServiceDescription.Match. Each platform test starts from Installed.Run and shuts the platform
 * down at the end.
 */
using System.IO;
using System.Threading;
using AgentService.Platform;
using AgentService.Platform.AMS;
using AgentService.Platform.DF;
using Xunit;

namespace AgentService.Tests
{
    public class DirectoryTests
    {
        /// <summary>
        /// Builds one service per type, named agent-type. For example, ("a", "weather", "news")
        /// gives services a-weather and a-news for AID ("a", "test").
        /// </summary>
        static DFAgentDescription Description(string agent, params string[] types)
        {
            DFAgentDescription description = new DFAgentDescription { Aid = new AID(agent, "test") };
            foreach (string type in types) description.Services.Add(new ServiceDescription { Name = agent + "-" + type, Type = type });
            return description;
        }

        [Fact]
        public void ServicesAreRegisteredSearchedEditedAndDeregisteredFromTheController()
        {
            using (Installed p = new Installed())
            {
                PlatformController controller = p.Run(new SyncOutput());
                IServiceController services = controller.Services;
                services.Register(Description("a", "weather", "news"));
                services.Register(Description("b", "weather"));
                ServiceDescription weather = new ServiceDescription { Type = "weather" };

                // A search by type alone matches both a and b for weather.
                Assert.Equal(2, services.SearchAgent(weather).Length);
                Assert.Empty(services.SearchAgent(new ServiceDescription { Type = "sports" }));
                // With a limit of -1, both matches are returned, while a limit of 1 caps the
                // result at one. The Depth and Breadth methods return the same two entries.
                Assert.Equal(2, services.SearchAgent(weather, new SearchConstraints(0, -1, SearchMethod.Local)).Length);
                Assert.Single(services.SearchAgent(weather, new SearchConstraints(0, 1, SearchMethod.Local)));
                Assert.Equal(2, services.SearchAgent(weather, new SearchConstraints(1, -1, SearchMethod.Depth)).Length);
                Assert.Equal(2, services.SearchAgent(weather, new SearchConstraints(1, -1, SearchMethod.Breadth)).Length);

                // Edit replaces a's services, so a no longer matches weather and b is the only
                // weather result.
                services.Edit(Description("a", "sports"));
                Assert.Equal("b", services.SearchAgent(weather)[0].Aid.Name);
                Assert.Single(services.SearchAgent(new ServiceDescription { Type = "sports" }));

                // With a already moved to sports, removing b leaves no weather provider.
                services.Deregister(new AID("b", "test"));
                Assert.Empty(services.SearchAgent(weather));
                controller.ShutdownPlatform();
            }
        }

        [Fact]
        public void AnAgentRegistersItsOwnServicesAndLeavesTheYellowPagesWhenItEndsOrIsKilled()
        {
            using (Installed p = new Installed())
            {
                SyncOutput output = new SyncOutput();
                PlatformController controller = p.Run(output);
                controller.Services.CreateAgent(typeof(ProviderAgent).FullName, "provider", null, false);
                controller.Services.CreateAgent(typeof(AdvertiserAgent).FullName, "advertiser", null, false);
                controller.Services.ActivateAllAgents();
                ServiceDescription news = new ServiceDescription { Type = "news" };
                // Polls up to 200 times at 25 ms, because the advertiser registers from its own
                // thread.
                for (int i = 0; i < 200 && controller.Services.SearchAgent(news).Length == 0; i++) Thread.Sleep(25);
                Assert.Equal("advertiser", controller.Services.SearchAgent(news)[0].Aid.Name);

                controller.Services.KillAgent(new AID("advertiser", "test"));
                // The search runs right after KillAgent with no wait, so the test expects the kill
                // to remove the entry before it returns.
                Assert.Empty(controller.Services.SearchAgent(news));
                // Waits for the provider's behaviour to finish so its report is in the output.
                controller.Services.WaitForAllAgents();
                Assert.Contains("[provider] registered by provider; after edit weather 0 forecast 1; after deregister 0", output.ToString());

                // The controller registers a service on counter's behalf before the agent runs.
                // The empty search after counter ends shows that ending an agent removes those
                // entries too.
                controller.Services.Register(Description("provider", "weather"));
                controller.Services.CreateAgent(typeof(CounterAgent).FullName, "counter", null, false);
                controller.Services.Register(Description("counter", "counting"));
                controller.Services.ActivateAllAgents();
                controller.Services.WaitForAllAgents();
                Assert.Empty(controller.Services.SearchAgent(new ServiceDescription { Type = "counting" }));
                controller.ShutdownPlatform();
            }
        }

        [Fact]
        public void ServicesRegisteredAndDeregisteredWhileOthersSearchAreKept()
        {
            using (Installed p = new Installed())
            {
                PlatformController controller = p.Run(new SyncOutput());
                IServiceController services = controller.Services;
                ServiceDescription weather = new ServiceDescription { Type = "weather" };
                // The background thread registers 1000 weather entries and registers then
                // deregisters 1000 news entries, while the main thread adds 1000 more weather
                // entries and searches. The expected 2000 weather and 0 news results show that no
                // registration or deregistration is lost.
                Thread registering = new Thread(() =>
                {
                    for (int i = 0; i < 1000; i++)
                    {
                        services.Register(Description("a" + i, "weather"));
                        services.Register(Description("gone" + i, "news"));
                        services.Deregister(new AID("gone" + i, "test"));
                    }
                });
                registering.Start();
                for (int i = 0; i < 1000; i++)
                {
                    services.Register(Description("b" + i, "weather"));
                    services.SearchAgent(weather);
                }
                registering.Join();
                Assert.Equal(2000, services.SearchAgent(weather).Length);
                Assert.Empty(services.SearchAgent(new ServiceDescription { Type = "news" }));
                controller.ShutdownPlatform();
            }
        }

        [Fact]
        public void ServicesMatchOnTheFieldsTheComparisonNames()
        {
            // TypeOnly ignores the name, NameOnly ignores the type, and NameAndType needs both to
            // be equal.
            ServiceDescription offered = new ServiceDescription { Name = "daily", Type = "weather" };
            Assert.True(offered.Match(new ServiceDescription { Name = "other", Type = "weather" }, ServiceComparison.TypeOnly));
            Assert.False(offered.Match(new ServiceDescription { Name = "daily", Type = "news" }, ServiceComparison.TypeOnly));
            Assert.True(offered.Match(new ServiceDescription { Name = "daily", Type = "news" }, ServiceComparison.NameOnly));
            Assert.False(offered.Match(new ServiceDescription { Name = "other", Type = "weather" }, ServiceComparison.NameAndType));
            Assert.True(offered.Match(new ServiceDescription { Name = "daily", Type = "weather" }, ServiceComparison.NameAndType));
        }
    }
}
