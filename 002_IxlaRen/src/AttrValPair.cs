using IxlaRen.Core_Structures;
using System;

namespace IxlaRen
{
    /// <summary>
    /// Encapsulates name and optional value data of a matrix01 attribute.
    /// </summary>
    public class AttrValPair : ICompactSerializable
    {
        private readonly string name;
        /// <summary>
        /// Row-translatable attributes always have a null valueString.
        /// </summary>
        private readonly string valueString; // ignored when valueGuid is set.
        private readonly Guid valueGuid;

        /// <summary>
        /// valueGuid encodes three kinds: guidNonTrans, GuidSelfContainedTrans, or any other guid
        /// for a value held in another row.
        /// </summary>
        private static Guid guidNonTrans = Guid.Empty; // @NOTE: Instead of using Guid, I could have a separate flag, but then hash function must disregard that.
        /// <summary>
        /// This is a reserved marker. Neither constructor accepts it as a row guid.
        /// </summary>
        internal static Guid GuidSelfContainedTrans = new Guid("00000000000000000000000000000001");

        /// <summary>
        /// Gets the name of this attribute.
        /// </summary>
        public string Name => name;

        /// <summary>
        /// If an attribute is translatable, its value is given in a different segment instead of inlined in the XML structure.
        /// In this case we use a special guid to hold the reference.
        /// </summary>
        public bool IsSeparateRowTranslatable => valueGuid != guidNonTrans && valueGuid != AttrValPair.GuidSelfContainedTrans;

        /// <summary>
        /// If an attribute is translatable, its value is given in the XML structure. Currently Matrix doesn't allow this, instead
        /// it adds the value from the attribute into the structure and the difference between XML attribute and Matrix seems to necessitate
        /// special flag.
        /// </summary>
        public bool IsSelfContainedTranslatable => valueGuid == AttrValPair.GuidSelfContainedTrans;

        /// <summary>
        /// Indicates if this attribute takes part in an inline translation process. This is true for both a row-translatable and self-contained-translatable.
        /// Nontranslatable attributes should be fully contained in the parent structure of this object.
        /// </summary>
        public bool IsTranslatable => valueGuid != guidNonTrans;

        /// <summary>
        /// Gets the value of the atribute, if the row attribute is self-contained.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">The attribute is row-translatable (its value is
        /// in different segment). Use <see cref="ValueRowGuid"/> instead.</exception>
        public string ValueString
        {
            get
            {
                // Self-contained and non-translatable attributes return valueString, which may be
                // null.
                if (IsSeparateRowTranslatable) { throw new System.InvalidOperationException("Translatable attributes (with value in document row) do not have a value string."); }
                return this.valueString;
            }
        }

        /// <summary>
        /// Gets the guid of another row that contains the translation of an attribute.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">The attribute is self-contained.
        /// Use <see cref="ValueString"/> instead.</exception>
        public Guid ValueRowGuid
        {
            get
            {
                if (!IsSeparateRowTranslatable) { throw new System.InvalidOperationException("Attribute is not translated in a different row."); }

                return this.valueGuid;
            }
        }

        public override int GetHashCode()
        {
            unchecked // see http://www.ddj.com/dept/architect/184406428
            {
                int hash = StringHasher.GetHash(this.name);
                if (this.valueString != null)
                {
                    hash = (hash * 31) + StringHasher.GetHash(this.valueString);
                }

                hash = hash * 31; // must be executed even if string is null.
                // Every row-translatable attribute adds the same 3 whatever its guid. Equals at
                // NameValueComparison ignores the row guid, and equal objects must hash alike.
                if (IsSeparateRowTranslatable)
                {
                    return hash + 3;
                }

                return hash + this.valueGuid.GetHashCode();
            }
        }

        /// <summary>
        /// Compares two <see cref="AttrValPair"/> structures.
        /// </summary>
        /// <param name="compLevel">Controls the detail level at which the comparison is performed.</param>
        public static bool Equals(AttrValPair nvp1, AttrValPair nvp2, InlineTag.AttributeComparisonLevel compLevel = InlineTag.AttributeComparisonLevel.NameValueComparison)
        {
            // Names compare ordinally. A null argument throws NullReferenceException.
            if (nvp1.name != nvp2.name) { return false; }
            if (nvp1.IsSeparateRowTranslatable && nvp2.IsSeparateRowTranslatable)
            {
                // Only NameValueLocationComparison also requires the same row guid.
                if (compLevel == InlineTag.AttributeComparisonLevel.NameValueLocationComparison && nvp1.ValueRowGuid != nvp2.ValueRowGuid) { return false; }

                return true;
            }

            // If only one side is row-translatable, their guids differ, so the comparison returns
            // false.
            if (nvp1.valueString != nvp2.valueString) { return false; }
            if (nvp1.valueGuid != nvp2.valueGuid) { return false; }

            return true;
        }

        public override bool Equals(object obj)
        {
            // Uses NameValueComparison, so row guids are ignored, matching GetHashCode.
            return obj != null && obj is AttrValPair && AttrValPair.Equals(this, obj as AttrValPair, InlineTag.AttributeComparisonLevel.NameValueComparison);
        }

        /// <summary>
        /// Initializes a new instance with a string value.
        /// </summary>
        /// <param name="selfContainedTranslatable">Indicates that the value of this attribute is in a translatable scope, and therefore it should have a different treatment (document structure won't contain this attribute, but matrix will send it in the tag list).</param>
        public AttrValPair(string name, string value, bool selfContainedTranslatable = false)
        {
            if (name == null) { throw new System.ArgumentNullException("name", "Attribute name cannot be null"); }
            this.name = name;
            this.valueString = value;
            // value may be null. selfContainedTranslatable picks which reserved guid marks the
            // kind.
            this.valueGuid = selfContainedTranslatable ? AttrValPair.GuidSelfContainedTrans : AttrValPair.guidNonTrans;
        }

        /// <summary>
        /// Initializes a new instance with a GUID value. The GUID is intended to point to the position in the document that contains the translation.
        /// </summary>
        public AttrValPair(string name, Guid rowGuid)
        {
            if (name == null) { throw new System.ArgumentNullException("name", "Attribute name cannot be null"); }
            // Both reserved guids are refused, so a row-translatable attribute cannot be taken for
            // one of the other two kinds.
            if (rowGuid == AttrValPair.guidNonTrans) { throw new System.ArgumentException("Guid is reserved for nontranslatable attributes.", "rowGuid"); }
            if (rowGuid == AttrValPair.GuidSelfContainedTrans) { throw new System.ArgumentException("Guid is reserved for self-contained translatable attributes.", "rowGuid"); }

            this.name = name;
            this.valueString = null;
            this.valueGuid = rowGuid;
        }

        /// <summary>
        /// Compact serialization save
        /// </summary>
        public void CompactSave(ByteBuffer buf)
        {
            CompactSerializationHelper helper = new CompactSerializationHelper(buf, false, false);
            // Flag 1 marks a stored value string and flag 2 a stored guid. The loader reads each
            // part only when its flag is set, in this same order.
            if (this.valueString != null) { helper.SetFlag(1); }
            // No guid is written for non-translatable attributes. Loading gives back guidNonTrans.
            if (this.valueGuid != Guid.Empty) { helper.SetFlag(2); }
            helper.SaveFlags();
            buf.WriteString(this.name);
            if (this.valueString != null)
            {
                buf.WriteString(this.valueString);
            }

            if (this.valueGuid != Guid.Empty)
            {
                buf.WriteGUID(this.valueGuid);
            }
        }

        /// <summary>
        /// Compact serialization load
        /// </summary>
        public AttrValPair(ByteBuffer buf)
        {
            CompactSerializationHelper helper = new CompactSerializationHelper(buf);
            // The name is read before the optional parts, matching CompactSave.
            this.name = buf.ReadString();
            if (helper.IsFlagSet(1))
            {
                this.valueString = buf.ReadString();
            }
            else
            {
                this.valueString = null;
            }

            if (helper.IsFlagSet(2))
            {
                this.valueGuid = buf.ReadGUID();
            }
            else
            {
                this.valueGuid = Guid.Empty;
            }

            // If the helper reports a skip region, move to its end so the next read starts after
            // this record.
            if (helper.GetSkipBytes())
            {
                helper.SkipToEndOfSkipRegion();
            }
        }
    }
}
