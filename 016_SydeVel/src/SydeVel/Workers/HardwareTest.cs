/*
 * Provides ordering, equality and hashing helpers for the Tip, CompletedTest and RunningTest
 * records, and turns hardware test script data into GUID lists, HTML tip lists and JSON documents.
 * Script progress or completion data is first scanned for unresolved GUIDs by folding over its
 * multipass runs. resolveProxyGuids sends those GUIDs to ProxyGuidHelper and folds the answer into
 * a new map. That map is then passed to transformTipToString, transformTipsToHtmlList and
 * transformPBScriptCompletionToJSON, which need it to turn URL tips into text. No state is shared
 * between calls: every function takes its maps as arguments, and because FSharpMap and FSharpList
 * are immutable, callers must keep the values that are returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common;

using FSharp.Data.Runtime;
using FSharp.Data.Runtime.BaseTypes;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static ProxyGuidRecords;
using static ScriptObserverRecords;

namespace SydeVel.Workers {

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class HardwareTest {
        /// <summary>
        /// Orders two Tip values by key, text, title and textExtended using ordinal string
        /// comparison, then by tipType using its underlying enum value. The first field that
        /// differs decides the result, and later fields are not read. The Unit argument is not
        /// used. Null strings sort before any non-null string, and two nulls count as equal. For
        /// example, keys "a" and "b" give a negative result straight away. Two tips that match on
        /// all four strings but differ in tip type fall through to the enum step and get -1 or 1.
        /// </summary>
        internal

        static


        int aqj(HardwareTest.Tip @this, HardwareTest.Tip obj, Unit unitVar1) {
            int compareTo_result;
            // Ordinal comparison uses raw character codes, so "B" (66) sorts before "a" (97)
            // whatever the current culture is.
            compareTo_result = string.CompareOrdinal(@this.key, obj.key) ;
            if (compareTo_result < 0) {
                // Only the sign of compareTo_result matters to callers. CompareOrdinal can return
                // numbers other than -1 and 1, and they are passed on unchanged.
                return compareTo_result;
            } else {
                if (compareTo_result > 0) {
                    return compareTo_result;
                } else {
                    int compareTo_result1;
                    compareTo_result1 = string.CompareOrdinal(@this.text, obj.text) ;
                    if (compareTo_result1 < 0) {
                        return compareTo_result1;
                    } else {
                        if (compareTo_result1 > 0) {
                            return compareTo_result1;
                        } else {
                            int compareTo_result2;
                            compareTo_result2 = string.CompareOrdinal(@this.title, obj.title) ;
                            if (compareTo_result2 < 0) {
                                return compareTo_result2;
                            } else {
                                if (compareTo_result2 > 0) {
                                    return compareTo_result2;
                                } else {
                                    int compareTo_result3;
                                    compareTo_result3 = string.CompareOrdinal(@this.textExtended, obj.textExtended) ;
                                    if (compareTo_result3 < 0) {
                                        return compareTo_result3;
                                    } else {
                                        if (compareTo_result3 > 0) {
                                            return compareTo_result3;
                                        } else {
                                            // tipType is the last tie-breaker. Unlike the string
                                            // steps, which can return any negative or positive
                                            // number, this step returns exactly -1, 0 or 1.
                                            TipTypeEnum compareTo_tupledArg;
                                            TipTypeEnum compareTo_tupledArg2;
                                            compareTo_tupledArg = @this.tipType;
                                            compareTo_tupledArg2 = obj.tipType;
                                            if (compareTo_tupledArg < compareTo_tupledArg2) {
                                                return -(1);
                                            } else {
                                                if (compareTo_tupledArg > compareTo_tupledArg2) {
                                                    return 1;
                                                } else {
                                                    return 0;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same field order and rules as aqj (key, text, title, textExtended, then
        /// tipType). Only the parameter names differ, so both return the same value for the same
        /// pair of tips.
        /// </summary>
        internal

        static


        int aqk(HardwareTest.Tip @this, HardwareTest.Tip objTemp, Unit unitVar0) {
            int compareTo_result;
            compareTo_result = string.CompareOrdinal(@this.key, objTemp.key) ;
            if (compareTo_result < 0) {
                return compareTo_result;
            } else {
                if (compareTo_result > 0) {
                    return compareTo_result;
                } else {
                    int compareTo_result1;
                    compareTo_result1 = string.CompareOrdinal(@this.text, objTemp.text) ;
                    if (compareTo_result1 < 0) {
                        return compareTo_result1;
                    } else {
                        if (compareTo_result1 > 0) {
                            return compareTo_result1;
                        } else {
                            int compareTo_result2;
                            compareTo_result2 = string.CompareOrdinal(@this.title, objTemp.title) ;
                            if (compareTo_result2 < 0) {
                                return compareTo_result2;
                            } else {
                                if (compareTo_result2 > 0) {
                                    return compareTo_result2;
                                } else {
                                    int compareTo_result3;
                                    compareTo_result3 = string.CompareOrdinal(@this.textExtended, objTemp.textExtended) ;
                                    if (compareTo_result3 < 0) {
                                        return compareTo_result3;
                                    } else {
                                        if (compareTo_result3 > 0) {
                                            return compareTo_result3;
                                        } else {
                                            TipTypeEnum compareTo_tupledArg;
                                            TipTypeEnum compareTo_tupledArg2;
                                            compareTo_tupledArg = @this.tipType;
                                            compareTo_tupledArg2 = objTemp.tipType;
                                            if (compareTo_tupledArg < compareTo_tupledArg2) {
                                                return -(1);
                                            } else {
                                                if (compareTo_tupledArg > compareTo_tupledArg2) {
                                                    return 1;
                                                } else {
                                                    return 0;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Orders two CompletedTest values by customerErrorCode, name, result and resultKey with
        /// ordinal string comparison. Only when all four strings match are the tips arrays
        /// compared, using the generic F# comparer. deviceId, duration and key take no part, so two
        /// tests that differ only in those fields compare as 0.
        /// </summary>
        internal

        static


        int aql(HardwareTest.CompletedTest @this, HardwareTest.CompletedTest obj, Unit unitVar2) {
            int compareTo_result;
            // customerErrorCode is the primary sort key. Tests with different error codes are
            // never ordered by name or result.
            compareTo_result = string.CompareOrdinal(@this.customerErrorCode, obj.customerErrorCode) ;
            if (compareTo_result < 0) {
                return compareTo_result;
            } else {
                if (compareTo_result > 0) {
                    return compareTo_result;
                } else {
                    int compareTo_result1;
                    compareTo_result1 = string.CompareOrdinal(@this.name, obj.name) ;
                    if (compareTo_result1 < 0) {
                        return compareTo_result1;
                    } else {
                        if (compareTo_result1 > 0) {
                            return compareTo_result1;
                        } else {
                            int compareTo_result2;
                            compareTo_result2 = string.CompareOrdinal(@this.result, obj.result) ;
                            if (compareTo_result2 < 0) {
                                return compareTo_result2;
                            } else {
                                if (compareTo_result2 > 0) {
                                    return compareTo_result2;
                                } else {
                                    int compareTo_result3;
                                    compareTo_result3 = string.CompareOrdinal(@this.resultKey, obj.resultKey) ;
                                    if (compareTo_result3 < 0) {
                                        return compareTo_result3;
                                    } else {
                                        if (compareTo_result3 > 0) {
                                            return compareTo_result3;
                                        } else {
                                            // The arrays are compared through
                                            // LanguagePrimitives.GenericComparer, which in turn
                                            // applies the Tip comparison to the elements.
                                            return  LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Tip[]>(LanguagePrimitives.GenericComparer, @this.tips, obj.tips) ;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Behaves like aql, except that the caller's IComparer is passed down to the tips
        /// comparison. A custom comparer therefore affects only that last step; the four string
        /// fields are still compared ordinally.
        /// </summary>
        internal

        static


        int aqm(IComparer comp, HardwareTest.CompletedTest @this, HardwareTest.CompletedTest objTemp, Unit unitVar3) {
            int compareTo_result;
            compareTo_result = string.CompareOrdinal(@this.customerErrorCode, objTemp.customerErrorCode) ;
            if (compareTo_result < 0) {
                return compareTo_result;
            } else {
                if (compareTo_result > 0) {
                    return compareTo_result;
                } else {
                    int compareTo_result1;
                    compareTo_result1 = string.CompareOrdinal(@this.name, objTemp.name) ;
                    if (compareTo_result1 < 0) {
                        return compareTo_result1;
                    } else {
                        if (compareTo_result1 > 0) {
                            return compareTo_result1;
                        } else {
                            int compareTo_result2;
                            compareTo_result2 = string.CompareOrdinal(@this.result, objTemp.result) ;
                            if (compareTo_result2 < 0) {
                                return compareTo_result2;
                            } else {
                                if (compareTo_result2 > 0) {
                                    return compareTo_result2;
                                } else {
                                    int compareTo_result3;
                                    compareTo_result3 = string.CompareOrdinal(@this.resultKey, objTemp.resultKey) ;
                                    if (compareTo_result3 < 0) {
                                        return compareTo_result3;
                                    } else {
                                        if (compareTo_result3 > 0) {
                                            return compareTo_result3;
                                        } else {
                                            return  LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Tip[]>(comp, @this.tips, objTemp.tips) ;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Combines tips, resultKey, result, name, customerErrorCode, key, duration and deviceId
        /// into one hash, in that order. Each step computes -1640531527 + fieldHash + (previous
        /// &lt;&lt; 6) + (previous &gt;&gt; 2). Arithmetic wraps on overflow in the default
        /// unchecked context, and &gt;&gt; keeps the sign of a negative previous value. Equality in
        /// aqo checks the same eight fields, so tests that aqo calls equal also get equal hashes
        /// when comp hashes and compares their tips consistently.
        /// </summary>
        internal

        static


        int aqn(IEqualityComparer comp, HardwareTest.CompletedTest @this, Unit unitVar4) {
            int hashResult;
            string matchValue;
            int num;
            int num2;
            int num3;
            int num4;
            int num5;
            int num6;
            // Starting from 0 makes the first step reduce to -1640531527 plus the tips hash,
            // because 0 << 6 and 0 >> 2 are both 0.
            hashResult =  0 ;
            // The tips array is hashed through comp, so the caller's IEqualityComparer decides how
            // each Tip contributes.
            hashResult =  -1640531527 + ( LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Tip[]>(comp, @this.tips) + ( ( hashResult << 6 ) + ( hashResult >> 2 ) )) ;
            matchValue =  @this.resultKey ;
            // A null string contributes 0. Calling GetHashCode on null would throw a
            // NullReferenceException.
            if (matchValue != null) {
                num =  matchValue.GetHashCode() ;
            } else {
                num =  0 ;
            }
            hashResult =  -1640531527 + ( num + ( ( hashResult << 6 ) + ( hashResult >> 2 ) )) ;
            matchValue =  @this.result ;
            if (matchValue != null) {
                num2 =  matchValue.GetHashCode() ;
            } else {
                num2 =  0 ;
            }
            hashResult =  -1640531527 + ( num2 + ( ( hashResult << 6 ) + ( hashResult >> 2 ) )) ;
            matchValue =  @this.name ;
            if (matchValue != null) {
                num3 =  matchValue.GetHashCode() ;
            } else {
                num3 =  0 ;
            }
            hashResult =  -1640531527 + ( num3 + ( ( hashResult << 6 ) + ( hashResult >> 2 ) )) ;
            matchValue =  @this.customerErrorCode ;
            if (matchValue != null) {
                num4 =  matchValue.GetHashCode() ;
            } else {
                num4 =  0 ;
            }
            hashResult =  -1640531527 + ( num4 + ( ( hashResult << 6 ) + ( hashResult >> 2 ) )) ;
            matchValue =  @this.key ;
            if (matchValue != null) {
                num5 =  matchValue.GetHashCode() ;
            } else {
                num5 =  0 ;
            }
            hashResult =  -1640531527 + ( num5 + ( ( hashResult << 6 ) + ( hashResult >> 2 ) )) ;
            // duration is an int and is mixed in as its own value. For example, a duration of 30
            // adds 30 to the shifted previous hash plus the constant.
            hashResult =  -1640531527 + ( @this.duration + ( ( hashResult << 6 ) + ( hashResult >> 2 ) )) ;
            matchValue =  @this.deviceId ;
            if (matchValue != null) {
                num6 =  matchValue.GetHashCode() ;
            } else {
                num6 =  0 ;
            }
            // deviceId is mixed in last, so it shifts only once before the result is returned.
            hashResult =  -1640531527 + ( num6 + ( ( hashResult << 6 ) + ( hashResult >> 2 ) )) ;
            return hashResult;
        }

        /// <summary>
        /// Structural equality for CompletedTest. Returns false when obj is null or is not a
        /// CompletedTest. Otherwise it returns true only if deviceId, duration, key,
        /// customerErrorCode, name, result and resultKey all match and the tips arrays are equal
        /// under comp. Checks stop at the first mismatch, so the string and int checks run before
        /// the array comparison.
        /// </summary>
        internal

        static


        bool aqo(HardwareTest.CompletedTest @this, object obj, IEqualityComparer comp, Unit unitVar5) {
            HardwareTest.CompletedTest matchValue;
            HardwareTest.CompletedTest obj2;
            // The as cast yields null both for a null obj and for an object of another type, so
            // both cases end in the final false.
            matchValue =  obj as HardwareTest.CompletedTest ;
            if (!( matchValue == (object) null )) {
                obj2 =  matchValue ;
                // Static string.Equals compares ordinally and treats two nulls as equal, so a null
                // deviceId matches only another null.
                if (string.Equals( @this.deviceId , obj2.deviceId )) {
                    if (@this.duration == obj2.duration) {
                        if (string.Equals( @this.key , obj2.key )) {
                            if (string.Equals( @this.customerErrorCode , obj2.customerErrorCode )) {
                                if (string.Equals( @this.name , obj2.name )) {
                                    if (string.Equals( @this.result , obj2.result )) {
                                        if (string.Equals( @this.resultKey , obj2.resultKey )) {
                                            // Equality of the tips arrays is delegated to comp, so
                                            // the caller's IEqualityComparer decides how Tip
                                            // elements are matched.
                                            return  LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Tip[]>(comp, @this.tips, obj2.tips) ;
                                        } else {
                                            return  false ;
                                        }
                                    } else {
                                        return  false ;
                                    }
                                } else {
                                    return  false ;
                                }
                            } else {
                                return  false ;
                            }
                        } else {
                            return  false ;
                        }
                    } else {
                        return  false ;
                    }
                } else {
                    return  false ;
                }
            } else {
                return  false ;
            }
        }

        /// <summary>
        /// Compares two RunningTest values after a short-circuit on n. Any positive n is returned
        /// unchanged without reading either record. A zero or negative n leads to comparing key and
        /// deviceId ordinally, then progressMax and progressCurrent as integers. For example, n = 2
        /// returns 2. With n = 0, equal keys and device IDs, progressMax 10 and 10, and
        /// progressCurrent 3 and 7, the result is -1.
        /// </summary>
        internal

        static


        int aqp(HardwareTest.RunningTest @this, HardwareTest.RunningTest obj, int n, Unit unitVar6) {
            // The check is n > 0, so n = 0 and every negative n go on to the field comparison
            // rather than being returned.
            if (n > 0) {
                return n;
            } else {
                int compareTo_result;
                compareTo_result = string.CompareOrdinal(@this.key, obj.key) ;
                if (compareTo_result < 0) {
                    return compareTo_result;
                } else {
                    if (compareTo_result > 0) {
                        return compareTo_result;
                    } else {
                        int compareTo_result1;
                        compareTo_result1 = string.CompareOrdinal(@this.deviceId, obj.deviceId) ;
                        if (compareTo_result1 < 0) {
                            return compareTo_result1;
                        } else {
                            if (compareTo_result1 > 0) {
                                return compareTo_result1;
                            } else {
                                int compareTo_result2;
                                int compareTo_tupledArg;
                                int compareTo_tupledArg2;
                                // Comparing with < and > instead of subtracting keeps the result
                                // at -1, 0 or 1 and cannot overflow, for example when int.MinValue
                                // is compared with 1.
                                compareTo_tupledArg = @this.progressMax;
                                compareTo_tupledArg2 = obj.progressMax;
                                if (compareTo_tupledArg < compareTo_tupledArg2) {
                                    compareTo_result2 = -1;
                                } else {
                                    if (compareTo_tupledArg > compareTo_tupledArg2) {
                                        compareTo_result2 = 1;
                                    } else {
                                        compareTo_result2 = 0;
                                    }
                                }
                                if (compareTo_result2 < 0) {
                                    return compareTo_result2;
                                } else {
                                    if (compareTo_result2 > 0) {
                                        return compareTo_result2;
                                    } else {
                                        int compareTo_result3;
                                        int compareTo_tupledArg3;
                                        int compareTo_tupledArg4;
                                        compareTo_tupledArg3 = @this.progressCurrent;
                                        compareTo_tupledArg4 = obj.progressCurrent;
                                        if (compareTo_tupledArg3 < compareTo_tupledArg4) {
                                            compareTo_result3 = -1;
                                        } else {
                                            if (compareTo_tupledArg3 > compareTo_tupledArg4) {
                                                compareTo_result3 = 1;
                                            } else {
                                                compareTo_result3 = 0;
                                            }
                                        }
                                        // progressCurrent is the final tie-breaker, so its -1, 0
                                        // or 1 is returned as the overall result.
                                        return compareTo_result3;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same logic as aqp, including the early return of a positive n. Only the name of the
        /// second parameter differs.
        /// </summary>
        internal

        static


        int aqq(HardwareTest.RunningTest @this, HardwareTest.RunningTest objTemp, int n, Unit unitVar7) {
            if (n > 0) {
                return n;
            } else {
                int compareTo_result;
                compareTo_result = string.CompareOrdinal(@this.key, objTemp.key) ;
                if (compareTo_result < 0) {
                    return compareTo_result;
                } else {
                    if (compareTo_result > 0) {
                        return compareTo_result;
                    } else {
                        int compareTo_result1;
                        compareTo_result1 = string.CompareOrdinal(@this.deviceId, objTemp.deviceId) ;
                        if (compareTo_result1 < 0) {
                            return compareTo_result1;
                        } else {
                            if (compareTo_result1 > 0) {
                                return compareTo_result1;
                            } else {
                                int compareTo_result2;
                                int compareTo_tupledArg;
                                int compareTo_tupledArg2;
                                compareTo_tupledArg = @this.progressMax;
                                compareTo_tupledArg2 = objTemp.progressMax;
                                if (compareTo_tupledArg < compareTo_tupledArg2) {
                                    compareTo_result2 = -1;
                                } else {
                                    if (compareTo_tupledArg > compareTo_tupledArg2) {
                                        compareTo_result2 = 1;
                                    } else {
                                        compareTo_result2 = 0;
                                    }
                                }
                                if (compareTo_result2 < 0) {
                                    return compareTo_result2;
                                } else {
                                    if (compareTo_result2 > 0) {
                                        return compareTo_result2;
                                    } else {
                                        int compareTo_result3;
                                        int compareTo_tupledArg3;
                                        int compareTo_tupledArg4;
                                        compareTo_tupledArg3 = @this.progressCurrent;
                                        compareTo_tupledArg4 = objTemp.progressCurrent;
                                        if (compareTo_tupledArg3 < compareTo_tupledArg4) {
                                            compareTo_result3 = -1;
                                        } else {
                                            if (compareTo_tupledArg3 > compareTo_tupledArg4) {
                                                compareTo_result3 = 1;
                                            } else {
                                                compareTo_result3 = 0;
                                            }
                                        }
                                        return compareTo_result3;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks tips with a left fold seeded by unresolvedGuids. Each step passes the accumulated
        /// list and one tip to a ProxyGuidResolver built over resolvedGuids, and the final list is
        /// returned. With an empty tips sequence the seed list comes back unchanged. The resolver,
        /// not this method, decides which GUIDs are added.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        public static FSharpList<string> enumerateTips(FSharpMap<string, string> resolvedGuids,
            FSharpList<string> unresolvedGuids, IEnumerable<TestRunTip> tips) {
            return
                Microsoft.FSharp.Collections.SeqModule.Fold<TestRunTip, FSharpList<string>>(
                    new HardwareTest.ProxyGuidResolver(resolvedGuids), unresolvedGuids, tips);
        }

        /// <summary>
        /// Uses the same fold pattern as enumerateTips, but over TestRunEvent values with an
        /// EventGuidResolver. The result has the same type as the seed, so one call's output can be
        /// fed in as the next call's unresolvedGuids.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        public static FSharpList<string> enumerateTestRunEvents(FSharpMap<string, string> resolvedGuids,
            FSharpList<string> unresolvedGuids, IEnumerable<TestRunEvent> events) {
            return
                Microsoft.FSharp.Collections.SeqModule.Fold<TestRunEvent, FSharpList<string>>(
                    new HardwareTest.EventGuidResolver(resolvedGuids), unresolvedGuids, events);
        }

        /// <summary>
        /// Folds over TestRunCompletion values with a CompletionGuidResolver. As with the other
        /// enumerate functions, the accumulated list starts at unresolvedGuids, and resolvedGuids
        /// is only handed to the folder.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        public static FSharpList<string> enumerateCompletedTests(FSharpMap<string, string> resolvedGuids,
            FSharpList<string> unresolvedGuids, IEnumerable<TestRunCompletion> completedTests) {
            return
                Microsoft.FSharp.Collections.SeqModule.Fold<TestRunCompletion, FSharpList<string>>(
                    new HardwareTest.CompletionGuidResolver(resolvedGuids), unresolvedGuids, completedTests);
        }

        /// <summary>
        /// Collects the GUIDs that still need resolving from every entry in
        /// scriptProgress.MultipassTestRuns, folding with a ProgressGuidResolver. The argument
        /// order differs from the enumerate functions: the source object comes first and the seed
        /// list last.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        public static FSharpList<string> getUnresolvedProgressGuids(ScriptProgress scriptProgress,
            FSharpMap<string, string> resolvedGuids, FSharpList<string> unresolvedGuids) {
            return
                Microsoft.FSharp.Collections.SeqModule.Fold<MultipassTestRunsProgress, FSharpList<string>>(
                    new HardwareTest.ProgressGuidResolver(resolvedGuids), unresolvedGuids,
                    ( scriptProgress.MultipassTestRuns ));
        }

        /// <summary>
        /// Completion counterpart of getUnresolvedProgressGuids. It folds over
        /// scriptCompletion.MultipassTestRuns with a MultipassCompletionGuidResolver, seeded by
        /// unresolvedGuids.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1 })]
        public static FSharpList<string> getUnresolvedCompletionGuids(ScriptComplete scriptCompletion,
            FSharpMap<string, string> resolvedGuids, FSharpList<string> unresolvedGuids) {
            return
                Microsoft.FSharp.Collections.SeqModule.Fold<MultipassTestRunsCompletion, FSharpList<string>>(
                    new HardwareTest.MultipassCompletionGuidResolver(resolvedGuids), unresolvedGuids,
                    ( scriptCompletion.MultipassTestRuns ));
        }

        /// <summary>
        /// Returns a map built from resolvedGuids plus whatever the resolve request sends back for
        /// the GUIDs found unresolved in the script data inside resType. If no GUIDs turn up, or
        /// the request yields None, the input map is returned as it is. Otherwise the request runs
        /// synchronously and blocks the calling thread. The input map is never modified, so callers
        /// must keep the returned one.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
        public static FSharpMap<string, string> resolveProxyGuids(ResolveType resType,
            FSharpMap<string, string> resolvedGuids, ProxyGuidResources proxyResources, PhobosInterface.IPhobos phobos) {
            FSharpList<string> matchValue;
            ResolveType.Completion completion;
            ResolveType.Progress progress;
            FSharpList<string> arg_70_0;
            // Any ResolveType that isn't Completion is cast to Progress. The cast throws
            // InvalidCastException if resType is neither case.
            if (resType is ResolveType.Completion) {
                completion = ( (ResolveType.Completion) resType );
                // Seeding with an empty list means only GUIDs found in this script data are
                // requested, not any carried over from earlier calls.
                arg_70_0 =  getUnresolvedCompletionGuids(completion.item, resolvedGuids, FSharpList<string>.Empty) ;
            } else {
                progress = ( (ResolveType.Progress) resType );
                arg_70_0 =  getUnresolvedProgressGuids(progress.item, resolvedGuids, FSharpList<string>.Empty) ;
            }
            matchValue =  arg_70_0 ;
            // An empty F# list has a null tail. This branch therefore means nothing is unresolved,
            // and no request is sent.
            if (matchValue.TailOrNull == null) {
                return resolvedGuids;
            } else {
                FSharpAsync<FSharpOption<IEnumerable<Tuple<string, string>>>> operation;
                FSharpOption<IEnumerable<Tuple<string, string>>> opt;
                operation =  ProxyGuidHelper.requestProxyGuidResolve(matchValue, proxyResources, phobos) ;
                // RunSynchronously, with no timeout and no cancellation token, waits for as long
                // as the request takes. An exception raised inside the async operation is rethrown
                // here.
                opt =  FSharpAsync.RunSynchronously<FSharpOption<IEnumerable<Tuple<string, string>>>>(operation, (FSharpOption<int>) null, (FSharpOption<CancellationToken>) null) ;
                // F# represents None as null. A null option means the request produced no result,
                // and the existing map is kept.
                if (opt == (object) null) {
                    return resolvedGuids;
                } else {
                    FSharpOption<IEnumerable<Tuple<string, string>>> matchValue3;
                    matchValue3 =  opt ;
                    // The fold starts from resolvedGuids and passes the map through
                    // GuidMapAccumulator once for each returned pair, in the order the response
                    // lists them.
                    return Microsoft.FSharp.Collections.SeqModule.Fold<Tuple<string, string>, FSharpMap<string, string>>(
                        new HardwareTest.GuidMapAccumulator(), resolvedGuids,
                        ( matchValue3.Value ));
                }
            }
        }

        /// <summary>
        /// Maps each listed reaver.TestRunTipType value to the matching TipTypeEnum member, with
        /// Unknown becoming UNINITIALIZED. Any value outside the listed cases, such as an integer
        /// cast to the enum, is logged as an error and also becomes UNINITIALIZED instead of
        /// causing an exception here.
        /// </summary>
        public static TipTypeEnum transformPbTipTypeToTipType(reaver.TestRunTipType tipType) {
            switch (tipType) {
                case reaver.TestRunTipType.Unknown:
                    return TipTypeEnum.UNINITIALIZED;
                case reaver.TestRunTipType.Text:
                    return TipTypeEnum.TEXT;
                case reaver.TestRunTipType.URL:
                    return TipTypeEnum.URL;
                case reaver.TestRunTipType.Script:
                    return TipTypeEnum.SCRIPT;
                case reaver.TestRunTipType.AppLauncher:
                    return TipTypeEnum.APPPLAUNCHER;
                case reaver.TestRunTipType.PCDR_Help:
                    return TipTypeEnum.PCDRHELP;
                case reaver.TestRunTipType.HelpAndSupport:
                    return TipTypeEnum.HELPANDSUPPORT;
                case reaver.TestRunTipType.HTML:
                    return TipTypeEnum.HTML;
                case reaver.TestRunTipType.Inventory:
                    return TipTypeEnum.INVENTORY;
                case reaver.TestRunTipType.InventoryXml:
                    return TipTypeEnum.INVENTORYXML;
                case reaver.TestRunTipType.AppLauncherandRefreshSysInfo:
                    return TipTypeEnum.APPLAUNCHERANDREFRESHSYSINFO;
                case reaver.TestRunTipType.DevicePropertyPageLauncher:
                    return TipTypeEnum.DEVPROPPAGELAUNCHER;
                case reaver.TestRunTipType.RMA:
                    return TipTypeEnum.RMA;
                default:
                    Logger.Log.Error("Unrecognized TestRunTipType '{0}'. Using TipTypeEnum.UNINITIALIZED.", tipType);
                    return TipTypeEnum.UNINITIALIZED;
            }
        }

        /// <summary>
        /// Turns a tip into display text. TEXT and HTML tips yield their title. A URL tip uses its
        /// textExtended as a key into resolvedProxyGuids. Every other tip type yields None. A URL
        /// tip whose textExtended is missing from the map also yields None, so callers that use
        /// Choose drop it.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static FSharpOption<string> transformTipToString(FSharpMap<string, string> resolvedProxyGuids, Tip tip) {
            switch (tip.tipType) {
                case TipTypeEnum.TEXT:
                    return FSharpOption<string>.Some(tip.title);
                case TipTypeEnum.URL:
                    // TryFind returns None for a missing key, and Map leaves None untouched, so
                    // TipLinkFormatter runs only when the GUID has been resolved.
                    return
                        Microsoft.FSharp.Core.OptionModule.Map<string, string>(new HardwareTest.TipLinkFormatter(tip),
                            resolvedProxyGuids.TryFind(tip.textExtended));
                case TipTypeEnum.HTML:
                    return FSharpOption<string>.Some(tip.title);
                default:
                    Logger.Log.Debug("Unsupported tip type {0}", tip.tipType);
                    // null is the F# None value. The Debug log records the skipped tip type
                    // without interrupting the caller.
                    return null;
            }
        }

        /// <summary>
        /// Builds an HTML list from tips in three steps. DistinctBy keeps the first tip for each
        /// key produced by TipTextSelector. Choose keeps only the tips that TipStringConverter
        /// turns into text. ListItemWrapper then maps each string before all of them are joined
        /// with no separator. The order of first occurrences in tips is kept.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static string transformTipsToHtmlList(Tip[] tips, FSharpMap<string, string> resolvedProxyGuids) {
            string result;
            result =  string.Join("", Microsoft.FSharp.Collections.SeqModule.Map<string, string>(new HardwareTest.ListItemWrapper(), Microsoft.FSharp.Collections.SeqModule.Choose<Tip, string>(new HardwareTest.TipStringConverter(resolvedProxyGuids),
                Microsoft.FSharp.Collections.SeqModule.DistinctBy<Tip, string>(new HardwareTest.TipTextSelector(), tips)))) ;
            // If tips is empty, or every tip was filtered out, an empty string is returned instead
            // of an empty <ul></ul> pair.
            if (result.Length > 0) {
                return StringUtil.String.wrap("<ul>", "</ul>", result);
            } else {
                return "";
            }
        }

        /// <summary>
        /// Builds a JSON object with a DeviceID string and a Tests array that holds one element per
        /// queued test, converted by QueuedTestJsonConverter in input order. ToArray makes the
        /// whole conversion run during this call. An empty sequence gives an empty Tests array.
        /// </summary>
        public static IJsonDocument transformQueuedTestsToJSON(string deviceId, IEnumerable<QueuedTest> queuedTests) {
            IJsonDocument[] matchValue;
            matchValue =
                Microsoft.FSharp.Collections.SeqModule.ToArray<IJsonDocument>(
                    Microsoft.FSharp.Collections.SeqModule.Map<QueuedTest, IJsonDocument>(new HardwareTest.QueuedTestJsonConverter(), queuedTests));
            return
                JsonRuntime.CreateRecord(new Tuple<string, object>[] {
                    new Tuple<string, object>("DeviceID", deviceId),
                    new Tuple<string, object>("Tests", matchValue) }, "");
        }

        /// <summary>
        /// Same shape as transformQueuedTestsToJSON, with each RunningTest converted by
        /// RunningTestJsonConverter. Both documents use the DeviceID and Tests property names.
        /// </summary>
        public static IJsonDocument transformRunningTestsToJSON(string deviceId, IEnumerable<RunningTest> runningTests) {
            IJsonDocument[] matchValue;
            matchValue =
                Microsoft.FSharp.Collections.SeqModule.ToArray<IJsonDocument>(
                    Microsoft.FSharp.Collections.SeqModule.Map<RunningTest, IJsonDocument>(new HardwareTest.RunningTestJsonConverter(), runningTests));
            return
                JsonRuntime.CreateRecord(new Tuple<string, object>[] {
                    new Tuple<string, object>("DeviceID", deviceId),
                    new Tuple<string, object>("Tests", matchValue) }, "");
        }

        /// <summary>
        /// Flattens all tips out of a set of completions. CompletionEventsSelector expands each
        /// TestRunCompletion to its events, EventTipsSelector expands each event to its tips, and
        /// TestRunTipConverter turns each TestRunTip into a Tip. Nesting order is kept, so tips
        /// from the first completion's first event come first. Repeats are kept, unlike in
        /// transformTipsToHtmlList.
        /// </summary>
        public static Tip[] aggregateTestCompletedTips(IEnumerable<TestRunCompletion> trc) {
            return
                Microsoft.FSharp.Collections.SeqModule.ToArray<Tip>(
                    Microsoft.FSharp.Collections.SeqModule.Map<TestRunTip, Tip>(new HardwareTest.TestRunTipConverter(),
                        Microsoft.FSharp.Collections.SeqModule.Collect<TestRunEvent, IEnumerable<TestRunTip>, TestRunTip>(
                            new HardwareTest.EventTipsSelector(),
                            Microsoft.FSharp.Collections.SeqModule.Collect<TestRunCompletion, IEnumerable<TestRunEvent>, TestRunEvent>(
                                new HardwareTest.CompletionEventsSelector(), trc))));
        }

        /// <summary>
        /// Uses only the first entry of testCompletion.TestRuns. TryHead gives None for an empty
        /// sequence, and None is then returned. Otherwise CompletionRunToCompletedTest combines
        /// that first run with testCompletion. Later runs are ignored.
        /// </summary>
        public static FSharpOption<CompletedTest> transformPBMultiPassTestCompletedToTestCompleted(
            MultipassTestRunsCompletion testCompletion) {
            Logger.Log.Trace("transformPBMultiPassTestCompletedToTestCompleted");
            return
                Microsoft.FSharp.Core.OptionModule.Map<TestRunCompletion, CompletedTest>(new HardwareTest.CompletionRunToCompletedTest(testCompletion),
                    Microsoft.FSharp.Collections.SeqModule.TryHead<TestRunCompletion>(testCompletion.TestRuns));
        }

        /// <summary>
        /// Progress counterpart of the method above. It takes the first entry of
        /// testProgress.TestRunsCompleted, so a progress update with no completed runs yields None.
        /// </summary>
        public static FSharpOption<CompletedTest> transformMultiPassTestProgressToTestCompleted(
            MultipassTestRunsProgress testProgress) {
            Logger.Log.Trace("transformPBMultiPassTestProgressToTestCompleted");
            return
                Microsoft.FSharp.Core.OptionModule.Map<TestRunCompletion, CompletedTest>(new HardwareTest.ProgressRunToCompletedTest(testProgress),
                    Microsoft.FSharp.Collections.SeqModule.TryHead<TestRunCompletion>(testProgress.TestRunsCompleted));
        }


        /// <summary>
        /// Returns a pair: a summary JSON record for the whole script and an array of JSON
        /// documents, one per device group. The summary stores TimeFinished as Start, the elapsed
        /// time in whole seconds as Duration, the result's localized name and key, and
        /// filteredXmlFile as FullResultsLocation. For the array, each multipass run is converted
        /// by MultipassCompletionConverter and runs that yield None are dropped. The remaining
        /// tests are grouped by the key from ScriptCompletedTestDeviceId, and each group is
        /// rendered by ScriptCompletedTestsToJson using phobos and resolvedProxyGuids.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1, 1, 1 })]
        public static
            Tuple<IJsonDocument, IJsonDocument[]> transformPBScriptCompletionToJSON(PhobosInterface.IPhobos phobos,
                ScriptComplete scriptCompletion, string filteredXmlFile, FSharpMap<string, string> resolvedProxyGuids) {
            Logger.Log.Trace("transformPBScriptCompletionToJSON");
            TimeSpan matchValue;
            DateTime matchValue2;
            FSharpOption<string> isoDateTime;
            string matchValue3;
            string matchValue4;
            matchValue =  scriptCompletion.ElapsedTime ;
            matchValue2 =  scriptCompletion.TimeFinished ;
            // ToString formats the DateTime's own clock values, with no time-zone conversion here.
            // The string is wrapped in Some, so the record's Start field holds an option.
            isoDateTime =  FSharpOption<string>.Some( matchValue2.ToString("yyyy-MM-ddTHH:mm:ssZ") ) ;
            matchValue3 =  scriptCompletion.Result.LocalizedName ;
            matchValue4 =  scriptCompletion.Result.Key ;
            // Casting TotalSeconds to int truncates toward zero. An elapsed time of 90.9 seconds
            // is written as 90, and anything under one second as 0.
            return new Tuple<IJsonDocument, IJsonDocument[]>(JsonRuntime.CreateRecord(new Tuple<string, object>[] {
                new Tuple<string, object>("Start", isoDateTime),
                new Tuple<string, object>("Duration", (int) (matchValue.TotalSeconds)),
                new Tuple<string, object>("Result", matchValue3),
                new Tuple<string, object>("ResultKey", matchValue4),
                new Tuple<string, object>("FullResultsLocation", filteredXmlFile) }, ""), Microsoft.FSharp.Collections.SeqModule.ToArray<IJsonDocument>(
                    Microsoft.FSharp.Collections.SeqModule.Map<Tuple<string, IEnumerable<CompletedTest>>, IJsonDocument>(new HardwareTest.ScriptCompletedTestsToJson(phobos, resolvedProxyGuids),
                        Microsoft.FSharp.Collections.SeqModule.GroupBy<CompletedTest, string>(new HardwareTest.ScriptCompletedTestDeviceId(),
                            Microsoft.FSharp.Collections.SeqModule.Choose<MultipassTestRunsCompletion, CompletedTest>(
                                new HardwareTest.MultipassCompletionConverter(), scriptCompletion.MultipassTestRuns)))));
        }
    }
}
