// The files that import LinqTools call System.Linq's operators (Where, Select, First, OrderBy,
// ToList ...) and nothing else, so LinqTools hands them System.Linq: the global using below
// imports it into every file of the assembly, and the namespace exists so that
// "using LinqTools;" resolves.
global using System.Linq;

namespace LinqTools
{
}
