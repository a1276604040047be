/*
 * Uses KeniaPluginOrderContext directly, without the plug-in. One test stores a sale and a refund
 * of the same order, checks that each is found apart, and checks that only the sale gets the
 * device response. The other test checks when CreateDB archives an oversized database file into a
 * zip. Both first register a front through Front.Create, whose data folder holds the database
 * files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.KeniaFiscalService.Dto;
using Resto.Front.Api.KeniaFiscalService.Sql;
using Xunit;

namespace KeniaFiscalService.Tests
{
    public class OrderStorageTests
    {
        [Fact]
        public void A_sale_and_a_refund_of_one_order_are_stored_apart_and_the_sale_gets_its_response()
        {
            Front.Create("B");
            KeniaPluginOrderContext context = null;
            // The context comes back through the ref argument.
            KeniaPluginOrderContext.CreateDB(null, true, ref context);
            var sale = new ChequeTask { Id = Guid.NewGuid(), OrderId = Guid.NewGuid(), OrderNumber = 7, OperationTime = DateTime.Now, PrepaymentIds = new List<Guid>() };

            context.CreateOrder(sale);
            Assert.Equal(7, context.GetSaleOrderById(sale.OrderId).ChequeTask.OrderNumber);
            // A newly stored order has no response until UpdateOrderResponseData gives it one.
            Assert.Null(context.GetSaleOrderById(sale.OrderId).Response);
            Assert.Null(context.GetRefundOrderById(sale.OrderId));

            context.UpdateOrderResponseData(sale, new TrnsSalesSaveWrResData { RcptNo = 3, RcptSign = "SIGN" });
            Assert.Equal("SIGN", context.GetSaleOrderById(sale.OrderId).Response.RcptSign);
            Assert.Null(context.GetSaleOrderById(sale.OrderId).Document);

            // The refund shares the sale's order id but is kept as its own record; storing it
            // leaves the sale's response, receipt 3, in place.
            var refund = new ChequeTask { Id = Guid.NewGuid(), OrderId = sale.OrderId, OrderNumber = 7, IsRefund = true, OperationTime = DateTime.Now };
            context.CreateOrder(refund);
            var storedRefund = context.GetRefundOrderById(sale.OrderId);
            Assert.True(storedRefund.ChequeTask.IsRefund);
            Assert.Null(storedRefund.Response);
            Assert.Equal(3, context.GetSaleOrderById(sale.OrderId).Response.RcptNo);
        }

        [Fact]
        public void An_oversized_database_is_archived_at_start_only_when_all_cafe_sessions_are_closed()
        {
            var front = Front.Create("B");
            KeniaPluginOrderContext context = null;
            // The context is kept for the process: open the run's main database first.
            KeniaPluginOrderContext.CreateDB(null, false, ref context);
            var id = Guid.NewGuid();
            // The database for an id lives at DataDirectory/<id>/kenya_001.sdf, created here at
            // the size the test name calls oversized.
            var file = Path.Combine(Front.DataDirectory, id.ToString(), "kenya_001.sdf");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (var stream = File.Create(file))
                stream.SetLength(104927601);

            front.AllCafeSessionsClosed = false;
            // With a session still open, the archive is refused with a warning and the file stays.
            KeniaPluginOrderContext.CreateDB(id, false, ref context);
            Assert.Contains("warning: Kenya Fiscal Service: DB backup failed. Shift is open. Close all shifts and send all unsending data!", front.Messages);
            Assert.True(File.Exists(file));

            front.AllCafeSessionsClosed = true;
            // Calling again with the same id once all sessions are closed archives the file: the
            // .sdf is gone, and one zip named after it sits in the same folder.
            KeniaPluginOrderContext.CreateDB(id, false, ref context);
            Assert.Contains("notification: Kenya Fiscal Service: DB backup completed .", front.Messages);
            Assert.False(File.Exists(file));
            Assert.Single(Directory.GetFiles(Path.GetDirectoryName(file), "kenya_001.sdf.*.zip"));
        }
    }
}
