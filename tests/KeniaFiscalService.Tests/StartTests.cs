/*
 * Each test builds a fresh fake front with Front.Create, then constructs FiscalService, whose
 * constructor runs the plugin's startup against that front. The assertions then read what the
 * front recorded: logged messages, the shutdown flag, cheque task processors and buttons.
 * Disposing the service runs the stop path, which must undo those registrations.
 */
using System.IO;
using Mono.Data.Sqlite;
using Resto.Front.Api;
using Resto.Front.Api.KeniaFiscalService;
using Xunit;

namespace KeniaFiscalService.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_with_one_default_vat_category_creates_the_database_and_registers_the_processor_and_buttons()
        {
            var front = Front.Create("B");

            using (new FiscalService())
            {
                Assert.Contains("notification: Kenya Fiscal Service: Plugin Kenya Fiscal Service started successfully", front.Messages);
                Assert.False(front.IsShutDown);
                Assert.Single(front.ChequeTaskProcessors);
                Assert.Contains("Kenya Fiscal Service initialization", front.PluginsMenuButtons.Keys);
                Assert.Contains("Add Customer PIN and Name", front.OrderEditScreenButtons.Keys);
                // The database is opened with SQLite even though its file name ends in .sdf. The
                // count query returns 1 only if a table named Orders exists.
                using (var connection = new SqliteConnection("Data Source=" + Path.Combine(Front.DataDirectory, "kenya_001.sdf")))
                {
                    connection.Open();
                    var command = new SqliteCommand("SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = @name", connection);
                    command.Parameters.AddWithValue("@name", "Orders");
                    // ExecuteScalar returns a boxed long, so the expected value must be 1L for
                    // Equal to match.
                    Assert.Equal(1L, command.ExecuteScalar());
                }
            }
        }

        [Fact]
        public void Start_with_two_default_vat_categories_or_an_unreadable_bill_counter_fails_and_shuts_the_plugin_down()
        {
            // Two "B" arguments give two default VAT categories, which startup must reject.
            var front = Front.Create("B", "B");

            using (new FiscalService())
            {
                Assert.Contains("error: Kenya Fiscal Service: Plugin Kenya Fiscal Service failed to start", front.Messages);
                Assert.True(front.IsShutDown);
            }

            // The front is created again, so the asserts below see only the second start.
            front = Front.Create("B");
            // The JSON lacks its closing brace, so the bill counter cannot be read.
            File.WriteAllText(Front.CounterFile, "{\"Counter\": 5");
            using (new FiscalService())
                File.Delete(Front.CounterFile);

            Assert.Contains("error: Kenya Fiscal Service: Plugin Kenya Fiscal Service failed to start", front.Messages);
            Assert.True(front.IsShutDown);
            // A failed start leaves no processor behind.
            Assert.Empty(front.ChequeTaskProcessors);
        }

        [Fact]
        public void Stop_removes_the_cheque_processor_and_both_buttons_from_the_front()
        {
            var front = Front.Create("B");
            var plugin = new FiscalService();
            Assert.Single(front.ChequeTaskProcessors);

            plugin.Dispose();

            Assert.Empty(front.ChequeTaskProcessors);
            Assert.Empty(front.PluginsMenuButtons);
            Assert.Empty(front.OrderEditScreenButtons);
        }
    }
}
