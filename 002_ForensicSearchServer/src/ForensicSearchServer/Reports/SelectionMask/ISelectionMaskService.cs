namespace ForensicSearchServer.Reports.SelectionMask
{
    using System;
    using System.Collections;

    /// <summary>
    /// Selection mask service interface
    /// </summary>
    public interface ISelectionMaskService
    {
        /// <summary>
        /// check if there is any area selected
        /// </summary>
        bool IsAnyAreaSelected { get; }

        /// <summary>
        /// Convert bitArray to string for logging
        /// </summary>
        /// <param name="bitarray">bitArray</param>
        /// <returns>string</returns>
        string AreaToString(BitArray bitarray);

        /// <summary>
        /// Is object in selection
        /// </summary>
        /// <param name="camera">Camera GUID</param>
        /// <param name="objectByteMask">Objects motion mask</param>
        /// <returns>True if selection contains motion mask</returns>
        bool IsInSelection(Guid camera, byte[] objectByteMask);

        /// <summary>
        /// Convert users selection to string for logging
        /// </summary>
        /// <param name="camera">Camera id</param>
        /// <returns>string of selected by user</returns>
        string SelectionToString(Guid camera);
    }
}
