/*
 * Holds the rule command names, the If types and the justification labels as string constants.
 */
namespace peldaBex
{
    public static class RulesConst
    {
        /// <summary>
        /// Lists the same four names as the COMMAND_ constants; readonly fixes only the array
        /// reference, so its elements can still be reassigned.
        /// </summary>
        public static readonly string[] COMMANDLIST = {"Replace", "Copy", "Move", "If" };
        public const string IFTYPE_VALUE = "Value";
        public const string IFTYPE_SEGMENT = "Segment";

        public const string JUSTIFY_NONE = "None";
        public const string JUSTIFY_RIGHTFILL = "Right Justify Fill";
        public const string JUSTIFY_LEFTFILL = "Left Justify Fill";

        public const string COMMAND_REPLACE = "Replace";
        public const string COMMAND_COPY = "Copy";
        public const string COMMAND_MOVE = "Move";
        public const string COMMAND_IF = "If";
        public const string GBREPLACE = "gb_replace";
        public const string GBCOPY = "gb_copy";
        public const string GBMOVE = "gb_move";
        public const string GBIF = "gb_if";
    }
}
