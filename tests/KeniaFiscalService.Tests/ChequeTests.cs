/*
 * Drives the plug-in's cheque processor and its init-info menu button against a local
 * FiscalDeviceServer on port 9090. Each test checks what the device receives, what the order
 * context stores and the next invoice number saved in counter.json. The constructor deletes the
 * counter file, sets up a front with band B at 16%, registers two products and one order, and then
 * constructs FiscalService. Print runs BeforeDoChequeAction the way the front does before
 * printing. The standard sale cheque totals 227 over four lines, one of them free.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using FiscalDevice;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Devices;
using Resto.Front.Api.KeniaFiscalService;
using Resto.Front.Api.KeniaFiscalService.Sql;
using Xunit;

namespace KeniaFiscalService.Tests
{
    /// <summary>The cheque processor and the init-info button, as the plug-in registers them, against the device stand-in.</summary>
    public class ChequeTests : IDisposable
    {
        /// <summary>
        /// Every test listens on the same local address; test parallelization is disabled for the
        /// run, so one port serves the tests one after another.
        /// </summary>
        private readonly FiscalDeviceServer _device = new FiscalDeviceServer("http://localhost:9090/");
        private readonly Guid _productB2 = Guid.NewGuid();
        /// <summary>
        /// _productB2 carries category "B+2" at 18% and _productA0 carries "A+0" at 0%; the sale
        /// lines use them to check how the figure after the plus is taken off the rate.
        /// </summary>
        private readonly Guid _productA0 = Guid.NewGuid();
        private readonly Order _order = new Order();
        private readonly ScriptedViewManager _cashier = new ScriptedViewManager();
        private readonly StandInFront _front;
        private readonly FiscalService _plugin;

        public ChequeTests()
        {
            // The data folder is shared by the whole run, so deleting the counter file makes each
            // test start again at invoice 1 instead of going on from the previous test's number.
            System.IO.File.Delete(Front.CounterFile);
            _front = Front.Create("B");
            _front.Products[_productB2] = new Product { TaxCategory = new TaxCategory { Name = "B+2", VatPercent = 18m } };
            _front.Products[_productA0] = new Product { TaxCategory = new TaxCategory { Name = "A+0", VatPercent = 0m } };
            _front.Orders[_order.Id] = _order;
            _plugin = new FiscalService();
        }

        public void Dispose()
        {
            _plugin.Dispose();
            _device.Dispose();
        }

        /// <summary>
        /// Single() fails unless exactly one processor is registered when it is called.
        /// </summary>
        private IChequeTaskProcessor Processor => _front.ChequeTaskProcessors.Single();

        /// <summary>
        /// GetInstance(null) reads the context the plug-in keeps for the process, so the tests see
        /// what the plug-in stored.
        /// </summary>
        private static KeniaPluginOrderContext Database => KeniaPluginOrderContext.GetInstance(null);

        /// <summary>
        /// Lines sum to 118 + 0 + 50 + 59 = 227, the cash payment; the water has a zero sum, and
        /// the bread is the only line with a measuring unit and the only one in band A.
        /// </summary>
        private ChequeTask SaleCheque() => new ChequeTask
        {
            Id = Guid.NewGuid(),
            OrderId = _order.Id,
            OrderNumber = 7,
            OperationTime = new DateTime(2026, 12, 14, 12, 30, 0),
            CashPayment = 227m,
            Sales = new List<ChequeSale>
            {
                new ChequeSale { ProductId = _productB2, Code = "TEA1", Name = "Tea", Amount = 2, Price = 59m, Sum = 118m },
                new ChequeSale { ProductId = _productB2, Code = "WTR", Name = "Water", Amount = 1, Price = 0m, Sum = 0m },
                new ChequeSale { ProductId = _productA0, Code = "BRD", Name = "Bread", Amount = 1, Price = 50m, Sum = 50m, MeasuringUnit = new MeasuringUnit { Code = "KG" } },
                new ChequeSale { ProductId = _productB2, Code = "CK", Name = "Cake", Amount = 1, Price = 59m, Sum = 59m },
            }
        };

        /// <summary>
        /// No previous result is passed, and the view manager has no answers scripted.
        /// </summary>
        private BeforeDoChequeActionResult Print(ChequeTask cheque) => Processor.BeforeDoChequeAction(cheque, null, new CashRegisterChequeExtensions(), _cashier);

        [Fact]
        public void A_sale_is_sent_with_its_items_and_tax_bands_and_the_fiscal_block_is_printed_after_it()
        {
            var result = Print(SaleCheque());

            var sent = _device.SalesReceived.Single();
            Assert.Equal(("S", "01", "02", 1, 7), ((string)sent["rcptTyCd"], (string)sent["pmtTyCd"], (string)sent["salesSttsCd"], (int)sent["invcNo"], (int)sent["orgInvcNo"]));
            var items = sent["itemList"].ToList();
            // The zero-sum water is not sent, so the three sent items are numbered 1 to 3 at the
            // end of the item code; the bread's KG unit shows in its code, where the other items
            // carry U.
            Assert.Equal(new[] { "KE2NTU0000001", "KE2NTKG0000002", "KE2NTU0000003" }, items.Select(i => (string)i["itemCd"]));
            Assert.Equal(new[] { "B", "A", "B" }, items.Select(i => (string)i["taxTyCd"]));
            // B+2 at 18% is sent in band B at 16%: the tea's 118 holds 100 net, which at 16% makes
            // 116 with 16 tax; the cake's 59 gives 50 net, 58 and 8; the bread at 0% stays 50 with
            // no tax.
            Assert.Equal(new[] { 116m, 50m, 58m }, items.Select(i => (decimal)i["totAmt"]));
            Assert.Equal(new[] { 16m, 0m, 8m }, items.Select(i => (decimal)i["taxAmt"]));
            // taxblAmtB is the net 100 + 50 = 150 and taxAmtB is 16 + 8 = 24, while band A holds
            // the bread's 50.
            Assert.Equal((3, 150m, 24m, 16m, 50m, 0m), ((int)sent["totItemCnt"], (decimal)sent["taxblAmtB"], (decimal)sent["taxAmtB"], (decimal)sent["taxRtB"], (decimal)sent["taxblAmtA"], (decimal)sent["taxAmtA"]));
            // 150 + 50 = 200 taxable, and 200 + 24 = 224 is the total sent, not the 227 paid.
            Assert.Equal((200m, 24m, 224m), ((decimal)sent["totTaxblAmt"], (decimal)sent["totTaxAmt"], (decimal)sent["totAmt"]));
            // The operation time is sent to the second as yyyyMMddHHmmss, and its day as yyyyMMdd.
            Assert.Equal(("20261214123000", "20261214"), ((string)sent["cfmDt"], (string)sent["salesDt"]));

            // The device's reply is stored with the sale order.
            var reply = Database.GetSaleOrderById(_order.Id).Response;
            Assert.Equal(16, reply.RcptSign.Length);
            var markup = result.AfterCheque.Single().Markup.ToString();
            // The regex puts a hyphen after each group of four characters that does not end the
            // string, so ABCDEFGHIJKLMNOP is expected as ABCD-EFGH-IJKL-MNOP.
            Assert.Contains(Regex.Replace(reply.RcptSign, ".{4}(?!$)", "$0-"), markup);
            Assert.Contains($"KRACUTX1C0374/1", markup);
            // The QR code holds the fixed prefix followed by the raw signature, with no hyphens.
            Assert.Equal("P000000000X00" + reply.RcptSign, result.AfterCheque.Single().Markup.Descendants("qrcode").Single().Value);
            // One sent sale moves the saved next invoice number from 1 to 2.
            Assert.Equal(2ul, Front.SavedCounter);
        }

        [Theory]
        [InlineData(227, 0, 0, "01")]
        [InlineData(0, 227, 0, "05")]
        [InlineData(0, 0, 227, "02")]
        [InlineData(100, 127, 0, null)]
        public void The_payment_type_is_sent_only_for_a_payment_of_one_kind(int cash, int card, int credit, string expected)
        {
            var cheque = SaleCheque();
            cheque.CashPayment = cash;
            // The card list always has one entry, and its sum is 0 when the card is not used, so
            // the 227-cash case proves that a zero card sum does not count as a second kind.
            cheque.CardPayments = new List<Resto.Front.Api.Data.Payments.CardPayment> { new Resto.Front.Api.Data.Payments.CardPayment { Sum = card } };
            cheque.CreditSum = credit;

            Print(cheque);

            // Cash 100 plus card 127 mixes two kinds, so pmtTyCd reads null.
            Assert.Equal(expected, (string)_device.SalesReceived.Single()["pmtTyCd"]);
        }

        [Fact]
        public void After_a_restart_the_invoice_number_goes_on_from_the_saved_counter_and_one_the_device_holds_gets_its_stored_receipt()
        {
            // Invoice 1 goes to the first order, and then the plug-in is disposed.
            Print(SaleCheque());
            _plugin.Dispose();
            // Each call uses a fresh order registered with the front and a FiscalService that
            // lives for one print only, so the invoice number must come from the saved counter.
            Guid PrintOtherOrderAfterRestart()
            {
                var cheque = SaleCheque();
                cheque.OrderId = Guid.NewGuid();
                _front.Orders[cheque.OrderId] = new Order { Id = cheque.OrderId };
                using (new FiscalService())
                    Print(cheque);
                return cheque.OrderId;
            }

            PrintOtherOrderAfterRestart();
            // Setting the counter back to 1 gives the next order an invoice number the device
            // already holds; the device answers with its stored receipt, so that order gets the
            // first order's signature.
            System.IO.File.WriteAllText(Front.CounterFile, "{\"Counter\": 1}");
            var repeated = PrintOtherOrderAfterRestart();

            Assert.Equal(new[] { 1, 2, 1 }, _device.SalesReceived.Select(r => (int)r["invcNo"]));
            Assert.Equal(Database.GetSaleOrderById(_order.Id).Response.RcptSign, Database.GetSaleOrderById(repeated).Response.RcptSign);
        }

        [Fact]
        public void A_cheque_printed_again_is_not_sent_again_when_its_stored_task_has_an_empty_prepayment_list()
        {
            var cheque = SaleCheque();
            // The stored task keeps this empty list, yet the second print of the same cheque must
            // still be recognised as sent.
            cheque.PrepaymentIds = new List<Guid>();
            var first = Print(cheque).AfterCheque.Single().Markup.ToString();

            // Printing the same cheque again warns and only prints, reusing the stored signature.
            var again = Print(cheque).AfterCheque.Single().Markup.ToString();

            Assert.Single(_device.SalesReceived);
            Assert.Contains("warning: Kenya Fiscal Service: Order #7 was sent early. Just printing...", _front.Messages);
            var signature = Database.GetSaleOrderById(_order.Id).Response.RcptSign;
            Assert.Contains(signature.Substring(0, 4) + "-", first);
            Assert.Contains(signature.Substring(0, 4) + "-", again);
            // Only the first print used an invoice number.
            Assert.Equal(2ul, Front.SavedCounter);
        }

        [Fact]
        public void An_item_of_the_default_vat_category_goes_in_its_band_and_a_decimal_surcharge_is_taken_off_the_rate()
        {
            var productB25 = Guid.NewGuid();
            // B+2.5 at 18.5%: 118.5 holds 100 net, which at 16% makes 116 with 16 tax.
            _front.Products[productB25] = new Product { TaxCategory = new TaxCategory { Name = "B+2.5", VatPercent = 18.5m } };
            var cheque = SaleCheque();
            // The soda's product id is not among the front's products, so it falls into the
            // default category B at 16%, where 116 is already 100 net plus 16 tax.
            cheque.Sales = new List<ChequeSale>
            {
                new ChequeSale { ProductId = Guid.NewGuid(), Code = "SODA", Name = "Soda", Amount = 1, Price = 116m, Sum = 116m },
                new ChequeSale { ProductId = productB25, Code = "JUICE", Name = "Juice", Amount = 1, Price = 118.5m, Sum = 118.5m },
            };

            Print(cheque);

            var sent = _device.SalesReceived.Single();
            var items = sent["itemList"].ToList();
            Assert.Equal(new[] { "B", "B" }, items.Select(i => (string)i["taxTyCd"]));
            // Both lines land in band B: net 100 + 100 = 200 and tax 16 + 16 = 32.
            Assert.Equal((16m, 200m, 32m), ((decimal)sent["taxRtB"], (decimal)sent["taxblAmtB"], (decimal)sent["taxAmtB"]));
            Assert.Equal(new[] { 116m, 116m }, items.Select(i => (decimal)i["totAmt"]));
            Assert.Equal(new[] { 16m, 16m }, items.Select(i => (decimal)i["taxAmt"]));
        }

        [Fact]
        public void A_refund_is_sent_as_a_refund_receipt_and_stored_apart_from_the_sale()
        {
            Print(SaleCheque());
            var refund = SaleCheque();
            refund.IsRefund = true;

            // The refund of the same order takes the next invoice number, 2, and moves the counter
            // to 3.
            Print(refund);

            var sent = _device.SalesReceived.Last();
            Assert.Equal(("R", "06", 2), ((string)sent["rcptTyCd"], (string)sent["rfdRsnCd"], (int)sent["invcNo"]));
            var storedRefund = Database.GetRefundOrderById(_order.Id);
            var storedSale = Database.GetSaleOrderById(_order.Id);
            Assert.True(storedRefund.ChequeTask.IsRefund);
            Assert.NotEqual(storedSale.Response.RcptSign, storedRefund.Response.RcptSign);
            Assert.Equal(3ul, Front.SavedCounter);
        }

        [Fact]
        public void A_cheque_the_device_refuses_or_cannot_take_is_cancelled_and_the_counter_stays()
        {
            Print(SaleCheque());

            var noItems = SaleCheque();
            noItems.OrderId = Guid.NewGuid();
            // Keeping only the zero-sum water leaves no item to send; the device refuses with code
            // 910, and its message is carried into the exception.
            noItems.Sales = noItems.Sales.Where(s => s.Sum == 0m).ToList();
            var refused = Assert.Throws<OperationCanceledException>(() => Print(noItems));
            Assert.Equal("Error from FiscalService\nError code: 910\nMessage: The sale has no items", refused.Message);

            var longCode = SaleCheque();
            // An 11-character code is over the 10 allowed, and the message names the item.
            longCode.Sales[0].Code = "TEA12345678";
            var tooLong = Assert.Throws<OperationCanceledException>(() => Print(longCode));
            Assert.Equal("'Tea' code length must be between 1 and 10. Current: TEA12345678.", tooLong.Message);

            // With the device closed, the request cannot reach it, and that also cancels the
            // cheque.
            _device.Dispose();
            var unsent = SaleCheque();
            unsent.OrderId = Guid.NewGuid();
            Assert.Throws<OperationCanceledException>(() => Print(unsent));

            // Only the first sale took an invoice number.
            Assert.Equal(2ul, Front.SavedCounter);
        }

        [Fact]
        public void After_the_cheque_the_final_cheque_task_is_stored_on_the_order()
        {
            var cheque = SaleCheque();
            Print(cheque);
            // The prepayment list is changed after printing; AfterDoChequeAction must store this
            // final task in place of the one stored before printing.
            cheque.PrepaymentIds = new List<Guid> { Guid.NewGuid() };

            Processor.AfterDoChequeAction(cheque, new PostResult(), null, _front, _cashier);

            Assert.Equal(cheque.PrepaymentIds, Database.GetSaleOrderById(_order.Id).ChequeTask.PrepaymentIds);
        }

        [Fact]
        public void The_init_info_button_shows_the_device_result_code_message_and_date()
        {
            // The menu handler takes the view manager and a second value, which is null here.
            _front.PluginsMenuButtons["Kenya Fiscal Service initialization"]((_cashier, null));

            Assert.Equal("progress: Receive data from Kenya Fiscal Service", _cashier.Shown[0]);
            // The popup shows the device's result code, its message and the response date, the
            // last in the current culture's short date format.
            Assert.StartsWith("popup: Kenya Fiscal Service initialization: ResultCode : 000\nMessage : It is succeeded\nResponse date : " + DateTime.Today.ToString("d"), _cashier.Shown[1]);
        }
    }
}
