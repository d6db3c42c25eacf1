/*
 * Pairs a language's display name with its code; the debugger shows "Name [Id]".
 */
using System.Diagnostics;

namespace Common
{
    [DebuggerDisplay("{Name} [{Id}]")]
    public class LanguageId
    {
        public string Name { get; set; }
        public string Id { get; set; }
    }
}
