/*
 * Tests that an event and its orders are stored in the event's folder and read back by a fresh
 * ApplicationSettings, that orders export to CSV, that an event name is turned into a folder-safe
 * name, and that an event can't be made until the seven packages exist. Each test builds its own
 * DataFolder and deletes it on dispose. Any test that expects an event to be created writes the
 * packages first.
 */
using System.IO;
using Priveria.PhotoMill.Communication.Model;
using Priveria.PhotoMill.Model.ImageCollections;
using Priveria.PhotoMill.Model.Orders;
using Xunit;

namespace PhotoMillShared.Tests
{
    public class EventOrdersTests
    {
        [Fact]
        public void OrdersOfAnEventNamedWithCapitalsSurviveAReloadAndExportAsCsv()
        {
            using (var data = new DataFolder())
            {
                // Without the packages, new Event throws KeyNotFoundException, as the last test
                // shows.
                data.WritePackages();
                var pmEvent = new Event(data.Settings) { Name = "Reef Day", Label = "Reef Day" };
                pmEvent.Orders.Orders.Add(new Order(data.Settings, new OrderDetails { CustomerNameFirst = "Ann", CustomerNameLast = "Lee", CustomerEmail = "ann@example.com" }, true));
                pmEvent.Save();

                // Reopen gives settings with nothing cached, so this lookup reads the event and
                // its order back from disk, under a name with capitals and a space.
                var reloaded = data.Reopen().Events["Reef Day"];
                var order = Assert.Single(reloaded.Orders.Orders);
                // The first number from a fresh data folder is PX10001, as in OrderTests.
                Assert.Equal("PX10001", order.OrderNumberBase);
                Assert.Equal("Ann", order.Customer.NameFirst);

                var csvPath = Path.Combine(data.Settings.DataDirectoryBase, "orders.csv");
                reloaded.Orders.ExportCsv(csvPath);
                var lines = File.ReadAllLines(csvPath);
                Assert.Equal("Order Number,First Name,Last Name,Email,Phone,Notes", lines[0]);
                // The row starts with the order's Identifier. Phone and notes are empty, so only
                // the prefix is checked, and the length check below rules out a stray row after
                // the header and the single order.
                Assert.StartsWith(order.Identifier + ",Ann,Lee,ann@example.com,", lines[1]);
                Assert.Equal(2, lines.Length);
            }
        }

        [Fact]
        public void AnEventNamedWithCapitalsIsListedOnceAndFoundById()
        {
            using (var data = new DataFolder())
            {
                data.WritePackages();
                var pmEvent = new Event(data.Settings) { Name = "Reef Day", Label = "Reef Day" };
                pmEvent.Save();

                var settings = data.Reopen();
                var byName = settings.Events["Reef Day"];
                // The name lookup and the enumeration must give the same instance, and the count
                // of one shows the event isn't listed a second time under another key.
                Assert.Same(byName, Assert.Single(settings.Events));
                Assert.Equal(1, settings.Events.Count);

                Event byId;
                // A second Reopen makes the id lookup work on its own, without the cache that the
                // name lookup filled.
                Assert.True(data.Reopen().Events.TryGetValue(pmEvent.Id, out byId));
                Assert.Equal("Reef Day", byId.Name);
            }
        }

        [Fact]
        public void AnEventNameIsMadeSafeForItsFolder()
        {
            using (var data = new DataFolder())
            {
                data.WritePackages();
                // The name reads back made safe right after it is set, before any save, and
                // ContentDirectory is built from that safe name.
                var pmEvent = new Event(data.Settings) { Name = "Reef/Day" };

                Assert.Equal("Reef_Day", pmEvent.Name);
                Assert.Equal(Path.Combine(data.Settings.EventsDirectory, "Reef_Day"), pmEvent.ContentDirectory);
            }
        }

        [Fact]
        public void ANewEventNeedsTheSevenPackages()
        {
            using (var data = new DataFolder())
            {
                // DataFolder writes no packages by itself, so constructing an event fails.
                Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => new Event(data.Settings));
            }
        }
    }
}
