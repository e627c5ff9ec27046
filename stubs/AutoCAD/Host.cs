// Stand-in for the CAD host program: loads the plug-in, starts it, and runs the commands and LISP
// calls typed on standard input against one open drawing. It is not the real host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AutoCAD.Host
{
    public static class Program
    {
        private const int RTREAL = 5001, RTSHORT = 5003, RTSTR = 5005, RTLONG = 5010;

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: AutoCAD.exe <plug-in.dll> [drawing.dwg]");
                return 2;
            }
            if (args.Length > 1)
            {
                AcadApp.DocumentManager.Open(args[1]);
            }

            Assembly plugin = Assembly.LoadFrom(args[0]);
            var commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            var lispFunctions = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            // Like the host, the command classes the plug-in names are searched, else all its types.
            Type[] types = plugin.GetCustomAttributes<CommandClassAttribute>().Select(c => c.Type).ToArray();
            foreach (MethodInfo method in (types.Length > 0 ? types : plugin.GetTypes()).SelectMany(t => t.GetMethods()))
            {
                var command = method.GetCustomAttribute<CommandMethodAttribute>();
                if (command != null)
                {
                    commands[command.GlobalName] = method;
                }
                var lisp = method.GetCustomAttribute<LispFunctionAttribute>();
                if (lisp != null)
                {
                    lispFunctions[lisp.GlobalName] = method;
                }
            }

            IExtensionApplication application = null;
            var start = plugin.GetCustomAttribute<ExtensionApplicationAttribute>();
            if (start != null)
            {
                application = (IExtensionApplication)Activator.CreateInstance(start.Type);
                Run(application.Initialize);
            }

            Console.Write("\nCommand: ");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.StartsWith("("))
                {
                    List<object> call = Parse(line);
                    string name = call.Count > 0 ? call[0] as string : null;
                    MethodInfo method;
                    if (name == null || !lispFunctions.TryGetValue(name, out method))
                    {
                        Console.Write("\n; error: no function definition: " + name);
                    }
                    else
                    {
                        // Arguments always arrive here in a ResultBuffer, which is empty when none
                        // are typed, whereas AutoCAD passes null to a LISP function called with no
                        // arguments.
                        var rb = new ResultBuffer(call.Skip(1).Select(ToTypedValue).ToArray());
                        Run(() => Console.Write("\n" + Format(method.Invoke(Instance(method), new object[] { rb }))));
                    }
                }
                else if (line.Length > 0)
                {
                    MethodInfo method;
                    if (commands.TryGetValue(line, out method))
                    {
                        Run(() => method.Invoke(Instance(method), null));
                    }
                    else
                    {
                        Console.Write("\nUnknown command \"" + line.ToUpperInvariant() + "\".  Press F1 for help.");
                    }
                }
                Console.Write("\nCommand: ");
            }
            Console.WriteLine();
            if (application != null)
            {
                Run(application.Terminate);
            }
            return 0;
        }

        private static object Instance(MethodInfo method)
        {
            // This stub creates a new instance for every call, so instance fields do not last from
            // one command to the next, whereas AutoCAD keeps one instance of a command class for
            // each document.
            return method.IsStatic ? null : Activator.CreateInstance(method.DeclaringType);
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (System.Exception ex)
            {
                if (ex is TargetInvocationException && ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }
                Console.Write("\n; error: " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        private static TypedValue ToTypedValue(object value)
        {
            if (value is double)
            {
                return new TypedValue(RTREAL, value);
            }
            if (value is int)
            {
                int number = (int)value;
                return number >= short.MinValue && number <= short.MaxValue
                    ? new TypedValue(RTSHORT, (short)number)
                    : new TypedValue(RTLONG, number);
            }
            return new TypedValue(RTSTR, value);
        }

        private static string Format(object value)
        {
            if (value == null || false.Equals(value))
            {
                return "nil";
            }
            if (true.Equals(value))
            {
                return "T";
            }
            return value is string ? "\"" + value + "\"" : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Splits "(NAME "text" 12 1.5)" into its name, strings, integers and reals.
        /// </summary>
        private static List<object> Parse(string line)
        {
            var items = new List<object>();
            int i = 1;
            while (i < line.Length && line[i] != ')')
            {
                if (char.IsWhiteSpace(line[i]))
                {
                    i++;
                }
                else if (line[i] == '"')
                {
                    var text = new StringBuilder();
                    for (i++; i < line.Length && line[i] != '"'; i++)
                    {
                        if (line[i] == '\\' && i + 1 < line.Length)
                        {
                            i++;
                            text.Append(line[i] == 'n' ? '\n' : line[i]);
                        }
                        else
                        {
                            text.Append(line[i]);
                        }
                    }
                    i++;
                    items.Add(text.ToString());
                }
                else
                {
                    int begin = i;
                    while (i < line.Length && !char.IsWhiteSpace(line[i]) && line[i] != ')')
                    {
                        i++;
                    }
                    string atom = line.Substring(begin, i - begin);
                    int number;
                    double real;
                    if (int.TryParse(atom, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                    {
                        items.Add(number);
                    }
                    else if (double.TryParse(atom, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
                    {
                        items.Add(real);
                    }
                    else
                    {
                        // Any other atom, such as T, nil or the opening of a nested list, is
                        // passed on as a string in this stub, while AutoLISP would evaluate it.
                        items.Add(atom);
                    }
                }
            }
            return items;
        }
    }
}
