using System;

namespace Examples
{
    static partial class Jobs
    {
        public static int Labels(string[] args) { return 1; }
        public static int Astm(string[] args) { return 1; }
    }
}
