using System;
using xEngine.Framework;

namespace CommandLineParser
{
    /// <summary>
    /// Reads a program's arguments into named parameters.
    /// </summary>
    public static class CommandLineParse
    {
        /// <summary>
        /// Each argument that starts with prefix_ gives a parameter: "--name=value" the value,
        /// "--name" alone "true". Other arguments are skipped.
        /// </summary>
        public static xParamDictionary ParseCmdLine(string[] args_, string prefix_)
        {
            xParamDictionary result = new xParamDictionary();
            if (args_ == null)
                return result;
            foreach (string arg in args_)
            {
                if (arg == null || !arg.StartsWith(prefix_, StringComparison.Ordinal))
                    continue;
                string param = arg.Substring(prefix_.Length);
                int eq = param.IndexOf('=');
                if (eq < 0)
                    result.Add(param, "true");
                else
                    result.Add(param.Substring(0, eq), param.Substring(eq + 1));
            }
            return result;
        }
    }
}
