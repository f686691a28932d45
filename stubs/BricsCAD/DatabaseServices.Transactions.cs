// Stand-in for the host's Teigha.DatabaseServices transactions: TransactionManager, Transaction, OpenCloseTransaction.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Teigha.DatabaseServices
{
    public class TransactionManager
    {
        readonly Database db;
        internal readonly Stack<Transaction> open = new Stack<Transaction>();
        internal TransactionManager(Database database) { db = database; }

        public Transaction TopTransaction => open.Count == 0 ? null : open.Peek();
        public Transaction StartTransaction() => Push(new Transaction(this));
        /// <summary>
        /// This stub pushes it like any transaction, so it becomes TopTransaction. The host keeps
        /// open-close transactions off the transaction stack.
        /// </summary>
        public OpenCloseTransaction StartOpenCloseTransaction() => (OpenCloseTransaction)Push(new OpenCloseTransaction(this));
        Transaction Push(Transaction tr) { open.Push(tr); return tr; }

        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            if (id.Database != db && !id.IsNull) return id.Database.TransactionManager.GetObject(id, mode, openErased);
            DBObject obj = id.Object;
            if (obj.IsErased && !openErased) throw new Runtime.Exception(Runtime.ErrorStatus.WasErased);
            if (mode == OpenMode.ForWrite) TopTransaction?.written.Add(obj);
            return obj;
        }
    }

    // What a transaction made resident is dropped again when it is disposed without Commit; Commit reports what it opened for write.
    public class Transaction : IDisposable
    {
        readonly TransactionManager manager;
        internal readonly List<DBObject> added = new List<DBObject>();
        internal readonly HashSet<DBObject> written = new HashSet<DBObject>();
        bool done;
        internal Transaction(TransactionManager tm) { manager = tm; }

        public DBObject GetObject(ObjectId id, OpenMode mode) => manager.GetObject(id, mode, false);
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased) => manager.GetObject(id, mode, openErased);
        /// <summary>
        /// forceOpenOnLockedLayer is ignored and no layer lock is checked. The host refuses a write
        /// open on a locked layer unless the flag is set.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased, bool forceOpenOnLockedLayer) => manager.GetObject(id, mode, openErased);

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (add && !added.Contains(obj)) added.Add(obj);
        }

        public void Commit()
        {
            Close();
            Transaction outer = manager.TopTransaction;
            if (outer != null) { outer.added.AddRange(added); outer.written.UnionWith(written); return; }
            foreach (DBObject obj in written.Where(o => o.Database != null)) obj.Database.RaiseModified(obj);
        }

        public void Abort()
        {
            Close();
            foreach (DBObject obj in Enumerable.Reverse(added).Where(o => o.Database != null)) obj.Database.Drop(obj);
        }

        void Close()
        {
            if (done) throw new Runtime.Exception(Runtime.ErrorStatus.NotTopTransaction);
            done = true;
            if (manager.TopTransaction == this) manager.open.Pop();
        }

        public void Dispose() { if (!done) Abort(); }
    }

    public class OpenCloseTransaction : Transaction
    {
        internal OpenCloseTransaction(TransactionManager tm) : base(tm) { }
    }
}

// Named by usings in src; nothing of it is used.
namespace Teigha.Transactions { class _Placeholder { } }
