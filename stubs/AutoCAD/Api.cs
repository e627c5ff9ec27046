// Stand-in for the CAD host (AutoCAD's .NET API): only the types and members that the plug-in
// calls, backed by one open drawing and a console command line. It is not the real host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ExtensionApplicationAttribute : Attribute
    {
        public ExtensionApplicationAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class CommandClassAttribute : Attribute
    {
        public CommandClassAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class LispFunctionAttribute : Attribute
    {
        public LispFunctionAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }
}

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }
}

namespace Autodesk.AutoCAD.DatabaseServices
{
    public struct TypedValue
    {
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public short TypeCode { get; }
        public object Value { get; }
        public override string ToString() => "(" + TypeCode + "," + Value + ")";
    }

    public sealed class ResultBuffer : IEnumerable, IDisposable
    {
        private readonly List<TypedValue> _values = new List<TypedValue>();

        public ResultBuffer(params TypedValue[] values) { _values.AddRange(values); }
        public void Add(TypedValue value) { _values.Add(value); }
        public TypedValue[] AsArray() => _values.ToArray();
        public ResultBufferEnumerator GetEnumerator() => new ResultBufferEnumerator(_values);
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        /// <summary>
        /// Dispose does nothing in this stub, whereas AutoCAD's ResultBuffer frees its unmanaged
        /// buffer.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class ResultBufferEnumerator : IEnumerator
    {
        private readonly List<TypedValue> _values;
        private int _position = -1;

        internal ResultBufferEnumerator(List<TypedValue> values) { _values = values; }
        public TypedValue Current => _values[_position];
        object IEnumerator.Current => Current;
        public bool MoveNext() => ++_position < _values.Count;
        public void Reset() { _position = -1; }
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public sealed class Editor
    {
        public void WriteMessage(string message) { Console.Write(message); }
        public void WriteMessage(string format, params object[] args) { Console.Write(format, args); }
    }
}

namespace Autodesk.AutoCAD.Windows
{
    public sealed class Window
    {
        /// <summary>
        /// Always zero in this stub, whereas AutoCAD gives the real handle of its main window.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public delegate void ExecuteInApplicationContextCallback(object userData);
    public delegate void DocumentCollectionEventHandler(object sender, DocumentCollectionEventArgs e);

    public sealed class Document
    {
        internal Document(string name) { Name = name; }
        public string Name { get; }
        public EditorInput.Editor Editor { get; } = new EditorInput.Editor();
    }

    public sealed class DocumentCollectionEventArgs : EventArgs
    {
        internal DocumentCollectionEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public sealed class DocumentCollection
    {
        // Like the host, one unsaved drawing is open until the host opens the one it was given.
        private Document _active = new Document("Drawing1.dwg");

        public Document MdiActiveDocument => _active;
        public event DocumentCollectionEventHandler DocumentActivated;

        internal void Open(string path)
        {
            _active = new Document(Path.GetFullPath(path));
            DocumentActivated?.Invoke(this, new DocumentCollectionEventArgs(_active));
        }

        public void ExecuteInApplicationContext(ExecuteInApplicationContextCallback callback, object data)
        {
            callback(data);
        }
    }

    public static class Application
    {
        /// <summary>
        /// This stub shows the form with no owner, while AutoCAD shows it with its main window as
        /// parent.
        /// </summary>
        public static DialogResult ShowModalDialog(Form formToShow) => formToShow.ShowDialog();
    }
}

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        public static Windows.Window MainWindow { get; } = new Windows.Window();

        public static object GetSystemVariable(string name)
        {
            string drawing = DocumentManager.MdiActiveDocument.Name;
            // Only DWGNAME and DWGPREFIX are known in this stub, and any other name throws
            // ArgumentException, while AutoCAD answers for all of its system variables.
            switch (name.ToUpperInvariant())
            {
                case "DWGNAME":
                    return Path.GetFileName(drawing);
                case "DWGPREFIX":
                    string folder = Path.GetDirectoryName(drawing);
                    return string.IsNullOrEmpty(folder) ? "" : folder + Path.DirectorySeparatorChar;
                default:
                    throw new ArgumentException("Unknown system variable " + name);
            }
        }
    }
}
