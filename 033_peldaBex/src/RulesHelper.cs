/*
 * Declares an internal class with no members, state or behavior.
 */
using System.Windows.Forms;


namespace peldaBex
{
    class RulesHelper
    {

    }
}
