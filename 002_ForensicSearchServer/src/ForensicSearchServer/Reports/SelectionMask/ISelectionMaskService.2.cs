using System;
using System.Collections;


namespace ForensicSearchServer.Reports.SelectionMask
{
    /// <summary>
    /// Per-camera selection areas, used to test whether an object's motion mask falls inside the
    /// selected area.
    /// </summary>
    public interface ISelectionMaskService
    {

        // Check if any area is selected
        bool IsAnyAreaSelected { get; }

        // Returns the selection area as a formatted string
        string AreaToString(BitArray bitarray);

        // Check if the video object's byte mask lies in the camera's selection
        bool IsInSelection(Guid camera, byte[] objectByteMask);

        // Returns the camera's selection as a formatted string
        string SelecionToString(Guid camera);

    }
}
