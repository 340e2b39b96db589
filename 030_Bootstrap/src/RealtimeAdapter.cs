/*
 * Represents a request to show a realtime notification as one of two cases, each wrapping a V3 or
 * a V4 toolbox add-on. Callers build values through the static factory methods and tell cases
 * apart with the Is properties or Tag. Equality and hashing first match the case through Tag, then
 * compare the wrapped add-on using F# generic equality and hashing.
 */
using System;
using System.Collections;
using Addon.Interfaces.V3;
using Addon.Interfaces.V4;
using Microsoft.FSharp.Core;

public static partial class RealtimeAdapter
{
    /// <summary>
    ///     Messages asking to show a realtime notification through a V3 or a V4 toolbox add-on
    /// </summary>
    [Serializable]
    public abstract class RealTimeMsgs : IEquatable<RealTimeMsgs>, IStructuralEquatable
    {
        /// <summary>
        /// Internal, so code outside this assembly cannot add further cases.
        /// </summary>
        internal RealTimeMsgs()
        {
        }

        public static RealTimeMsgs NewShowNotificationV3(IToolboxRealtimeAddonV3 item)
        {
            return new ShowNotificationV3(item);
        }

        public bool IsShowNotificationV3
        {
            get { return this is ShowNotificationV3; }
        }

        public static RealTimeMsgs NewShowNotificationV4(IToolboxRealtimeAddonV4 item)
        {
            return new ShowNotificationV4(item);
        }

        public bool IsShowNotificationV4
        {
            get { return this is ShowNotificationV4; }
        }

        /// <summary>
        /// V4 gives 1 and anything else gives 0. Equality and hashing rely on this value to tell
        /// the two cases apart.
        /// </summary>
        public int Tag
        {
            get { return this is ShowNotificationV4 ? 1 : 0; }
        }

        /// <summary>
        /// Uses the F# "%+A" structured format, so the output shows the case name and its wrapped
        /// add-on.
        /// </summary>
        public override string ToString()
        {
            return ExtraTopLevelOperators.PrintFormatToString(
                new PrintfFormat<FSharpFunc<RealTimeMsgs, string>, Unit, string, string, RealTimeMsgs>("%+A")).Invoke(this);
        }

        /// <summary>
        /// Mixes the case tag into the add-on's hash. For a V4 case, (1 &lt;&lt; 6) + (1 &gt;&gt;
        /// 2) is 64, so the result is -1640531527 + itemHash + 64; a V3 case adds 0.
        /// </summary>
        public int GetHashCode(IEqualityComparer comp)
        {
            int tag = Tag;
            int itemHash;
            var v3 = this as ShowNotificationV3;
            if (v3 != null)
            {
                itemHash = LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, v3.Item);
            }
            else
            {
                itemHash = LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, ((ShowNotificationV4)this).Item);
            }
            return -1640531527 + (itemHash + ((tag << 6) + (tag >> 2)));
        }

        public sealed override int GetHashCode()
        {
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public bool Equals(object obj, IEqualityComparer comp)
        {
            var other = obj as RealTimeMsgs;
            // With the two nested cases, equal tags mean both objects are the same case type, so
            // the casts below cannot fail.
            if (other == null || Tag != other.Tag)
            {
                return false;
            }
            var v3 = this as ShowNotificationV3;
            if (v3 != null)
            {
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, v3.Item, ((ShowNotificationV3)other).Item);
            }
            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, ((ShowNotificationV4)this).Item, ((ShowNotificationV4)other).Item);
        }

        /// <summary>
        /// Compares the items with F# ER equality, which takes no comparer.
        /// </summary>
        public bool Equals(RealTimeMsgs obj)
        {
            if (obj == null || Tag != obj.Tag)
            {
                return false;
            }
            var v3 = this as ShowNotificationV3;
            if (v3 != null)
            {
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(v3.Item, ((ShowNotificationV3)obj).Item);
            }
            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(((ShowNotificationV4)this).Item, ((ShowNotificationV4)obj).Item);
        }

        /// <summary>
        /// Any object that is not a RealTimeMsgs, including null, is unequal.
        /// </summary>
        public sealed override bool Equals(object obj)
        {
            var other = obj as RealTimeMsgs;
            if (other != null)
            {
                return Equals(other);
            }
            return false;
        }

        [Serializable]
        public class ShowNotificationV3 : RealTimeMsgs
        {
            /// <summary>
            /// Set once in the constructor and exposed read-only through Item.
            /// </summary>
            internal readonly IToolboxRealtimeAddonV3 item;

            internal ShowNotificationV3(IToolboxRealtimeAddonV3 item)
            {
                this.item = item;
            }

            public IToolboxRealtimeAddonV3 Item
            {
                get { return item; }
            }
        }

        [Serializable]
        public class ShowNotificationV4 : RealTimeMsgs
        {
            internal readonly IToolboxRealtimeAddonV4 item;

            internal ShowNotificationV4(IToolboxRealtimeAddonV4 item)
            {
                this.item = item;
            }

            public IToolboxRealtimeAddonV4 Item
            {
                get { return item; }
            }
        }
    }
}
