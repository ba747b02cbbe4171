/*
 * Declares a class with nothing in it but a parameterless constructor, inside a nested namespace.
 */
using System.Windows;
using MySqlClient;
using xEngine.Framework;
using xLab.Common;
using xLab.Enums;

namespace peldaBex
{
    namespace obsolate
    {
        public class LockingHelper
        {
            public LockingHelper()
            {
            }
        }
    }
}
