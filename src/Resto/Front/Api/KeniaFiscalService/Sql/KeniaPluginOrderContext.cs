/*
 * Keeps a journal of fiscal cheque tasks in a SQL Server Compact file. CreateDB picks the file
 * location, archives and deletes an oversized file when all cafe sessions are closed, and then
 * opens or creates the database through the GetInstance singleton. CreateOrder stores a serialized
 * cheque task without a response, and GetAllUnsent returns that row until UpdateOrderResponseData
 * adds one. Sale and refund lookups tell rows apart by the refund and cancellation flags. Every
 * data method runs through ExecuteDatabaseOperation, which locks, logs and replaces any failure
 * with a generic exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.KeniaFiscalService.Dto;
using Resto.Front.Api.KeniaFiscalService.Helpers;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.KeniaFiscalService.Interfaces;

namespace Resto.Front.Api.KeniaFiscalService.Sql
{
  /// <summary>
  /// LINQ to SQL context over a SQL Server Compact file. Data methods act on the shared _instance
  /// set up by CreateDB, and each runs under dbContextLock.
  /// </summary>
  public class KeniaPluginOrderContext : DataContext
  {
    #region Singleton

    /// <summary>
    /// The single shared context. It is volatile so that the unlocked check in GetInstance sees a
    /// fully built object.
    /// </summary>
    private static volatile KeniaPluginOrderContext _instance;
    private static readonly object _lock = new object();
    private const long mBytes = 100L;
    /// <summary>
    /// 100 * 1024 * 1024 + 100 * 100 * 7 = 104,857,600 + 70,000 = 104,927,600 bytes. Only a file
    /// strictly larger than this counts as critical.
    /// </summary>
    private const long maxSizeInBytes = mBytes * 1024 * 1024 + mBytes * 100 * 7; //100 Mb
    private static readonly string dbName = $"kenya_{GlobalConst.VersionDB}.sdf";
    private static MappingSource mappingSource = new AttributeMappingSource();
    
    /// <summary>
    /// Set on each CreateDB call and read by ExecuteDatabaseOperation to turn its started/finished
    /// debug lines on or off.
    /// </summary>
    private static bool debug;
    private static bool DbSizeIsCritical(string fname)
    {
        // A missing or unreadable file leaves the size at 0, so it is never reported as critical.
        var fileSize = 0L;
        try
        {
            fileSize = new FileInfo(fname).Length;
        }
        catch { }
        return fileSize > maxSizeInBytes;
    }

    /// <summary>
    /// Only shows a warning. The archive itself is made only in CreateDB.
    /// </summary>
    public static void CheckDbSize(string fname)
    {
        if (DbSizeIsCritical(fname)) { PluginContext.Operations.AddWarningMessage("The plugin database size exceeds the allowed size. To create an archive, you need to close the shifts on the FR, restart the front.", GlobalConst.PluginName, TimeSpan.FromMinutes(3)); }
    }

    public static void CreateDB(Guid? id, bool debugMode, ref KeniaPluginOrderContext instance)
    {
      debug = debugMode;
      // With no id, the file sits directly in the data storage directory. With an id, it goes in a
      // subfolder named after the Guid's default string form.
      var dbPath = id == null ? PluginContext.Integration.GetDataStorageDirectoryPath() : Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), string.Format("{0}", id));
      if (!Directory.Exists(dbPath)){ Directory.CreateDirectory(dbPath); }
      var fname = Path.Combine(dbPath, dbName);
      
      //Если БД переполнена, создаем архив (бывалает)
      if (DbSizeIsCritical(fname))
      {
          // Archiving deletes the live file, so it happens only when every cafe session is closed.
          // Otherwise the oversized file stays in use and a warning is shown.
          if (PluginContext.Operations.IsAllCafeSessionsClosed())
          {
              try
              {
                  // The archive name appends a local yy.MM.dd.HH.mm.ss timestamp to the database
                  // file name, so archives made in different seconds never collide.
                  var archivePath = Path.Combine(dbPath, string.Format("{0}.{1:yy.MM.dd.HH.mm.ss}.zip", dbName, DateTime.Now));
                  using (var archive = ZipFile.Open(archivePath, ZipArchiveMode.Create))                  {
                      archive.CreateEntryFromFile(fname, dbName);
                  }
                  // After the delete, DatabaseExists below returns false and an empty database is
                  // created at the same path. If zipping or deleting throws, the error is only
                  // logged and the old file is kept.
                  File.Delete(fname);
                  PluginContext.Log.Info("CreateDB :: old db has been archived to " + archivePath);
                  PluginContext.Operations.AddNotificationMessage("DB backup completed .", GlobalConst.PluginName, GlobalConst.TimeOutMessage);
              }
              catch(Exception e) { PluginContext.Log.Error("CreateDB :: Error on create archive.", e); }
          }
          else{ PluginContext.Operations.AddWarningMessage("DB backup failed. Shift is open. Close all shifts and send all unsending data!", GlobalConst.PluginName, TimeSpan.FromMinutes(3)); }
      }

      PluginContext.Log.Info("CreateDB :: Database path : " + dbPath);
      var connectionString = "Persist Security Info = False; Data Source = \"" + fname + "\"; File Mode = 'Read Write'; Max Database Size = 2048; SSCE:Default Lock Timeout=300000; Flush interval = 1";
      //Если нет базы, создадим
      instance = GetInstance(connectionString);
      // GetInstance hands back any context made earlier, so a later CreateDB with another id keeps
      // using the first database. Here the ref argument and _instance are the same object.
      try
      {
        // A failure while checking or creating the database is rethrown as
        // CannotCreateEntityException, which carries only the original message.
        if (!_instance.DatabaseExists())
        {
          _instance.CreateDatabase();
          _instance.SubmitChanges();
          PluginContext.Log.Info("Database " + dbName + " v." + GlobalConst.VersionDB + " not found and created successful.");
        }
        PluginContext.Log.Info("Database found. Connection successful.");
      }
      catch (Exception ex) { throw new CannotCreateEntityException(ex.Message); }
    }

    /// <summary>
    /// In this double-checked lock, the outer test skips locking once the context exists. The inner
    /// test stops two threads from both constructing one. The connection string is only used on the
    /// first successful call.
    /// </summary>
    public static KeniaPluginOrderContext GetInstance(string connection)    {
      if (_instance == null)
        lock (_lock){ if (_instance == null) _instance = new KeniaPluginOrderContext(connection); }
      return _instance;
    }


    #endregion


    /// <summary>
    /// Serializes the data methods called on this object, since a DataContext must not be used by
    /// several threads at once.
    /// </summary>
    private object dbContextLock = new object();
    #region Parameters
    public KeniaPluginOrderContext(string connection)
      : base(connection, mappingSource)
    {
    }

    public KeniaPluginOrderContext(IDbConnection connection)
      : base(connection, mappingSource)
    {
    }

    public KeniaPluginOrderContext(string connection, MappingSource mappingSource)
      : base(connection, mappingSource)
    {
    }

    public KeniaPluginOrderContext(IDbConnection connection, MappingSource mappingSource)
      : base(connection, mappingSource)
    {
    }

    public Table<Orders> Orders => GetTable<Orders>();
    #endregion

    #region Methods

    /// <summary>
    /// A row counts as unsent while its Response column is null, which lasts from CreateOrder until
    /// UpdateOrderResponseData stores a response.
    /// </summary>
    public List<Orders> GetAllUnsent() => ExecuteDatabaseOperation(() => _instance.Orders?.Where(x => x.Response == null)?.ToList());

    public OrderContext GetSaleOrderById(Guid orderId)
    {
      return ExecuteDatabaseOperation(() =>
      {
        // A sale row has neither the cancellation nor the refund flag set. If several rows match,
        // the first one the query yields is used.
        var order = _instance.Orders?.FirstOrDefault(x => x.OrderId == orderId && !x.IsCancelation && x.IsRefund == false);
        return order == null ? null : new OrderContext
        {
          Id = order.Id,
          ChequeTask = order.ChequeTask.FromJsonBinary<ChequeTask>(),
          Response = order.Response.FromJsonBinary<TrnsSalesSaveWrResData>(),
          Document = order.Document.FromJsonBinary<Document>()
        };
      });
    }

    public OrderContext GetRefundOrderById(Guid orderId)
    {
      return ExecuteDatabaseOperation(() =>
      {
        // Matches rows where either flag is set, so a cancellation and a refund of the same order
        // are not distinguished here.
        var order = _instance.Orders?.FirstOrDefault(x => x.OrderId == orderId && (x.IsCancelation || x.IsRefund));
        return order == null ? null : new OrderContext
        {
          Id = order.Id,
          ChequeTask = order.ChequeTask.FromJsonBinary<ChequeTask>(),
          Response = order.Response.FromJsonBinary<TrnsSalesSaveWrResData>(),
          Document = order.Document.FromJsonBinary<Document>()
        };
      });
    }

    public void CreateOrder(ChequeTask chequeTask)
    {
      ExecuteDatabaseOperation<object>(() =>
      {
        // Only the cheque task is stored. Response stays unset, which keeps the row in
        // GetAllUnsent.
        _instance.Orders.InsertOnSubmit(new Orders()
        {
          Id = 0,
          DateTime = chequeTask.OperationTime,
          OrderId = chequeTask.OrderId,
          IsRefund = chequeTask.IsRefund,
          IsCancelation = chequeTask.IsCancellation,
          ChequeTask = chequeTask.ToJsonBinary()
        });
        // Submitting at once makes the row exist before either update method looks it up.
        _instance.SubmitChanges();
        return null;
      });
    }

    public void UpdateOrderResponseData(ChequeTask chequeTask, TrnsSalesSaveWrResData response)
    {
      ExecuteDatabaseOperation<object>(() =>
      {
        // The row is matched on order id plus both flags equal to the task's, the same values
        // CreateOrder stored. The cheque task is rewritten together with the response.
        var order = _instance.Orders?.FirstOrDefault(x => x.OrderId == chequeTask.OrderId && x.IsRefund == chequeTask.IsRefund && x.IsCancelation == chequeTask.IsCancellation);
        // ExecuteDatabaseOperation catches this exception, so the caller sees only "Database
        // Error." and the detailed text goes to the log.
        if (order == null) { throw new Exception($"UpdateOrderResponseData. Order {chequeTask.OrderNumber} (OrderId : {chequeTask.OrderId}, ChequeTask Id : {chequeTask.Id}) not found."); }
        order.ChequeTask = chequeTask.ToJsonBinary();
        order.Response = response.ToJsonBinary();
        _instance.SubmitChanges();
        return null;
      });
    }

    public void UpdateOrderDocumentData(ChequeTask chequeTask)
    {
      ExecuteDatabaseOperation<object>(() =>
      {
        var order = _instance.Orders?.FirstOrDefault(x => x.OrderId == chequeTask.OrderId && x.IsRefund == chequeTask.IsRefund && x.IsCancelation == chequeTask.IsCancellation);
        if (order == null) { throw new Exception($"UpdateOrderDocumentData. {chequeTask.OrderNumber} (OrderId : {chequeTask.OrderId}, ChequeTask Id : {chequeTask.Id}) not found."); }
        // Only the cheque task column is replaced. The stored response is left as it was.
        order.ChequeTask = chequeTask.ToJsonBinary();
        _instance.SubmitChanges();
        return null;
      });
    }
    #endregion

    #region Helpers

    private T ExecuteDatabaseOperation<T>(Func<T> func)
    {
      // Frame 1 is the public method that called this helper, and its name labels the log lines.
      var method = new StackTrace().GetFrame(1).GetMethod().Name;
      T returnResult;
      try
      {
        lock (dbContextLock)
        {
          PluginHelpers.Debug(Log, $"Sql.{method} :: started.", debug);
          // The delegate, including its SubmitChanges, runs inside the lock, so queries and writes
          // made through this object never interleave.
          returnResult = func.Invoke();
          PluginHelpers.Debug(Log, $"Sql.{method} :: finished.", debug);
        }
      }
      catch (Exception e)
      {
        Log.Error($"Sql.{method} :: Database operation failed: {ExceptionMessages(e)}");
        // The original exception is not attached. Its full text, with every inner exception,
        // appears only in the log.
        throw new Exception("Database Error.");
      }
      return returnResult;
    }

    private static string ExceptionMessages(Exception ex)
    {
      if (ex.InnerException == null)
      {
        return ex.ToString();
      }
      // Recurses down the InnerException chain, joining each exception's full ToString output with
      // two spaces.
      return ex.ToString() + "  " + ExceptionMessages(ex.InnerException);
    }

    private static ILog Log => PluginContext.Log;

    #endregion

  }
}
