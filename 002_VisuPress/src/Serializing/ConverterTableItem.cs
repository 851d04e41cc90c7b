using System;

namespace VisuPress.Serializing
{
    /// <summary>
    /// One named member of a record in the binary record format, with the functions that turn it
    /// into bytes and set it from bytes.
    /// </summary>
    public class ConverterTableItem
    {
        /// <summary>
        /// Creates the item.
        /// </summary>
        /// <param name="name">Name under which the member is stored.</param>
        /// <param name="toBytes">Returns the member's bytes; null for a member that is only read (older files).</param>
        /// <param name="fromBytes">Sets the member from its bytes.</param>
        public ConverterTableItem(string name, Func<byte[]> toBytes, Action<byte[]> fromBytes)
        {
            Name = name;
            ToBytes = toBytes;
            FromBytes = fromBytes;
        }

        /// <summary>
        /// Name under which the member is stored.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Returns the member's bytes; null for a member that is only read.
        /// </summary>
        public Func<byte[]> ToBytes { get; }

        /// <summary>
        /// Sets the member from its bytes.
        /// </summary>
        public Action<byte[]> FromBytes { get; }
    }
}
