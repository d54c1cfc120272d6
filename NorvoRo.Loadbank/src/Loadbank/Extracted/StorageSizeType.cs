using System;

namespace NorvoRo.Loadbank.Extracted
{
    /// <summary>
    /// Structure representing the amount of space free and the total storage space on a Data LOG loggers Storage Shelf Type.
    /// </summary>
    public struct StorageSizeType
    {
        /// <summary>
        /// Space free on the Storage Shelf of a Data LOG.
        /// </summary>
        public UInt64 SpaceFree;

        /// <summary>
        /// Total Space on the Storage Shelf of a Data LOG.
        /// </summary>
        public UInt64 TotalSpace;

        /// <summary>
        /// Calculates the total space used on Data LOG Storage Shelf.
        /// </summary>
        public UInt64 SpaceUsed { get { return (this.TotalSpace - this.SpaceFree); } }

        /// <summary>
        /// Calculates the percentage of total space available (0.0-100.0) on Data LOG Storage Shelf.
        /// </summary>
        public double Available { get { return (((double)this.SpaceFree) / ((double)this.TotalSpace)) * 100.0; } }
    }
}
