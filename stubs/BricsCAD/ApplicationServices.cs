// Stand-in for Bricscad.ApplicationServices (the host application, its open drawings and their locks).
using System;
using System.Collections.Generic;
using Bricscad.EditorInput;
using Bricscad.Windows;
using Teigha.DatabaseServices;

namespace Bricscad.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();

        public static void ShowAlertDialog(string message) => Console.WriteLine(message);

        public static void UpdateScreen() { }

        // WPF: these two are never called under Mono.
        public static bool? ShowModalWindow(System.Windows.Window window) => window.ShowDialog();

        public static void ShowModelessWindow(System.Windows.Window window) => window.Show();
    }

    public class DocumentCollection
    {
        readonly List<Document> documents = new List<Document>();

        // The host starts with one empty drawing, so MdiActiveDocument is never null.
        internal DocumentCollection() => Add("");

        public Document MdiActiveDocument { get; private set; }

        // A new empty drawing, made active; the template is not read.
        public Document Add(string templateFileName)
        {
            MdiActiveDocument = new Document(new Database(true, true), "Drawing" + (documents.Count + 1) + ".dwg");
            documents.Add(MdiActiveDocument);
            return MdiActiveDocument;
        }
    }

    public class Document
    {
        internal Document(Database database, string name)
        {
            Database = database;
            Name = name;
            Editor = new Editor(this);
        }

        public Database Database { get; }
        public Editor Editor { get; }
        public string Name { get; }
        public TransactionManager TransactionManager => Database.TransactionManager;
        public bool IsDisposed => false;
        public DocumentWindow Window { get; } = new DocumentWindow();

        // The text of every SendStringToExecute, in order (the stand-in runs no commands).
        public List<string> SentStrings { get; } = new List<string>();

        public DocumentLock LockDocument() => new DocumentLock();

        // The host raises these around each command; the stand-in runs no commands.
        public event CommandEventHandler CommandWillStart, CommandEnded, CommandCancelled;

        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand) => SentStrings.Add(command);
    }

    public class DocumentLock : IDisposable
    {
        internal DocumentLock() { }

        public void Dispose() { }
    }

    public delegate void CommandEventHandler(object sender, CommandEventArgs e);

    public class CommandEventArgs : EventArgs
    {
        public string GlobalCommandName { get; }
    }
}
