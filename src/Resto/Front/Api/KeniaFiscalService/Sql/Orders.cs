/*
 * Maps one row of the Orders table for LINQ to SQL; the table takes the class name because [Table]
 * gives none. A row holds a database-generated key, the order's id and time, refund and
 * cancellation flags, and three binary columns for a cheque, a response and a document. Every
 * setter compares first, and only on a real change raises PropertyChanging before storing and
 * PropertyChanged after. This lets a DataContext track edits from these events instead of keeping
 * a copy of each loaded row, and assigning an equal value raises nothing and marks nothing dirty.
 */
using System;
using System.Data.Linq.Mapping;

namespace Resto.Front.Api.KeniaFiscalService.Sql
{
    [Table]
    public class Orders : System.ComponentModel.INotifyPropertyChanging, System.ComponentModel.INotifyPropertyChanged
    {
        public Orders()
        {
        }

        private int _Id;
        /// <summary>
        /// The database fills Id through IDENTITY, and AutoSync.OnInsert copies the new value back
        /// into _Id after SubmitChanges inserts the row, so an entity that is not yet inserted
        /// reads 0.
        /// </summary>
        [Column(Storage = "_Id", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id
        {
            get
            {
                return this._Id;
            }
            set
            {
                if ((this._Id != value))
                {
                    this.SendPropertyChanging();
                    this._Id = value;
                    this.SendPropertyChanged("Id");
                }
            }
        }

        private System.Nullable<System.DateTime> _DateTime;
        /// <summary>
        /// The column is nullable, so a row may have no time; the setter counts two nulls as equal
        /// and raises no event.
        /// </summary>
        [Column(Storage = "_DateTime", DbType = "DateTime")]
        public System.Nullable<System.DateTime> DateTime
        {
            get
            {
                return this._DateTime;
            }
            set
            {
                if ((this._DateTime != value))
                {
                    this.SendPropertyChanging();
                    this._DateTime = value;
                    this.SendPropertyChanged("DateTime");
                }
            }
        }

        private System.Guid _OrderId;
        /// <summary>
        /// Nothing in this mapping makes OrderId unique, so several rows may carry the same order
        /// id, for example one with IsRefund false and one with it true.
        /// </summary>
        [Column(Storage = "_OrderId", DbType = "UniqueIdentifier NOT NULL")]
        public System.Guid OrderId
        {
            get
            {
                return this._OrderId;
            }
            set
            {
                if ((this._OrderId != value))
                {
                    this.SendPropertyChanging();
                    this._OrderId = value;
                    this.SendPropertyChanged("OrderId");
                }
            }
        }

        private bool _IsRefund;
        [Column(Storage = "_IsRefund", DbType = "Bit NOT NULL")]
        public bool IsRefund
        {
            get
            {
                return this._IsRefund;
            }
            set
            {
                if ((this._IsRefund != value))
                {
                    this.SendPropertyChanging();
                    this._IsRefund = value;
                    this.SendPropertyChanged("IsRefund");
                }
            }
        }

        private bool _IsCancelation;
        [Column(Storage = "_IsCancelation", DbType = "Bit NOT NULL")]
        public bool IsCancelation
        {
            get
            {
                return this._IsCancelation;
            }
            set
            {
                if ((this._IsCancelation != value))
                {
                    this.SendPropertyChanging();
                    this._IsCancelation = value;
                    this.SendPropertyChanged("IsCancelation");
                }
            }
        }

        private System.Data.Linq.Binary _ChequeTask;
        /// <summary>
        /// Image columns cannot be compared in a SQL WHERE clause, so UpdateCheck.Never leaves this
        /// blob out of the optimistic concurrency check, and a concurrent change to it is
        /// overwritten without a conflict.
        /// </summary>
        [Column(Storage = "_ChequeTask", DbType = "Image", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public System.Data.Linq.Binary ChequeTask
        {
            get
            {
                return this._ChequeTask;
            }
            set
            {
                // Binary's != compares the bytes, not the reference, so assigning a new Binary
                // that holds the same bytes raises no events and leaves the row unchanged.
                if ((this._ChequeTask != value))
                {
                    this.SendPropertyChanging();
                    this._ChequeTask = value;
                    this.SendPropertyChanged("ChequeTask");
                }
            }
        }

        private System.Data.Linq.Binary _Response;
        [Column(Storage = "_Response", DbType = "Image", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public System.Data.Linq.Binary Response
        {
            get
            {
                return this._Response;
            }
            set
            {
                if ((this._Response != value))
                {
                    this.SendPropertyChanging();
                    this._Response = value;
                    this.SendPropertyChanged("Response");
                }
            }
        }

        private System.Data.Linq.Binary _Document;
        [Column(Storage = "_Document", DbType = "Image", CanBeNull = true, UpdateCheck = UpdateCheck.Never)]
        public System.Data.Linq.Binary Document
        {
            get
            {
                return this._Document;
            }
            set
            {
                if ((this._Document != value))
                {
                    this.SendPropertyChanging();
                    this._Document = value;
                    this.SendPropertyChanged("Document");
                }
            }
        }


        public event System.ComponentModel.PropertyChangingEventHandler PropertyChanging;
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected virtual void SendPropertyChanging()
        {
            if ((this.PropertyChanging != null))
            {
                // The same shared argument object is passed for every property, because the change
                // tracker only needs to know that the entity is about to change, not which member.
                this.PropertyChanging(this, emptyChangingEventArgs);
            }
        }

        protected virtual void SendPropertyChanged(String propertyName)
        {
            if ((this.PropertyChanged != null))
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        private static System.ComponentModel.PropertyChangingEventArgs emptyChangingEventArgs = new System.ComponentModel.PropertyChangingEventArgs(String.Empty);


    }
}
