using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;

namespace Syvetix.EFP
{
    /// <summary>
    /// Base of the cache keys: an ordered list of string parts, named after the parameters of the
    /// key's constructor, and compared by value.
    /// </summary>
    public abstract class CachingKey
    {
        protected readonly string[] Parts;

        protected CachingKey(params string[] parts)
        {
            this.Parts = parts;
        }

        /// <summary>
        /// The key of the reader's current row. Each part is read from the column of the same name;
        /// a NULL value, or a column that the result set lacks, gives null.
        /// </summary>
        public static T GetKeyFromSqlDataReader<T>(SqlDataReader dr) where T : CachingKey
        {
            var columns = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < dr.FieldCount; i++)
            {
                if (!columns.ContainsKey(dr.GetName(i)))
                {
                    columns.Add(dr.GetName(i), i);
                }
            }
            var constructor = KeyConstructor(typeof(T));
            var parts = constructor.GetParameters().Select(p => columns.ContainsKey(p.Name) && !dr.IsDBNull(columns[p.Name]) ? dr.GetValue(columns[p.Name]).ToString() : null).ToArray();
            return (T)constructor.Invoke(parts);
        }

        /// <summary>
        /// This key and every copy of it with any subset of its parts set to null, each distinct
        /// key once.
        /// </summary>
        public IEnumerable<T> GenerateAllNullKeyCombinations<T>() where T : CachingKey
        {
            var constructor = KeyConstructor(typeof(T));
            var keys = new HashSet<T>();
            for (int mask = 0; mask < 1 << this.Parts.Length; mask++)
            {
                var parts = this.Parts.Select((part, i) => (mask & (1 << i)) == 0 ? part : null).ToArray();
                keys.Add((T)constructor.Invoke(parts));
            }
            return keys;
        }

        private static ConstructorInfo KeyConstructor(Type type)
        {
            return type.GetConstructors().Single();
        }

        public override bool Equals(object obj)
        {
            var other = obj as CachingKey;
            return other != null && other.GetType() == this.GetType() && other.Parts.SequenceEqual(this.Parts, StringComparer.Ordinal);
        }

        public override int GetHashCode()
        {
            var hash = new HashCode();
            foreach (var part in this.Parts)
            {
                hash.Add(part);
            }
            return hash.ToHashCode();
        }
    }
}
