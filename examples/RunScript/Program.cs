/*
 * Reads the script file named by the single argument, evaluates it with an empty variable
 * collection and with print as the resolver of functions the script does not declare, and writes
 * any non-null result to standard output. Exit code 0 means success, 1 a script or file error, and
 * 2 wrong usage.
 */
using System;
using System.IO;
using ZenvoLia;

namespace RunScript
{
    /// <summary>
    /// Runs the script file named on the command line, as a host program would, with one host function: Print(value).
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: RunScript <script file>");
                return 2;
            }

            try
            {
                IScriptObject result = ScriptEvaluator.EvaluateNow(File.ReadAllText(args[0]), new ScriptVariableCollection(), print);
                if (result != null)
                {
                    Console.WriteLine(result.ToPrimitiveString());
                }
                return 0;
            }
            catch (ScriptEvaluatorException ex)
            {
                Console.Error.WriteLine(ex.Where == null ? ex.Message : ex.Message + " (" + ex.Where + ")");
                return 1;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }

        static ScriptObjectInvokeResult print(string functionName, IScriptObject[] parameters, out IScriptObject result)
        {
            result = null;
            // The name match ignores case, so print and PRINT both work; any other name gets
            // UndefinedMember, and the script fails with an error naming it.
            if (!functionName.Equals("Print", StringComparison.OrdinalIgnoreCase))
            {
                return ScriptObjectInvokeResult.UndefinedMember;
            }
            if (parameters.Length != 1)
            {
                return ScriptObjectInvokeResult.WrongNumberOfArguments;
            }
            // A null argument prints an empty line.
            Console.WriteLine(parameters[0] == null ? "" : parameters[0].ToPrimitiveString());
            return ScriptObjectInvokeResult.Success;
        }
    }
}
