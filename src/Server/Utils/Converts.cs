/*
 * Property converters for the DynamoDB object persistence model, for types it cannot store
 * directly. EnumConverter writes an enum as its integer value in a numeric primitive and reads it
 * back by casting to T. The two dictionary converters write each pair as a "key|value" string in a
 * list and split those strings to rebuild the dictionary. IntDateTimeDictionaryConverter stores a
 * DateTime as its tick count.
 */
using System;
using Amazon.DynamoDBv2.DataModel;
using Amazon.DynamoDBv2.DocumentModel;
using System.Collections.Generic;

namespace DraroZo.Server.Utils
{
    public class EnumConverter<T> : IPropertyConverter where T: struct, IConvertible
    {
        public DynamoDBEntry ToEntry (object value)
        {
            if (!value.GetType ().IsEnum)
            {
                throw new InvalidCastException (String.Format ("{0} is not an Enum", value));
            }

            // The true flag marks the primitive as numeric; for example, an enum member with value
            // 2 is stored as the number "2".
            Primitive p = new Primitive (Convert.ToInt32 (value).ToString (), true);
            return p;
        }

        public object FromEntry (DynamoDBEntry entry)
        {
            Primitive p = entry as Primitive;

            if (p == null)
            {
                throw new InvalidCastException (String.Format ("Entry {0} is not a primivite", entry));
            }
                
            // The int is boxed and unboxed as T, which only works when T's underlying type is int;
            // other underlying types throw InvalidCastException.
            return (T)(object)((DynamoDBEntry)p).AsInt ();
        }
    }

    public class IntDateTimeDictionaryConverter : IPropertyConverter
    {
        /// <summary>
        /// Shared by writing and reading; keys, values and ticks are plain numbers, so they never
        /// contain this character.
        /// </summary>
        private readonly string SEPARATOR = "|";

        public DynamoDBEntry ToEntry (object value)
        {
            Dictionary<int, DateTime> dictionary = value as Dictionary<int, DateTime>;
            if (dictionary == null)
            {
                // Any value that is not this exact dictionary type, including null, is rejected.
                throw new ArgumentOutOfRangeException ();
            }

            var primitiveList = new PrimitiveList ();
            foreach (KeyValuePair<int, DateTime> pair in dictionary)
            {
                // Arguments are reordered to key, separator, value; for example, key 5 with 1000
                // ticks becomes "5|1000". The DateTime kind is not stored.
                primitiveList.Add (new Primitive { Value = string.Format ("{1}{0}{2}", SEPARATOR, pair.Key, pair.Value.Ticks) });
            }

            return primitiveList;
        }

        public object FromEntry (DynamoDBEntry entry)
        {
            PrimitiveList primitiveList = entry as PrimitiveList;
            if (primitiveList == null)
            {
                throw new ArgumentOutOfRangeException ();
            }

            var data = new Dictionary<int, DateTime> ();
            foreach (Primitive primitive in primitiveList.Entries)
            {
                // Null and non-string entries are skipped silently rather than rejected.
                if (primitive != null && primitive.Type == DynamoDBEntryType.String)
                {
                    string[] split = ((string)primitive.Value).Split (new string[] { SEPARATOR }, StringSplitOptions.None);
                    if (split.Length != 2)
                    {
                        throw new ArgumentOutOfRangeException ();
                    }

                    // A duplicate key makes Add throw, and non-numeric parts make Convert throw
                    // FormatException. Rebuilt dates have Unspecified kind.
                    data.Add (Convert.ToInt32 (split[0]), new DateTime (Convert.ToInt64 (split[1])));
                }
            }

            return data;
        }
    }

    /// <summary>
    /// Same list-of-strings scheme for int-to-int maps; for example, {3: 10} is stored as "3|10".
    /// </summary>
    public class IntDictionaryConverter : IPropertyConverter
    {
        private readonly string SEPARATOR = "|";

        public DynamoDBEntry ToEntry (object value)
        {
            Dictionary<int, int> dictionary = value as Dictionary<int, int>;
            if (dictionary == null)
            {
                throw new ArgumentOutOfRangeException ();
            }

            var primitiveList = new PrimitiveList ();
            foreach (KeyValuePair<int, int> pair in dictionary)
            {
                primitiveList.Add (new Primitive { Value = string.Format ("{1}{0}{2}", SEPARATOR, pair.Key, pair.Value) });
            }

            return primitiveList;
        }

        public object FromEntry (DynamoDBEntry entry)
        {
            PrimitiveList primitiveList = entry as PrimitiveList;
            if (primitiveList == null)
            {
                throw new ArgumentOutOfRangeException ();
            }

            var data = new Dictionary<int, int> ();
            foreach (Primitive primitive in primitiveList.Entries)
            {
                if (primitive != null && primitive.Type == DynamoDBEntryType.String)
                {
                    string[] split = ((string)primitive.Value).Split (new string[] { SEPARATOR }, StringSplitOptions.None);
                    if (split.Length != 2)
                    {
                        throw new ArgumentOutOfRangeException ();
                    }

                    // Same rules as the DateTime version: duplicate keys or non-numeric parts
                    // throw.
                    data.Add (Convert.ToInt32 (split[0]), Convert.ToInt32 (split[1]));
                }
            }

            return data;
        }
    }
}
