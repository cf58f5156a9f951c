using System;
using System.Collections.Generic;
using System.Text;

namespace IxlaRen.Core_Structures
{
	/// <summary>
	/// This class allows enums serialized as strings to
	/// remain backward compatible when values gets deleted/renamed/etc.
	/// Serializing as string is preferred because diffable.
	/// </summary>
	public static class EnumFutureCompatibleSerialization
	{
		/// <summary>
		/// Enum member names are C# identifiers and cannot contain ';', so names never need
		/// escaping.
		/// </summary>
		static readonly char SeparatorChar = ';';

		/// <summary>
		/// Serializes the enum into a string.
		/// </summary>
		public static string Serialize<TEnum>(TEnum value)
			where TEnum : struct
		{
			// Writes the member name, e.g. "Red". An undefined value comes out as its number.
			return value.ToString();
		}

		/// <summary>
		/// Deserialize the previously serialized string,
		/// returns true if value was set, otherwise false.
		/// </summary>
		public static bool TryDeseralize<TEnum>(string value, out TEnum v)
			where TEnum : struct
		{
			// Enum.TryParse also accepts numeric text and comma-separated names. An unknown name
			// returns false and leaves v at its default.
			if (Enum.TryParse(value, out v))
				return true;

			return false;
		}

		/// <summary>
		/// Deserializes the previously serialized string.
		/// If the enum for the value does no longer exist, the fallback value is returned.
		/// </summary>
		/// <param name="fallbackValue">Used if the value could not be determined.</param>
		public static TEnum TryDeseralizeWithFallback<TEnum>(string value, TEnum fallbackValue)
			where TEnum : struct
		{
			TEnum result;
			if (TryDeseralize(value, out result))
				return result;
			else
				return fallbackValue;
		}

		private static void CheckIfEnumWithFlagsAttribute(Type type)
		{
			if (type.IsEnum == false)
				throw new ArgumentException("This method only works on enums that has the [Flags] attribute.");
			if (Attribute.IsDefined(type, typeof(FlagsAttribute)) == false)
				throw new ArgumentException("This method only works on enums that has the [Flags] attribute.");
		}

		/// <summary>
		/// Serializes the Flags enum into an future/present compatible string that can be deserialized by the present/future program version.
		/// </summary>
		public static string SerializeFlags<TEnum>(TEnum value)
			where TEnum : struct, IConvertible
		{
			CheckIfEnumWithFlagsAttribute(typeof(TEnum));

			var enumValue = (Enum)(object)value;
			var flagsList = new StringBuilder();

			// Also visits composite and zero-valued members. HasFlag with a zero member is always
			// true, so a zero member's name is always written. Example: A=1, B=2, C=4 and value
			// A|C gives "A;C".
			foreach (Enum flagValue in Enum.GetValues(typeof(TEnum)))
			{
				if (enumValue.HasFlag(flagValue))
				{
					flagsList.Append(Enum.GetName(typeof(TEnum), flagValue));
					flagsList.Append(SeparatorChar);
				}
			}
			
			// Remove last serparator
			if (flagsList.Length > 0)
				flagsList.Remove(flagsList.Length - 1, 1);

			return flagsList.ToString();
		}

		/// <summary>
		/// Deserializes the Flags enum previously serialized with SerializeFlags.
		/// Invalid/non-existing value are ignored.
		/// </summary>
		public static TEnum DeserializeFlags<TEnum>(string value)
			where TEnum : struct, IConvertible
		{
			CheckIfEnumWithFlagsAttribute(typeof(TEnum));

			ulong v = 0;
			// Names that no longer exist fail TryParse and are dropped, so text from another
			// version still yields the flags this version knows. An empty string gives 0.
			foreach (var flag in value.Split(new char[] { SeparatorChar }))
			{
				TEnum enumFlag;
				// The hex text is the member's bits in its own width, so a negative member of a
				// signed type gives its bits instead of overflowing.
				if(Enum.TryParse(flag, out enumFlag))
					v |= Convert.ToUInt64(((Enum)(object)enumFlag).ToString("X"), 16);
			}

			// The combined bits are narrowed to the enum's underlying type and passed through
			// their decimal text so Enum.Parse can build the value.
			var type = Enum.GetUnderlyingType(typeof(TEnum));

			if (type == typeof(byte))
			{
				return (TEnum)Enum.Parse(typeof(TEnum), ((byte)v).ToString());
			}
			if (type == typeof(sbyte))
			{
				return (TEnum)Enum.Parse(typeof(TEnum), ((sbyte)v).ToString());
			}
			if (type == typeof(short))
			{
				return (TEnum)Enum.Parse(typeof(TEnum), ((short)v).ToString());
			}
			if (type == typeof(ushort))
			{
				return (TEnum)Enum.Parse(typeof(TEnum), ((ushort)v).ToString());
			}
			if (type == typeof(int))
			{
				return (TEnum)Enum.Parse(typeof(TEnum), ((int)v).ToString());
			}
			if (type == typeof(uint))
			{
				return (TEnum)Enum.Parse(typeof(TEnum), ((uint)v).ToString());
			}
			if (type == typeof(long))
			{
				return (TEnum)Enum.Parse(typeof(TEnum), ((long)v).ToString());
			}
			else
				return (TEnum)Enum.Parse(typeof(TEnum), v.ToString());
		}

	}
}
