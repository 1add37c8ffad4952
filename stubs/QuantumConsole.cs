// Stand-in for Quantum Console, the in-game console (namespace QFSW.QC), which ships only inside the
// engine. It keeps the attributes that mark commands and a small console that runs a typed line.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace QFSW.QC
{
    /// <summary>Prefixes the names of the commands declared in the class, and in its nested classes.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CommandPrefixAttribute : Attribute
    {
        public readonly string prefix;
        public CommandPrefixAttribute(string prefix) { this.prefix = prefix; }
    }

    /// <summary>Marks a static method as a console command.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute { }

    public static class QuantumConsole
    {
        /// <summary>Where the console reports what it can't run.</summary>
        public static TextWriter Output = Console.Out;

        /// <summary>
        /// Runs a typed line: the first word names the command (the prefixes of its enclosing classes
        /// followed by the method's name), the other words are its arguments. Returns whether it ran.
        /// </summary>
        public static bool InvokeCommand(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return false;

            // Only assemblies that can use CommandAttribute are searched.
            string consoleAssembly = typeof(CommandAttribute).Assembly.GetName().Name;
            MethodInfo command = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetName().Name == consoleAssembly || a.GetReferencedAssemblies().Any(r => r.Name == consoleAssembly))
                .SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .FirstOrDefault(m => m.IsDefined(typeof(CommandAttribute), false) && GetCommandName(m) == words[0]);
            if (command == null)
            {
                Output.WriteLine($"Unknown command: {words[0]}");
                return false;
            }

            ParameterInfo[] parameters = command.GetParameters();
            if (parameters.Length != words.Length - 1)
            {
                Output.WriteLine($"{words[0]} takes {parameters.Length} argument(s), not {words.Length - 1}.");
                return false;
            }

            object[] arguments = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                string word = words[i + 1];
                try
                {
                    if (!type.IsEnum) arguments[i] = Convert.ChangeType(word, type, CultureInfo.InvariantCulture);
                    else if (Enum.IsDefined(type, word)) arguments[i] = Enum.Parse(type, word);
                    else throw new FormatException();
                }
                catch (Exception)
                {
                    Output.WriteLine($"Can't convert '{word}' to {type.Name} for {words[0]}.");
                    return false;
                }
            }

            command.Invoke(null, arguments);
            return true;
        }

        static string GetCommandName(MethodInfo method)
        {
            string name = method.Name;
            for (Type type = method.DeclaringType; type != null; type = type.DeclaringType)
                name = type.GetCustomAttribute<CommandPrefixAttribute>()?.prefix + name;
            return name;
        }
    }
}
