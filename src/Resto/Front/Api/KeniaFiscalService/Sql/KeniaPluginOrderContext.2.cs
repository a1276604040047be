/*
 * Keeps a local SQL Server Compact store of fiscal orders and serializes all access to it.
 * CreateDB must run first. It picks the folder and archives an oversized database file when all
 * cafe shifts are closed. It then builds the single shared context through GetInstance and creates
 * the schema if it is missing. Every query and update afterwards goes through
 * ExecuteDatabaseOperation, which holds a lock, logs start and finish in debug mode and turns
 * failures into one generic error. Each row keeps the cheque task, the service response and the
 * print document as JSON blobs, and a row with no response counts as unsent.
 */
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.KeniaFiscalService.Dto;
using Resto.Front.Api.KeniaFiscalService.Helpers;
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;

namespace Resto.Front.Api.KeniaFiscalService.Sql
{
    public class KeniaPluginOrderContext : DataContext
    {
        /// <summary>
        /// The database version is part of the file name, so each database version opens its own
        /// file.
        /// </summary>
        private static readonly string dbName = $"kenya_{PluginHelpers.VersionDB}.sdf";
        /// <summary>
        /// Volatile so that the double-checked lock in GetInstance publishes a fully built object.
        /// Every instance method queries through this field rather than through this.
        /// </summary>
        private static volatile KeniaPluginOrderContext _instance;
        private static readonly object _lock = new object();
        private static MappingSource mappingSource = new AttributeMappingSource();
        private const long mBytes = 100; // new DB size in mb
        /// <summary>
        /// Worked value: 100 * 1024 * 1024 + 100 * 100 * 7 = 104,857,600 + 70,000 = 104,927,600
        /// bytes. Only a file larger than this counts as critical.
        /// </summary>
        private const long maxSizeInBytes = mBytes * 1024 * 1024 + mBytes * 100 * 7;
        /// <summary>
        /// Set by CreateDB. When true, ExecuteDatabaseOperation writes the start and finish debug
        /// lines.
        /// </summary>
        private static bool debug;

        /// <summary>
        /// Returns true only when the file is strictly larger than maxSizeInBytes. A missing or
        /// unreadable file makes FileInfo.Length throw; the empty catch leaves the size at 0, so
        /// that file is not critical.
        /// </summary>
        private static bool DbSizeIsCritical(string fname)
        {
            bool res = false;
            long fileSize = 0;
            try
            {
                fileSize = new FileInfo(fname)?.Length ?? 0;
            }
            catch
            {
            }
            if (fileSize > maxSizeInBytes)
                res = true;
            return res;
        }

        /// <summary>
        /// This only warns the user. Archiving happens in CreateDB, on the next start with all
        /// shifts closed.
        /// </summary>
        public static void CheckDbSize(string fname)
        {
            if (DbSizeIsCritical(fname))
            {
                PluginContext.Operations.AddWarningMessage("The plugin database size exceeds the allowed size. To create an archive, you need to close the shifts on the FR, restart the front.", PluginHelpers.PluginName, TimeSpan.FromMinutes(3));
            }
        }

        /// <summary>
        /// With a null id the database sits in the storage root; otherwise it goes in a subfolder
        /// named after the id. Only the first call's connection string is used, because GetInstance
        /// keeps the first instance.
        /// </summary>
        public static void CreateDB(Guid? id, bool debugMode, ref KeniaPluginOrderContext instance)
        {
            debug = debugMode;
            // A null id gives the storage root; otherwise the id's string form is used as the
            // subfolder name.
            string dDir = id != null ? Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), string.Format("{0}", id)) : PluginContext.Integration.GetDataStorageDirectoryPath();
            if (!Directory.Exists(dDir))
                Directory.CreateDirectory(dDir);
            string fname = Path.Combine(dDir, dbName);
            // An oversized file is zipped beside itself under a timestamped name and then deleted.
            // The database is then created empty below. With a shift still open, the old file is
            // kept and used as is.
            if (DbSizeIsCritical(fname))
            {
                if (PluginContext.Operations.IsAllCafeSessionsClosed())
                {
                    try
                    {
                        string destinationArchiveFileName = Path.Combine(dDir, $@"{dbName}.{DateTime.Now:yy.MM.dd.HH.mm.ss}.zip");
                        using (ZipArchive archive = ZipFile.Open(destinationArchiveFileName, ZipArchiveMode.Create))
                        {
                            archive.CreateEntryFromFile(fname, dbName);
                        }
                        // The delete runs only after the zip was written. Any failure in this
                        // block is logged and leaves the old file in place.
                        File.Delete(fname);
                        PluginContext.Log.Info("CreateDB :: old db has been archived to " + destinationArchiveFileName);
                        PluginContext.Operations.AddNotificationMessage("DB backup completed .", PluginHelpers.PluginName, TimeSpan.FromSeconds(30));
                    }
                    catch (Exception ex)
                    {
                        PluginContext.Log.Error("CreateDB :: Error on create archive.", ex);
                    }
                }
                else
                {
                    PluginContext.Operations.AddWarningMessage("DB backup failed. Shift is open. Close all shifts and send all unsending data!", PluginHelpers.PluginName, TimeSpan.FromMinutes(3));
                }
            }
            PluginContext.Log.Info("CreateDB :: Database path : " + dDir);
            var conStr = "Persist Security Info = False; Data Source = " + "\"" + fname + "\"" + "; File Mode = 'Read Write'; Max Database Size = 2048; SSCE:Default Lock Timeout=300000; Flush interval = 1";

            // The ref parameter receives the same object as _instance, which the following lines
            // use.
            instance = GetInstance(conStr);
            try
            {
                // CreateDatabase builds the tables from the attribute mapping of the entity types,
                // such as Orders.
                if (!_instance.DatabaseExists())
                {
                    _instance.CreateDatabase();
                    _instance.SubmitChanges();
                    PluginContext.Log.Info("Database " + dbName + " v." + PluginHelpers.VersionDB +" not found and created successful.");
                }

                PluginContext.Log.Info("Database found. Connection successful.");
            }
            catch (Exception e)
            {
                // On failure the singleton stays assigned, but the caller gets a
                // CannotCreateEntityException that carries only the original message.
                throw new CannotCreateEntityException(e.Message);
            }
        }

        public static KeniaPluginOrderContext GetInstance(string connection)
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new KeniaPluginOrderContext(connection);
                    }
                }
            }
            return _instance;
        }

        public KeniaPluginOrderContext(string connection) : base(connection, mappingSource)
        {
        }
        public KeniaPluginOrderContext(System.Data.IDbConnection connection) : base(connection, mappingSource)
        {
        }
        public KeniaPluginOrderContext(string connection, MappingSource mappingSource) : base(connection, mappingSource)
        {
        }
        public KeniaPluginOrderContext(System.Data.IDbConnection connection, MappingSource mappingSource) : base(connection, mappingSource)
        {
        }

        /// <summary>
        /// A per-instance lock, but GetInstance hands out one instance, so in practice it
        /// serializes every database call made through that instance.
        /// </summary>
        private object dbContextLock = new object();

        public Table<Orders> Orders
        {
            get
            {
                return GetTable<Orders>();
            }
        }

        /// <summary>
        /// Unsent means Response is null. CreateOrder inserts rows without a response, and
        /// UpdateOrderResponseData fills it in.
        /// </summary>
        public List<Orders> GetAllUnsent()
        {
            return ExecuteDatabaseOperation<List<Orders>>(
                () => _instance.Orders?.Where(x => x.Response == null)?.ToList());
        }

        /// <summary>
        /// A sale row has neither the refund flag nor the cancellation flag. The first match is
        /// used. The method returns null when there is none, and null blobs stay null in the
        /// result.
        /// </summary>
        public OrderContext GetSaleOrderById(Guid orderId)
        {
            return ExecuteDatabaseOperation<OrderContext>(() =>
            {
                Orders data = _instance.Orders?.FirstOrDefault(x => x.OrderId == orderId && !x.IsCancelation && !x.IsRefund);
                return data == null
                    ? null
                    : new OrderContext
                    {
                        Id = data?.Id ?? 0,
                        ChequeTask = data?.ChequeTask?.FromJsonBinary<ChequeTask>(),
                        Response = data?.Response?.FromJsonBinary<TrnsSalesSaveWrResData>(),
                        Document = data?.Document?.FromJsonBinary<Data.Print.Document>()
                    };
            });
        }
        /// <summary>
        /// The filter is the opposite of the sale lookup: a row matches when either flag is set, so
        /// a refund and a cancellation for the same order are not told apart.
        /// </summary>
        public OrderContext GetRefundOrderById(Guid orderId)
        {
            return ExecuteDatabaseOperation<OrderContext>(() =>
            {
                Orders data = _instance.Orders?.FirstOrDefault(x => x.OrderId == orderId && (x.IsCancelation || x.IsRefund));
                return data == null
                    ? null
                    : new OrderContext
                    {
                        Id = data?.Id ?? 0,
                        ChequeTask = data?.ChequeTask?.FromJsonBinary<ChequeTask>(),
                        Response = data?.Response?.FromJsonBinary<TrnsSalesSaveWrResData>(),
                        Document = data?.Document?.FromJsonBinary<Data.Print.Document>()
                    };
            });
        }

        /// <summary>
        /// The row is inserted and submitted at once with no Response, so it shows up in
        /// GetAllUnsent until a response is saved. The Document blob is not set here.
        /// </summary>
        public void CreateOrder(ChequeTask chequeTask)
        {
            ExecuteDatabaseOperation<object>(() =>
            {
                _instance.Orders.InsertOnSubmit(new Orders()
                {
                    Id = 0,
                    DateTime = chequeTask.OperationTime,
                    OrderId = chequeTask.OrderId,
                    IsRefund = chequeTask.IsRefund,
                    IsCancelation = chequeTask.IsCancellation,
                    ChequeTask = chequeTask.ToJsonBinary()
                });
                _instance.SubmitChanges();
                return null;
            });
        }


        /// <summary>
        /// The match uses OrderId plus both flags, so the sale row and the refund row of one order
        /// are updated separately. A missing row throws, and ExecuteDatabaseOperation logs that
        /// error and rethrows it as "Database Error.". The stored cheque task is overwritten along
        /// with the response.
        /// </summary>
        public void UpdateOrderResponseData(ChequeTask chequeTask, TrnsSalesSaveWrResData response)
        {

            ExecuteDatabaseOperation<object>(() =>
            {
                Orders order = _instance.Orders?.FirstOrDefault(x => x.OrderId == chequeTask.OrderId &&
                                 x.IsRefund == chequeTask.IsRefund &&
                                 x.IsCancelation == chequeTask.IsCancellation);
                if (order == null)
                {
                    throw new Exception($"UpdateOrderResponseData. Order {chequeTask.OrderNumber} (OrderId : { chequeTask.OrderId}, ChequeTask Id : { chequeTask.Id}) not found.");
                }
                order.ChequeTask = chequeTask.ToJsonBinary();
                order.Response = response.ToJsonBinary();
                _instance.SubmitChanges();
                return null;
            });
        }

        /// <summary>
        /// Only the ChequeTask blob is rewritten. Response and Document keep their stored values.
        /// </summary>
        public void UpdateOrderDocumentData(ChequeTask chequeTask)
        {

            ExecuteDatabaseOperation<object>(() =>
            {
                Orders order = _instance.Orders?.FirstOrDefault(x => x.OrderId == chequeTask.OrderId &&
                                 x.IsRefund == chequeTask.IsRefund &&
                                 x.IsCancelation == chequeTask.IsCancellation);
                if (order == null)
                {
                    throw new Exception($"UpdateOrderDocumentData. {chequeTask.OrderNumber} (OrderId : {chequeTask.OrderId}, ChequeTask Id : {chequeTask.Id}) not found.");
                }
                order.ChequeTask = chequeTask.ToJsonBinary();
                _instance.SubmitChanges();
                return null;
            });
        }

        /// <summary>
        /// Frame 1 of the stack trace is the public method that called this one, because the
        /// delegate runs later inside the lock; that name tags every log line.
        /// </summary>
        private T ExecuteDatabaseOperation<T>(Func<T> func)
        {
            // получим имя метода, который вызвал функцию ExecuteDatabaseOperation
            var caller = new StackTrace().GetFrame(1).GetMethod().Name;
            T res;
            try
            {
                lock (dbContextLock)
                {
                    PluginHelpers.Debug(Log, "Sql." + caller + " :: started.", debug);
                    res = func.Invoke();
                    PluginHelpers.Debug(Log, "Sql." + caller + " :: finished.", debug);
                }
            }
            catch (Exception ex)
            {
                // The full exception chain goes only to the log. Callers get a plain exception
                // with no inner exception, so the original type and stack are not passed on.
                Log.Error("Sql." + caller + " :: Database operation failed: " + ExceptionMessages(ex));
                throw new Exception("Database Error.");
            }

            return res;
        }

        /// <summary>
        /// Joins the ToString of the exception and of each nested inner exception with two spaces
        /// between them, recursing until InnerException is null.
        /// </summary>
        private static string ExceptionMessages(Exception ex)
        {
            if (ex.InnerException == null)
                return ex.ToString();
            else
                return ex.ToString() + "  " + ExceptionMessages(ex.InnerException);
        }

        private static ILog Log
        {
            get { return PluginContext.Log; }
        }
    }
}
