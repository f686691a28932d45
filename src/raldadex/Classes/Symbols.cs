/*
 * Finds the model-space block references whose name starts with the symbol prefix and reads their
 * FULL MODEL, SYSNAME, NOTE, LOCATION and SCALE attributes into Symbol rows. SymbolViewModel holds
 * these rows for binding and replaces them on each update. The other methods change the drawing:
 * they write an attribute's text, set the size, rotation and width of all of a symbol's
 * attributes, place a note as MText, or drag attributes one after another. Every method that
 * writes locks the document and commits its own transaction, so each change stands alone.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Application = Bricscad.ApplicationServices.Application;

namespace raldadex.Classes
{
    /// <summary>
    /// A symbol block of the active drawing (its definition named GALRIRIOSymbols_...) with its
    /// attribute values; a missing attribute gives "".
    /// </summary>
    public class Symbol : Scheme_Manager.Symbol.Symbol { }

    public class SymbolViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        private ObservableCollection<Symbol> symbolItems = new ObservableCollection<Symbol>();

        public ObservableCollection<Symbol> SymbolItems
        {
            get { return symbolItems; }
            set
            {
                symbolItems = value;
                OnPropertyChanged("SymbolItems");
            }
        }

        /// <summary>
        /// Reads the symbols once on construction and again on each SymbolUpdate, each time as a
        /// new collection.
        /// </summary>
        public SymbolViewModel()
        {
            SymbolItems = SymbolsMethods.GetSymbols();
        }

        public void SymbolUpdate()
        {
            SymbolItems = SymbolsMethods.GetSymbols();
        }
    }

    public static class SymbolsMethods
    {
        public static ObservableCollection<Symbol> GetSymbols()
        {
            ObservableCollection<Symbol> symbols = new ObservableCollection<Symbol>();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // With no active drawing, this gives an empty list rather than an error.
            if (doc == null) return symbols;
            Database db = doc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                BlockTableRecord modelSpace = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForRead) as BlockTableRecord;
                foreach (ObjectId objId in modelSpace)
                {
                    // The class name is checked from the ObjectId, so entities of other kinds are
                    // never opened.
                    if (objId.ObjectClass.Name != "AcDbBlockReference") continue;
                    var blRef = (BlockReference)tr.GetObject(objId, OpenMode.ForRead);
                    // The prefix test is case-sensitive, so a block whose name differs only in
                    // case is not listed.
                    if (!blRef.Name.StartsWith("GALRIRIOSymbols")) continue;
                    // Each attribute is found by a separate scan of the reference's attributes; a
                    // tag the block lacks gives "".
                    symbols.Add(new Symbol
                    {
                        ObjectId = objId,
                        DWGName = blRef.Name,
                        Model = GetAttributeFromBlock(tr, blRef, "FULL MODEL"),
                        Sysname = GetAttributeFromBlock(tr, blRef, "SYSNAME"),
                        Note = GetAttributeFromBlock(tr, blRef, "NOTE"),
                        Location = GetAttributeFromBlock(tr, blRef, "LOCATION"),
                        Scale = GetAttributeFromBlock(tr, blRef, "SCALE")
                    });
                }
                tr.Commit();
            }
            return symbols;
        }

        private static string GetAttributeFromBlock(Transaction tr, BlockReference blRef, string tag)
        {
            foreach (ObjectId attId in blRef.AttributeCollection)
            {
                AttributeReference att = (AttributeReference)tr.GetObject(attId, OpenMode.ForRead);
                // Tags are compared exactly, so "sysname" does not match "SYSNAME". The first
                // attribute with the tag wins.
                if (att.Tag == tag) return att.TextString;
            }
            return "";
        }

        /// <summary>
        /// Writes value to the block's attributes with the given tag.
        /// </summary>
        public static void SetAttributeFromBlock(Document doc, Database db, ObjectId objId, string tag, string value)
        {
            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    // The reference itself is only read; its attributes are opened for write one
                    // by one.
                    BlockReference blRef = (BlockReference)tr.GetObject(objId, OpenMode.ForRead);
                    foreach (ObjectId attId in blRef.AttributeCollection)
                    {
                        AttributeReference att = (AttributeReference)tr.GetObject(attId, OpenMode.ForWrite);
                        // Every attribute with the tag gets the value, not just the first. If no
                        // attribute has the tag, the block is left unchanged.
                        if (att.Tag == tag) att.TextString = value;
                    }
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Sets height, rotation (entered in degrees) and width factor of every attribute of the
        /// symbol.
        /// </summary>
        public static void ChangeAttributeHeight(ObjectId objId, double height, double angle, double narrowness)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            using (doc.LockDocument())
            {
                using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
                {
                    BlockReference blRef = (BlockReference)tr.GetObject(objId, OpenMode.ForRead);
                    foreach (ObjectId attId in blRef.AttributeCollection)
                    {
                        AttributeReference att = (AttributeReference)tr.GetObject(attId, OpenMode.ForWrite);
                        att.Height = height;
                        // Degrees become radians here: 90 gives π/2, about 1.5708.
                        att.Rotation = angle * Math.PI / 180;
                        // The same three values go to every attribute of the block, whatever its
                        // tag.
                        att.WidthFactor = narrowness;
                    }
                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// Places the note as MText at a point the user picks in model space.
        /// </summary>
        public static void AddNoteToDrawing(string note)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            Database db = doc.Database;
            // The point is picked before the lock and the transaction, so cancelling leaves the
            // drawing untouched.
            PromptPointResult ppr = doc.Editor.GetPoint(new PromptPointOptions("\nPick the note's location"));
            if (ppr.Status != PromptStatus.OK) return;
            using (doc.LockDocument())
            {
                using (Transaction tr = db.TransactionManager.StartTransaction())
                {
                    BlockTable bt = tr.GetObject(db.BlockTableId, OpenMode.ForRead) as BlockTable;
                    BlockTableRecord ms = tr.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                    MText mtext = new MText { Location = ppr.Value, Contents = note };
                    ms.AppendEntity(mtext);
                    // Registering the new MText with the transaction after AppendEntity lets the
                    // commit keep it.
                    tr.AddNewlyCreatedDBObject(mtext, true);
                    tr.Commit();
                }
            }
        }
    }

    public static class MoveAttributes
    {
        /// <summary>
        /// Drags picked attributes to new places, one after another, until the user picks nothing
        /// or cancels.
        /// </summary>
        public static void MoveAttribute()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            Editor ed = doc.Editor;
            // The loop ends only when the pick prompt or a drag ends with a status other than OK.
            while (true)
            {
                // A nested pick reaches into a block reference, so the returned id can be an
                // attribute of a symbol.
                PromptNestedEntityResult insEnt = ed.GetNestedEntity(new PromptNestedEntityOptions("\nSelect attribute"));
                if (insEnt.Status != PromptStatus.OK) return;
                using (doc.LockDocument())
                {
                    using (Transaction tr = doc.TransactionManager.StartTransaction())
                    {
                        // A nested entity that is not an attribute gives null. The transaction is
                        // then committed with no change, and the loop asks again.
                        AttributeReference att = tr.GetObject(insEnt.ObjectId, OpenMode.ForWrite) as AttributeReference;
                        if (att != null)
                        {
                            DisplacementJig jigger = new DisplacementJig(att, insEnt.PickedPoint);
                            if (ed.Drag(jigger).Status != PromptStatus.OK)
                            {
                                // Aborting discards any change made to the attribute in this
                                // transaction and ends the loop.
                                tr.Abort();
                                return;
                            }
                        }
                        // Committing here keeps the attribute's new position before the next
                        // attribute is asked for.
                        tr.Commit();
                    }
                }
            }
        }
    }
}
