/*
 * Declares two enums: eBsAdditions gives negative codes, from -6 to -1, for extra entries in a
 * binding source, and eBsModelFlags holds combinable bit flags.
 */
namespace xWidgets
{
    using System;

    /// <summary>
    /// Default action for bindsource additions item
    /// </summary>
    public enum eBsAdditions {
        Screen = -6,
        All = -5,
        None = -4,
        Default = -3,
        Select = -2,
        New = -1,
        /// <summary>
        /// Each alias below shares its target's number, so aliases compare equal to their target.
        /// </summary>
        Other = Select,
        DefaultGEP = Select,
        Disp_Select = Select,
        DefaultFacility = Default,
        AS_ALL_FACILITIES = All,
        AS_NONE = None,
        AS_DEFAULT_FACILITY = Default,
        AS_SELECT = Select,
        AS_NEW = New,
        eNone = None,
        eDefault = Default,
        eSelect = Select,
        eNew = New
    }

    /// <summary>
    /// Default flags for bindsource model
    /// </summary>
    [Flags]
    public enum eBsModelFlags
    {
        None = 0,
        /// <summary>
        /// Powers of two, so flags combine by OR: New | Default is 5.
        /// </summary>
        New = 1,
        Select = 2,
        Default = 4,
    }
}
