/*
 * Each request yields a new record with the same stringId and percentRendered plus the reaver's
 * string, or None if absent. Select is lazy, so lookups run only when the result is enumerated,
 * and again on each enumeration.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using PhobosInterface;
using reaver;
using Common;
using NLog;

namespace Phobos
{
    public static class Localization
    {
        //request localized given id
        public static IEnumerable<LocalizationRecord> requestStringLocalization(IEnumerable<LocalizationRecord> stringsToLocalize, IReaver reaver)
        {
            Logger.Log.Info("Requesting localization of string");
            return stringsToLocalize.Select(stringRequest =>
            {
                var localized = reaver.localizedString(stringRequest.stringId, stringRequest.percentRendered);
                return new LocalizationRecord(stringRequest.stringId, stringRequest.percentRendered, localized.isPresent() ? FSharpOption<string>.Some(localized.get()) : null);
            });
        }
    }
}
