/*
 * Presses the order-edit button with scripted cashier answers and checks the JSON that it keeps in
 * the order's ExternalData under KenyaFiscalServiceData, holding CustomerPin and CustomerName. The
 * tests also check which prompts and errors are shown, and that a stored PIN and name reach both
 * the sale sent to the device and the printed cheque.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FiscalDevice;
using Newtonsoft.Json.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.KeniaFiscalService;
using Xunit;

namespace KeniaFiscalService.Tests
{
    /// <summary>The order-edit-screen button "Add Customer PIN and Name", with the cashier's answers scripted.</summary>
    public class CustomerTinTests : IDisposable
    {
        private const string Key = "KenyaFiscalServiceData";
        private readonly Order _order = new Order();
        private readonly StandInFront _front;
        private readonly FiscalService _plugin;

        public CustomerTinTests()
        {
            _front = Front.Create("B");
            _front.Orders[_order.Id] = _order;
            _plugin = new FiscalService();
        }

        public void Dispose() => _plugin.Dispose();

        /// <summary>
        /// Answers are taken one per prompt, in order; the UnusedAnswers check fails the test if
        /// the button asked fewer questions than were scripted.
        /// </summary>
        private ScriptedViewManager Click(params object[] answers)
        {
            var cashier = new ScriptedViewManager(answers);
            _front.OrderEditScreenButtons["Add Customer PIN and Name"]((_order, _front, cashier));
            Assert.Equal(0, cashier.UnusedAnswers);
            return cashier;
        }

        private (string Pin, string Name) Stored()
        {
            var json = JObject.Parse(_order.ExternalData[Key]);
            return ((string)json["CustomerPin"], (string)json["CustomerName"]);
        }

        [Fact]
        public void A_confirmed_pin_and_name_are_stored_on_the_order_then_printed_and_sent_with_its_cheque()
        {
            // The final true confirms the entries.
            Click("P051234567X", "Jane Wanjiru", true);

            Assert.Equal(("P051234567X", "Jane Wanjiru"), Stored());
            // This uses the same port as ChequeTests; with parallelization disabled, the two
            // servers never run at once.
            using (var device = new FiscalDeviceServer("http://localhost:9090/"))
            {
                var cheque = new ChequeTask
                {
                    Id = Guid.NewGuid(), OrderId = _order.Id, OrderNumber = 12, OperationTime = DateTime.Now, CashPayment = 100m,
                    Sales = new List<ChequeSale> { new ChequeSale { Code = "TEA1", Name = "Tea", Amount = 1, Price = 100m, Sum = 100m } }
                };
                var markup = _front.ChequeTaskProcessors.Single().BeforeDoChequeAction(cheque, null, new CashRegisterChequeExtensions(), new ScriptedViewManager())
                    .AfterCheque.Single().Markup;

                var sent = device.SalesReceived.Single();
                Assert.Equal(("P051234567X", "Jane Wanjiru"), ((string)sent["custTin"], (string)sent["custNm"]));
                // Among the printed pair lines whose left text starts with Customer, the name
                // comes first and the PIN second.
                var customerLines = markup.Elements("pair").Where(p => ((string)p.Attribute("left")).StartsWith("Customer"));
                Assert.Equal(new[] { "Jane Wanjiru", "P051234567X" }, customerLines.Select(p => (string)p.Attribute("right")));
            }
        }

        [Fact]
        public void A_pin_with_a_prefix_not_allowed_a_short_pin_and_a_name_with_a_digit_are_asked_again_and_an_empty_entry_is_taken()
        {
            // Traced: X051234567X is refused for its prefix, P05123 as too short, and A051234567X
            // is accepted; Jane 2 is refused for its digit, the empty name is accepted and true
            // confirms, so the TIN prompt shows 3 times and the name prompt twice.
            var cashier = Click("X051234567X", "P05123", "A051234567X", "Jane 2", "", true);

            Assert.Equal(("A051234567X", ""), Stored());
            Assert.Equal(
                new[] { "error: All Customer TIN should start with letters A,P", "error: The PIN is too short.", "error: In Customer Name letters only!" },
                cashier.Shown.Where(s => s.StartsWith("error: ")));
            Assert.Equal(3, cashier.Shown.Count(s => s == "keyboard: Enter Customer TIN :"));
            Assert.Equal(2, cashier.Shown.Count(s => s == "keyboard: Enter Customer name :"));
        }

        [Theory]
        [InlineData(true, "No")]
        [InlineData(false, "Cancel")]
        [InlineData(false, "Yes", "", "", "Yes")]
        [InlineData(false, "Yes", "P051234567X", "Jane", "Cancel")]
        public void Stored_data_is_kept_on_no_and_deleted_on_cancel_or_when_both_fields_are_cleared(bool kept, params string[] answers)
        {
            // Each case starts with a name and a PIN already stored.
            _order.ExternalData[Key] = "{\"CustomerName\":\"Jane\",\"CustomerPin\":\"P051234567X\"}";

            // Yes becomes true, No false and Cancel null, and other text is typed as entered; with
            // data stored, the first answer replies to the question asked before any entry.
            Click(answers.Select(a => a == "Yes" ? true : a == "No" ? false : a == "Cancel" ? null : (object)a).ToArray());

            Assert.Equal(kept, _order.ExternalData.ContainsKey(Key));
        }
    }
}
