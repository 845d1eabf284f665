// Stand-in for AutoCAD itself (acad.exe): loads an add-in as NETLOAD does, initializes its
// IExtensionApplication classes, and runs its [CommandMethod] commands typed at a console
// "Command:" prompt, printing the model space after each command.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.StandIn
{
    public static class Program
    {
        /// <summary>Usage: mono acad.exe path/to/AddIn.dll, then commands on standard input.</summary>
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: mono acad.exe <add-in dll>");
                return 2;
            }
            Application.DocumentManager.MdiActiveDocument = new Document();
            Type[] types = Assembly.LoadFrom(args[0]).GetTypes();
            List<IExtensionApplication> applications = types
                .Where(t => typeof(IExtensionApplication).IsAssignableFrom(t) && !t.IsAbstract)
                .Select(t => (IExtensionApplication)Activator.CreateInstance(t)).ToList();
            foreach (IExtensionApplication application in applications)
                application.Initialize();
            // Only static methods are found here, whereas AutoCAD also runs instance
            // [CommandMethod] methods by creating an object of their class.
            Dictionary<string, MethodInfo> commands = types.SelectMany(t => t.GetMethods())
                .Where(m => m.IsStatic && m.IsDefined(typeof(CommandMethodAttribute), false))
                .ToDictionary(m => m.GetCustomAttribute<CommandMethodAttribute>().GlobalName, StringComparer.OrdinalIgnoreCase);

            string name;
            while ((name = Prompt()) != null)
            {
                if (name == "") continue;
                MethodInfo command;
                if (!commands.TryGetValue(name, out command))
                {
                    Console.WriteLine("Unknown command \"{0}\".", name.ToUpperInvariant());
                    continue;
                }
                try
                {
                    command.Invoke(null, null);
                }
                catch (TargetInvocationException e)
                {
                    Console.Write("\n" + e.InnerException);
                }
                Console.WriteLine();
                // AutoCAD prints no such listing; here each model-space entity's ToString follows
                // every command, and CommandTests reads its results from it.
                Database db = Application.DocumentManager.MdiActiveDocument.Database;
                BlockTableRecord modelSpace = (BlockTableRecord)db.CurrentSpaceId.GetObject(OpenMode.ForRead);
                foreach (ObjectId id in modelSpace)
                    Console.WriteLine(id.GetObject(OpenMode.ForRead));
            }
            foreach (IExtensionApplication application in applications)
                application.Terminate();
            return 0;
        }

        static string Prompt()
        {
            Console.Write("Command: ");
            string line = Console.ReadLine();
            return line == null ? null : line.Trim();
        }
    }
}
