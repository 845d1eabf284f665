// Stand-in for AutoCAD's .NET API outside the drawing database (Runtime, ApplicationServices,
// EditorInput, Geometry, Windows): only the members that the add-in calls. The command line is the
// console: prompts go to standard output and answers come from standard input.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.Runtime
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; private set; }
    }

    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }
}

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0},{1},{2})", X, Y, Z); }
    }

    public struct Scale3d
    {
        public Scale3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
    }

    /// <summary>
    /// Matrix3d carries no values here, whereas AutoCAD's is a 4x4 transformation matrix, so
    /// BlockTransform hands nothing on.
    /// </summary>
    public struct Matrix3d { }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static readonly DocumentCollection DocumentManager = new DocumentCollection();
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; set; }
    }

    public class Document
    {
        public Database Database { get; } = new Database(true, false);
        public Editor Editor { get; } = new Editor();
    }

    public static class SymbolUtilityServices
    {
        /// <summary>The file's name without its folder (either slash) and extension.</summary>
        public static string GetSymbolNameFromPathName(string pathName, string extensionName)
        {
            return Path.GetFileNameWithoutExtension(pathName.Split('\\', '/').Last());
        }
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    /// <summary>
    /// AutoCAD's PromptStatus has more members, such as None, Error and Keyword; here GetPoint only
    /// ever gives OK or Cancel.
    /// </summary>
    public enum PromptStatus { OK, Cancel }

    public class PromptPointOptions
    {
        public PromptPointOptions(string message) { Message = message; }
        public string Message { get; private set; }
    }

    public class PromptPointResult
    {
        public PromptStatus Status { get; internal set; }
        public Point3d Value { get; internal set; }
    }

    public class Editor
    {
        public void WriteMessage(string message, params object[] parameter)
        {
            Console.Write(message, parameter);
        }

        /// <summary>Reads "x,y" or "x,y,z"; an empty line or the end of input cancels.</summary>
        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            Console.Write(options.Message + " ");
            string answer = Console.ReadLine();
            PromptPointResult result = new PromptPointResult { Status = PromptStatus.Cancel };
            if (string.IsNullOrWhiteSpace(answer)) return result;
            double[] c = answer.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            result.Value = new Point3d(c[0], c[1], c.Length > 2 ? c[2] : 0.0);
            result.Status = PromptStatus.OK;
            return result;
        }
    }
}

namespace Autodesk.AutoCAD.Windows
{
    public class OpenFileDialog
    {
        public enum OpenFileDialogFlags { DefaultIsFolder = 8 }

        readonly string title;

        /// <summary>
        /// Only the title is kept here: the default name, extension, dialog name and flags are
        /// ignored, whereas AutoCAD's dialog uses them to set itself up.
        /// </summary>
        public OpenFileDialog(string title, string defaultName, string extension, string dialogName, OpenFileDialogFlags flags)
        {
            this.title = title;
        }

        public string Filename { get; private set; }

        /// <summary>Reads the file's path; an empty line or the end of input cancels.</summary>
        public DialogResult ShowDialog()
        {
            Console.Write("\n" + title + ": ");
            Filename = Console.ReadLine();
            return string.IsNullOrWhiteSpace(Filename) ? DialogResult.Cancel : DialogResult.OK;
        }
    }
}
