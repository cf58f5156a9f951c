/*
 * Represents an inline markup tag as a tag type, a name and an ordered attribute list, with no
 * setters after construction. It saves to and loads from the compact byte format, where the type
 * is spread over two flag bits, and .NET runtime serialization goes through those same compact
 * bytes. Hashing and equality come in levels: type and name only, or those plus the attributes in
 * order. Only the full level uses the cached hash.
 */
namespace IxlaRen
{
    using IxlaRen.Core_Structures;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text;

    [Serializable]
    [DebuggerDisplay("{ddt}")]
    public class InlineTag : ICompactSerializable, System.Runtime.Serialization.ISerializable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string ddt
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("<");
                if (TagType == InlineTagTypes.Close)
                {
                    sb.Append("/");
                }

                sb.Append(Name);
                foreach (AttrValPair avp in Attributes)
                {
                    sb.Append(" " + avp.Name + "='" + (avp.IsTranslatable ? "@trans" : avp.ValueString) + "'");
                }

                if (TagType == InlineTagTypes.Empty)
                {
                    sb.Append("/");
                }

                sb.Append(">");
                return sb.ToString();
            }
        }

        public enum AttributeComparisonLevel
        {
            NoComparison = 0,
            NameValueComparison = 1,
            NameValueLocationComparison = 2
        }

        /// <summary>
        /// Flag bits: two carry the tag type, which therefore has to fit in 0..3, and one marks
        /// that an attribute array follows the name.
        /// </summary>
        private const int tagTypeLowPos = 1;
        private const int tagTypeHighPos = 2;
        private const int hasAttributesPos = 3;

        private readonly InlineTagTypes tagType;
        public InlineTagTypes TagType { get { return this.tagType; } }

        private readonly string name;
        public string Name { get { return this.name; } }

        public int AttrCount { get { return this.attrs.Length; } }

        private readonly AttrValPair[] attrs;
        public IEnumerable<AttrValPair> Attributes { get { return this.attrs; } }

        private static readonly AttrValPair[] emptyAttrValArr = new AttrValPair[0];

        /// <summary>
        /// Cache for GetHashCode at the full comparison level, filled on the first call.
        /// </summary>
        private int hash;
        private bool hashCalculated;

        /// <summary>
        /// Exact, case-sensitive name check against two names.
        /// </summary>
        public bool IsNonEditable { get { return this.name == "tw:it" || this.name == "st:it"; } }

        #region ICompactSerializable Members

        /// <summary>
        /// Example: tag type value 3 sets both type flags, and the loader adds 1 and 2 to get 3
        /// back. The name always follows the flags, and the attribute array is written only when
        /// the tag has attributes.
        /// </summary>
        public void CompactSave(ByteBuffer buf)
        {
            CompactSerializationHelper serHelper = new CompactSerializationHelper(buf, false, false);
            byte tt = (byte)this.TagType;
            if ((tt & 1) != 0) { serHelper.SetFlag(InlineTag.tagTypeLowPos); }
            if ((tt & 2) != 0) { serHelper.SetFlag(InlineTag.tagTypeHighPos); }
            if (this.attrs.Length != 0) { serHelper.SetFlag(InlineTag.hasAttributesPos); }
            serHelper.SaveFlags();
            buf.WriteString(this.Name);
            if (this.attrs.Length != 0)
            {
                buf.CompactSaveArray(this.attrs, false);
            }
        }

        public InlineTag(ByteBuffer buf)
        {
            CompactSerializationHelper serHelper = new CompactSerializationHelper(buf);
            byte tt = 0;
            if (serHelper.IsFlagSet(InlineTag.tagTypeLowPos)) { tt++; }
            if (serHelper.IsFlagSet(InlineTag.tagTypeHighPos)) { tt += 2; }
            this.tagType = (InlineTagTypes)tt;
            this.name = buf.ReadString();
            if (serHelper.IsFlagSet(InlineTag.hasAttributesPos))
            {
                this.attrs = buf.CreateAndCompactLoadArray(false, b => { return new AttrValPair(b); });
            }
            else
            {
                this.attrs = emptyAttrValArr;
            }
            if (serHelper.GetSkipBytes()) { serHelper.SkipToEndOfSkipRegion(); }
        }

        #endregion ICompactSerializable Members

        public InlineTag(InlineTagTypes tagType, string name, AttrValPair[] attrs)
        {
            this.tagType = tagType;
            this.name = name;
            // A null attrs argument becomes the shared empty array, so AttrCount and the attribute
            // loops work on it.
            this.attrs = attrs ?? InlineTag.emptyAttrValArr;
        }

        public AttrValPair GetAttrAt(int pos)
        {
            return this.attrs[pos];
        }

        /// <summary>
        /// Returns the first attribute with exactly this name, or null if there is none.
        /// </summary>
        public AttrValPair GetAttr(string attName)
        {
            foreach (AttrValPair avp in this.attrs)
            {
                if (avp.Name == attName) { return avp; }
            }

            return null;
        }

        public override int GetHashCode()
        {
            if (this.hashCalculated) { return this.hash; }
            this.hash = this.getHashCode(AttributeComparisonLevel.NameValueLocationComparison);
            this.hashCalculated = true;
            return this.hash;
        }

        /// <summary>
        /// Only the full level is served from the cache; the other levels are recomputed on each
        /// call.
        /// </summary>
        public int GetHashCodeWithOptions(AttributeComparisonLevel compLevel)
        {
            if (compLevel == AttributeComparisonLevel.NameValueLocationComparison) { return this.GetHashCode(); }
            return this.getHashCode(compLevel);
        }

        /// <summary>
        /// Folds the tag type, the name hash and each attribute hash with multiplier 31, so
        /// attribute order changes the result. Every level except NoComparison includes the
        /// attributes, so NameValueComparison and NameValueLocationComparison hash alike here.
        /// </summary>
        private int getHashCode(AttributeComparisonLevel compLevel)
        {
            int retVal = (int)this.tagType;
            retVal = (retVal * 31) + StringHasher.GetHash(this.name);
            if (compLevel != AttributeComparisonLevel.NoComparison)
            {
                foreach (AttrValPair avp in this.attrs)
                {
                    retVal = (retVal * 31) + avp.GetHashCode();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Null equals only null. The hash shortcut applies only at the full level. Type and name
        /// must match, and NoComparison stops there; otherwise the attributes are compared pairwise
        /// in order, with the same level passed to AttrValPair.Equals.
        /// </summary>
        public static bool Equals(InlineTag it1, InlineTag it2, AttributeComparisonLevel compLevel = AttributeComparisonLevel.NameValueLocationComparison)
        {
            if (it1 == null) { return it2 == null; }
            if (it2 == null) { return false; }

            if (compLevel == AttributeComparisonLevel.NameValueLocationComparison)
            {
                if (it1.GetHashCode() != it2.GetHashCode()) { return false; }
            }

            if (it1.tagType != it2.tagType) { return false; }
            if (it1.name != it2.name) { return false; }
            if (compLevel == AttributeComparisonLevel.NoComparison) { return true; }

            if ((it1.attrs == null && it2.attrs != null) || (it1.attrs != null && it2.attrs == null)) { return false; }
            if (it1.attrs != null)
            {
                if (it1.attrs.Length != it2.attrs.Length) { return false; }
                for (int i = 0; i != it1.attrs.Length; i++)
                {
                    if (!AttrValPair.Equals(it1.attrs[i], it2.attrs[i], compLevel)) { return false; }
                }
            }

            return true;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }
            if (!(obj is InlineTag)) { return false; }
            return Equals(this, obj as InlineTag, AttributeComparisonLevel.NameValueLocationComparison);
        }

        #region ISerializable Members

        /// <summary>
        /// Runtime serialization stores the whole tag as its compact bytes under one key, and the
        /// constructor below loads them back through the ByteBuffer constructor, so both formats
        /// stay in step.
        /// </summary>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("compactbytes", ByteBuffer.CompactSaveAndGetBytes(this));
        }

        public InlineTag(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : this(new ByteBuffer((byte[])info.GetValue("compactbytes", typeof(byte[]))))
        {
        }

        #endregion ISerializable Members
    }
}
