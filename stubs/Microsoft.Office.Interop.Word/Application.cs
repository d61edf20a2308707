// Stand-in for Word's interop Application (Microsoft.Office.Interop.Word): in-memory documents, their events, and the host's dump of them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.Office.Interop.Word
{
    public delegate void ApplicationEvents4_DocumentBeforeCloseEventHandler(Document Doc, ref bool Cancel);
    public delegate void ApplicationEvents4_DocumentOpenEventHandler(Document Doc);
    public delegate void ApplicationEvents4_NewDocumentEventHandler(Document Doc);
    public delegate void ApplicationEvents4_DocumentChangeEventHandler();
    public delegate void ApplicationEvents4_QuitEventHandler();
    public delegate void ApplicationEvents4_WindowSelectionChangeEventHandler(Selection Sel);
    public delegate void ApplicationEvents4_WindowActivateEventHandler(Document Doc, Window Wn);

    // As in the PIA, the Quit event is reached through this interface, since Quit is also a method.
    public interface ApplicationEvents4_Event
    {
        event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;
        event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
        event ApplicationEvents4_NewDocumentEventHandler NewDocument;
        event ApplicationEvents4_DocumentChangeEventHandler DocumentChange;
        event ApplicationEvents4_QuitEventHandler Quit;
        event ApplicationEvents4_WindowSelectionChangeEventHandler WindowSelectionChange;
        event ApplicationEvents4_WindowActivateEventHandler WindowActivate;
    }

    public class Application : ApplicationEvents4_Event
    {
        static readonly List<Application> live = new List<Application>();
        internal readonly List<Document> Docs = new List<Document>();
        readonly Documents documents;
        Document active;
        bool quit;
        internal int Created;
        ApplicationEvents4_QuitEventHandler onQuit;

        // Word's events reach the add-in through COM after the call that caused them has returned.
        readonly System.Threading.SynchronizationContext events = System.Threading.SynchronizationContext.Current;

        public Application()
        {
            documents = new Documents(this);
            lock (live) live.Add(this);
        }

        public event ApplicationEvents4_DocumentBeforeCloseEventHandler DocumentBeforeClose;
        public event ApplicationEvents4_DocumentOpenEventHandler DocumentOpen;
        public event ApplicationEvents4_NewDocumentEventHandler NewDocument;
        public event ApplicationEvents4_DocumentChangeEventHandler DocumentChange;
        public event ApplicationEvents4_WindowSelectionChangeEventHandler WindowSelectionChange;
        public event ApplicationEvents4_WindowActivateEventHandler WindowActivate;
        event ApplicationEvents4_QuitEventHandler ApplicationEvents4_Event.Quit { add => onQuit += value; remove => onQuit -= value; }

        public bool Visible { get; set; }

        // The VBA editor; the stand-in trusts access to it.
        public Microsoft.Vbe.Interop.VBE VBE { get; } = new Microsoft.Vbe.Interop.VBE();

        public Documents Documents { get { Live(); return documents; } }

        public Document ActiveDocument { get { Live(); return active ?? throw Err("This command is not available because no document is open."); } }

        // Word keeps one selection per window; with no document open there is none.
        public Selection Selection { get { Live(); return active?.Sel; } }

        public Window ActiveWindow => ActiveDocument.Win;

        public void Activate()
        {
            Live();
            if (active != null) WindowActivate?.Invoke(active, active.Win);
        }

        public float CentimetersToPoints(float Centimeters) => Centimeters * 72f / 2.54f;

        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            Live();
            foreach (var d in Docs.ToList()) d.Close(SaveChanges, OriginalFormat, RouteDocument);
            if (Docs.Count > 0) return;
            onQuit?.Invoke();
            quit = true;
            lock (live) live.Remove(this);
        }

        internal static COMException Err(string message) => new COMException(message, unchecked((int)0x800A1066));

        void Live()
        {
            if (quit) throw new COMException("The RPC server is unavailable.", unchecked((int)0x800706BA));
        }

        internal Document AddDocument(string path)
        {
            Live();
            var full = path == null ? null : System.IO.Path.GetFullPath(path);
            var d = Docs.FirstOrDefault(x => full != null && x.Path == full);
            if (d == null)
            {
                d = new Document(this, full);
                Docs.Add(d);
                if (full == null) NewDocument?.Invoke(d); else DocumentOpen?.Invoke(d);
            }
            SetActive(d);
            return d;
        }

        internal bool BeforeClose(Document d)
        {
            bool cancel = false;
            DocumentBeforeClose?.Invoke(d, ref cancel);
            return !cancel;
        }

        internal void Remove(Document d)
        {
            Docs.Remove(d);
            if (active == d) SetActive(Docs.LastOrDefault());
        }

        internal void SetActive(Document d)
        {
            if (active == d) return;
            active = d;
            DocumentChange?.Invoke();
        }

        internal void Activated(Document d)
        {
            SetActive(d);
            WindowActivate?.Invoke(d, d.Win);
        }

        internal void SelectionChanged(Selection s)
        {
            if (s.D != active) return;
            if (events != null) events.Post(_ => WindowSelectionChange?.Invoke(s), null);
            else WindowSelectionChange?.Invoke(s);
        }

        /// <summary>The Word started last, which the host plays the user's part in; null when none runs.</summary>
        public static Application Running { get { lock (live) return live.LastOrDefault(); } }

        /// <summary>Every open document of every running stand-in Word: text with _{sub}/^{super}, tables, content controls, equations, bookmarks, pictures.</summary>
        public static string DescribeAll()
        {
            Application[] apps;
            lock (live) apps = live.ToArray();
            var sb = new StringBuilder();
            if (apps.Length == 0) sb.AppendLine("Word is not running.");
            for (int i = 0; i < apps.Length; i++)
            {
                sb.AppendLine($"Word {i + 1}{(apps[i].Visible ? "" : " (hidden)")}: {apps[i].Docs.Count} document(s)");
                foreach (var d in apps[i].Docs) sb.Append(Docx.Describe(d));
            }
            return sb.ToString();
        }
    }

    public class Window
    {
        /// <summary>
        /// Height only stores the number it is given, starting at 600, whereas setting Word's
        /// Window.Height resizes the window.
        /// </summary>
        public int Height { get; set; } = 600;
    }

    // Word's collections are 1-based; each one is read afresh from the document on every access.
    public class WordCollection<T> : IEnumerable
    {
        readonly Func<List<T>> items;
        internal WordCollection(Func<List<T>> items) { this.items = items; }
        public int Count => items().Count;
        public T this[int Index]
        {
            get
            {
                var l = items();
                return Index >= 1 && Index <= l.Count ? l[Index - 1] : throw Application.Err("The requested member of the collection does not exist.");
            }
        }
        public IEnumerator GetEnumerator() => items().GetEnumerator();
    }

    public class Documents : WordCollection<Document>
    {
        readonly Application app;
        internal Documents(Application app) : base(() => app.Docs.ToList()) { this.app = app; }
        public Document Add() => app.AddDocument(null);
        public Document Open(string FileName) => app.AddDocument(FileName);
    }
}
