/*
 * Parses a string into a GUID and returns the result as an F# option, so callers match on Some or
 * None.
 */
using Microsoft.FSharp.Core;

namespace Common.Utilities.FSharp
{
   public static class GuidUtil
   {
      public static class Guid
      {
         public static FSharpOption<System.Guid> TryParseToOption(string str)
         {
            System.Guid guid;
            if (System.Guid.TryParse(str, out guid))
            {
               return FSharpOption<System.Guid>.Some(guid);
            }
            // Null, empty or malformed input ends up here instead of throwing.
            return FSharpOption<System.Guid>.None;
         }
      }
   }
}
